/*
 * Drives a goalkeeper bot with a CharacterController. It stays still during the match countdown
 * and just after a respawn. It steps out toward the ball when the ball is near, or sways across
 * the goal otherwise. FootballUIController sets the ball, goal, speeds and UI reference after
 * spawning the bot. Contact with the ball sends a kick event, but only on the master client.
 */
using UnityEngine;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using Object = UnityEngine.Object;

public class GoalkeeperBot : MonoBehaviour
{
    public float moveSpeed = 5f;
    public float rotateSpeed = 5f;
    public float defendRadius = 6f;
    public float animationSpeed = 1.2f;
    public float maxDistanceFromGoal = 4f;

    public Transform goal;
    public Rigidbody ballRigidbody;

    private CharacterController cc;
    private Vector3 velocity;
    private Vector3 targetPosition;

    private Animator _animator;

    public Transform spawnPosition;

    public FootballUIController FootballUIController;

    public float respawnTime;
    
    private void Start()
    {
        cc = GetComponent<CharacterController>();
        _animator = transform.GetComponent<Animator>();
        _animator.speed = animationSpeed;
    }

    private void Update()
    {
        if (ballRigidbody == null)
        {
            return;
        }
        
        // While the UI timer is negative (the countdown) the bot eases its animation to idle and
        // does not move.
        if(FootballUIController.timer < 0 )
        {
            _animator.SetFloat("Input Magnitue", 0, 0.07f, Time.deltaTime);
            return;
        }
        // Keeps the bot idle for 0.2 s after FootballUIController moves it back to its spawn
        // point.
        if (Time.time - respawnTime < 0.2f)
        {
            _animator.SetFloat("Input Magnitue", 0, 0.07f, Time.deltaTime);
            return;
        }
        
        
        Vector3 direction = ballRigidbody.position - transform.position;
        
        // Gravity builds up in velocity.y and is reset while the bot is grounded;
        // CharacterController.Move handles the collision with the floor.
        if (cc.isGrounded && velocity.y < 0)
        {
            velocity.y = 0;
        }
        velocity.y -= 9.81f * Time.deltaTime;

        // Inside defendRadius the target is halfway between ball and goal, clamped to
        // maxDistanceFromGoal. A ball 10 units out gives a midpoint 5 out, clamped to 4.
        if (direction.magnitude < defendRadius)
        {
            Vector3 interpolatedPosition = (ballRigidbody.position + goal.position) / 2f;
            
            interpolatedPosition = goal.position + Vector3.ClampMagnitude(interpolatedPosition - goal.position, maxDistanceFromGoal);
            
            targetPosition = interpolatedPosition;
        }
        else
        {
            // Otherwise the bot patrols from -2 to +2 along world z around the goal, following a
            // sine of time.
            targetPosition = goal.position + new Vector3(0, 0, Mathf.Sin(Time.time) * 2);
        }

        Quaternion lookRotation = Quaternion.LookRotation(targetPosition - transform.position);
        // Keeps only the yaw, so the bot never tilts toward a target above or below it.
        lookRotation = Quaternion.Euler(0, lookRotation.eulerAngles.y, 0);
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, rotateSpeed * Time.deltaTime);

        // Moves at full moveSpeed toward the target with gravity added. When the bot sits on the
        // target, normalized returns zero and only gravity remains.
        Vector3 movement = (targetPosition - transform.position).normalized * moveSpeed + velocity;
        cc.Move(movement * Time.deltaTime);
        // Feeds the animator the actual speed as a fraction of moveSpeed, smoothed over 0.07 s.
        _animator.SetFloat("Input Magnitue", Mathf.Abs(cc.velocity.magnitude) / moveSpeed , 0.07f, Time.deltaTime);

    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.gameObject.CompareTag("Ball") && PhotonNetwork.IsMasterClient)
        {
            // The kick goes opposite to the bot's own motion, so a keeper walking into the ball
            // sends it back the way it came.
            hit.gameObject.GetComponent<BallController>().SendKickBallEvent(transform.position, 5, -cc.velocity.normalized, true, 3);
        }
    }
}
