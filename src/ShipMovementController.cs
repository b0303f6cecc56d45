using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves a ship between random points inside the X/Z bounds at a fixed height, turning to face each
/// target.
/// </summary>
public class ShipMovementController : MonoBehaviour
{
    public float speed = 1.0f;
    public float rotationSpeed = 1.0f;
    public float minX = -10f;
    public float maxX = 10f;
    public float minZ = -10f;
    public float maxZ = 10f;
    private Vector3 targetPosition;
    /// <summary>
    /// Default cruising height. The Football5 scene uses 3.7 instead.
    /// </summary>
    private float fixedYPos = 36.38f;

    void Start()
    {
        if (SceneManager.GetActiveScene().name == "Football5")
        {
            fixedYPos = 3.7f;
        }
        targetPosition = GetRandomPosition();
    }

    /// <summary>
    /// Within 1 unit of the target, speed scales with distance, floored at 10%; for example, 0.5
    /// units away moves at half speed. A new target is picked once the ship is within 0.1 units.
    /// </summary>
    void Update()
    {
        // Move towards the target position
        // Calculate the distance to the target for adjusting speed
        float distance = Vector3.Distance(transform.position, targetPosition);

        // Adjust speed based on distance (e.g., slow down as it gets closer)
        float speedMultiplier = Mathf.Clamp(distance, 0.1f, 1f); // Ensure a minimum speed multiplier

        // Move towards the target position with adjusted speed
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, speed * speedMultiplier * Time.deltaTime);

        // Rotate towards the target direction
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(targetPosition - transform.position), rotationSpeed * Time.deltaTime);

        // Check if the ship has reached the target position
        if (Vector3.Distance(transform.position, targetPosition) < 0.1f)
        {
            // Get a new random target position
            targetPosition = GetRandomPosition();
        }
    }

    /// <summary>
    /// Height is always fixedYPos; only X and Z are random.
    /// </summary>
    Vector3 GetRandomPosition()
    {
        // Generate a random position within the specified bounds
        float randomX = Random.Range(minX, maxX);
        float randomZ = Random.Range(minZ, maxZ);
        return new Vector3(randomX, fixedYPos, randomZ);
    }
}
