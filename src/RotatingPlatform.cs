using Photon.Pun;
using UnityEngine;

/// <summary>
/// Spins continuously about one axis and carries players inside its trigger by parenting them to
/// it.
/// </summary>
public class RotatingPlatform : MonoBehaviour
{
    public float rotationSpeed = 10f; // Speed of the platform's rotation
    public bool isRightRotation = true;
    public string rotationAxis = "Z";
    private Quaternion startRotation;

    private void Start()
    {
        startRotation = transform.rotation;
    }

    void FixedUpdate()
    {
        // rotationAxis must be exactly "X", "Y" or "Z"; any other string leaves the platform
        // still. Each step assumes the default 0.02 s fixed timestep: rotationSpeed 10 gives 0.2°
        // per step, or 10°/s.
        if (rotationAxis == "Z")
        {
            // Rotate the platform on the Z axis
            transform.Rotate(0, 0, isRightRotation ? rotationSpeed * 0.02f : rotationSpeed * -0.02f);
        }
        else if (rotationAxis == "Y")
        {
            // Rotate the platform on the Y axis
            transform.Rotate(0, isRightRotation ? rotationSpeed * 0.02f : rotationSpeed * -0.02f, 0);
        }
        else if (rotationAxis == "X")
        {
            // Rotate the platform on the X axis
            transform.Rotate(isRightRotation ? rotationSpeed * 0.02f : rotationSpeed * -0.02f, 0, 0);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Check if the player is the one interacting with the platform
        if (other.CompareTag("Player"))
        {
            // Attach the player to the platform
            other.transform.parent = transform;
        }
    }

    /// <summary>
    /// Leaving sets the player's parent to null, placing them at the scene root rather than under
    /// any earlier parent.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        // Check if the player is the one leaving the platform
        if (other.CompareTag("Player"))
        {
            // Detach the player from the platform
            other.transform.parent = null;

        }
    }

    /// <summary>
    /// Restores the rotation captured in Start, plus the first child's local rotation.
    /// </summary>
    public void ResetRotation()
    {
        // Reset the parent's rotation
        transform.rotation = startRotation;

        // Reset the child's local rotation
        if (transform.childCount > 0)
        {
            transform.GetChild(0).localRotation = Quaternion.identity;
        }
    }
}
