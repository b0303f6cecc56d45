/*
 * Drives a field bot with a CharacterController, using the ball rigidbody that BallController
 * assigns. While the ball moves toward the bot's own goal, the bot runs to a point two units
 * beside the ball; otherwise it chases the ball with gravity applied. On the master client, a
 * collision with the ball becomes a bot kick through SendKickBallEvent.
 */
using Photon.Pun;
using UnityEngine;

public class Bot : MonoBehaviour
{
    public Transform enemyGoal;
    public Transform myGoal;
    public Rigidbody ballRigidbody;

    private CharacterController cc;
    private Vector3 velocity;

    private Animator _animator;

    public float moveSpeed = 5f;
    public float animationSpeed = 1.2f;
    public float rotateSpeed = 5f;
    public float gravity = 9.81f;
    private float closeToBallDistance = 4f; // Adjust as needed
    public Transform spawnPosition;
    public FootballUIController FootballUIController;

    public float respawnTime;
    void Start()
    {
        cc = GetComponent<CharacterController>();
        _animator = transform.GetComponent<Animator>();
        _animator.speed = animationSpeed;
    }

    void Update()
    {
        if (ballRigidbody == null)
            return;

        // The bot idles before the countdown reaches −1 and for 0.1 s after respawnTime, easing
        // its animation speed toward zero.
        if (FootballUIController.timer < -1 || Time.time - respawnTime < 0.1f)
        {
            _animator.SetFloat("Input Magnitue", 0, 0.07f, Time.deltaTime);
            return;
        }

        // Direction to the ball
        Vector3 directionToBall = ballRigidbody.position - transform.position;

        // Determine strategy based on the ball's position relative to the bot and the opponent's goal
        Vector3 directionToTarget;
        Vector3 ballToMyGoalDirection = myGoal.position - ballRigidbody.position;

        // An angle under 90° means the ball's velocity has a component toward the bot's own goal.
        if (Vector3.Angle(ballRigidbody.velocity, ballToMyGoalDirection) < 90)
        {
            // The target is the direction to the ball rotated 90° about y and placed 2 units from
            // the ball, so the bot moves alongside the ball rather than into it.
            Vector3 interceptTarget = ballRigidbody.position +
                                      Quaternion.Euler(0, 90, 0) * directionToBall.normalized * 2f;
            Quaternion lookRotation = Quaternion.LookRotation(interceptTarget - transform.position);
            // Only the yaw is kept, so the bot never tilts toward a ball above or below it.
            lookRotation = Quaternion.Euler(0f, lookRotation.eulerAngles.y, 0f);

            transform.rotation =
                Quaternion.Slerp(transform.rotation, lookRotation, rotateSpeed * Time.deltaTime);

            // Here velocity carries whatever vertical speed the chase branch last built up,
            // because gravity is not updated in this branch.
            Vector3 movement = (interceptTarget - transform.position).normalized * moveSpeed + velocity;
            cc.Move(movement * Time.deltaTime);
        }
        else
        {
            // If not, move towards the ball
            // Direction to the ball
            Quaternion lookRotation = Quaternion.LookRotation(directionToBall);
            lookRotation = Quaternion.Euler(0f, lookRotation.eulerAngles.y, 0f);
            // Sets player rotation to his movement direction so that Doge's front always face his movement
            transform.rotation =
                Quaternion.Slerp(transform.rotation, lookRotation, rotateSpeed * Time.deltaTime);

            // Gravity builds up only in the chase branch, and is reset while the bot is grounded.
            if (cc.isGrounded && velocity.y < 0)
            {
                velocity.y = 0;
            }
            velocity.y -= gravity * Time.deltaTime;

            if (directionToBall.magnitude < closeToBallDistance)
            {
                Vector3 movement = directionToBall.normalized * moveSpeed + velocity;
                cc.Move(movement * Time.deltaTime);
            }
            else
            {
                Vector3 movement = directionToBall.normalized * moveSpeed + velocity;
                cc.Move(movement * Time.deltaTime);
            }
        }

        // The parameter is the actual speed as a fraction of moveSpeed, damped over 0.07 s.
        _animator.SetFloat("Input Magnitue", Mathf.Abs(cc.velocity.magnitude) / moveSpeed, 0.07f, Time.deltaTime);
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.gameObject.CompareTag("Ball") && PhotonNetwork.IsMasterClient)
        {
            // A bot kick passes double the bot's speed, the bot flag and caller number 2, so it
            // does not share the kick-sound cooldown with player kicks.
            hit.gameObject.GetComponent<BallController>().SendKickBallEvent(transform.position,
                cc.velocity.magnitude * 2, -cc.velocity.normalized, true,
                2);
        }
    }
}
