/*
 * Moves a character with a CharacterController for the locally owned Photon view. Keyboard input
 * drives run, idle, jump, death and attack animator triggers. A dummy only falls under gravity,
 * while testMovement walks the object back and forth between two transforms at a fixed height. An
 * attack turns the bat collider on for a short window, and keys are ignored while the chat field
 * has focus. StopMovement freezes movement, but the jump timer keeps running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class DogeMovementController : MonoBehaviour
{
    public string XAxis = "Horizontal";
    public string YAxis = "Vertical";
    public string JumpButton = "Jump";

    private CharacterController controller;
    private Vector3 velocity;
    private Vector2 input;

    public float dogeMovementSpeed = 3f;
    private bool _isMoving = true;

    public bool testMovement = false;
    public Transform startMovePos;
    public Transform endMovePos;

    private Animator _animator;
    public BoxCollider batCollider;

    private Photon.Pun.PhotonView view;
    private TMPro.TMP_InputField _chatInput;

    private bool _isRunning;
    private bool _isIdle;
    private bool _animationDelay;

    public bool isDummy;

    /// <summary>
    /// Counts down every frame; a jump needs it below zero and resets it to 1, so at most one jump
    /// per second.
    /// </summary>
    private float _jumpDelay;

    private void Start()
    {
        _chatInput = GameObject.Find("chatInput").GetComponent<TMPro.TMP_InputField>();
        view = GetComponent<Photon.Pun.PhotonView>();
        _animator = GetComponent<Animator>();
        controller = GetComponent<CharacterController>();

        // On a dummy the bat collider keeps its editor state; on a player it starts off, and only
        // enableAttack turns it on.
        if (!isDummy)
            batCollider.enabled = false;
        
        if(testMovement)
            StartCoroutine(testMovementController());

        // If reading IsMine throws, such as when no PhotonView was found, setup ends and the
        // camera stays where it is.
        try
        {
            var _ = view.IsMine;
        }
        catch (Exception e)
        {
            return;
        }

        if (view.IsMine)
        {
            // The main camera becomes a child of the local player only, so it follows that
            // character.
            Camera.main.transform.SetParent(transform);
        }
    }

    private IEnumerator testMovementController()
    {
        // The loop stops within 2 units of the target rather than on it; y is restored each step
        // so only x and z change.
        while (Vector3.Distance(transform.position, endMovePos.position) > 2f)
        {
            var yVal = transform.position.y;
            transform.position = Vector3.MoveTowards(transform.position, endMovePos.position , dogeMovementSpeed * Time.deltaTime);
            transform.position = new Vector3(transform.position.x, yVal, transform.position.z);
            yield return null;
        }
        
        while (Vector3.Distance(transform.position, startMovePos.position) > 2f)
        {
            var yVal = transform.position.y;
            
            transform.position = Vector3.MoveTowards(transform.position, startMovePos.position , dogeMovementSpeed * Time.deltaTime);
            transform.position = new Vector3(transform.position.x, yVal, transform.position.z);
            yield return null;
        }
        
        // A fresh coroutine repeats the round trip endlessly.
        StartCoroutine(testMovementController());
    }

    public void StopMovement()
    {
        _isMoving = false;
    }

    private IEnumerator delayAnimation()
    {
        _animationDelay = true;
        yield return new WaitForSeconds(.5f);
        _animationDelay = false;
    }

    private void Update()
    {
        if (isDummy)
        {
            // Gravity is tripled and turned into local space so the local velocity can be turned
            // back to world space for the move.
            var gravity = Physics.gravity * Time.deltaTime * 3.0f;
            velocity += transform.InverseTransformDirection(gravity);
            
            var worldVelocity = transform.TransformDirection(velocity);
            controller.Move(worldVelocity * Time.deltaTime);
            return;
        }
        
        try
        {
            var _ = view.IsMine;
        }
        catch (Exception e)
        {
            return;
        }

        if (view.IsMine)
        {
            _jumpDelay -= Time.deltaTime;

            if (!_isMoving)
                return;

            // Clearing velocity on the ground keeps gravity from building up while standing.
            if (controller.isGrounded)
            {
                velocity = Vector3.zero;
            }

            // Jump sets upward speed to 12 before gravity is added in the same frame.
            if (Input.GetKeyDown(KeyCode.Space) && !_chatInput.isFocused && _jumpDelay < 0)
                velocity.y = 12f;
            
            input.x = Input.GetAxis(XAxis);
            // While chat has focus, input.y keeps its old value and x/z speed is not set from
            // input; input.x is still read but unused.
            if (!_chatInput.isFocused)
            {
                input.y = Input.GetAxis(YAxis);

                // Abs then Sign gives the axis value times 5 with its sign; for input.x = -0.4
                // this is 2 * -1 = -2.
                velocity.x = Mathf.Abs(input.x) * 5f;
                velocity.x *= Mathf.Sign(input.x);
                velocity.z = Mathf.Abs(input.y) * 5f;
                velocity.z *= Mathf.Sign(input.y);
            }
            
            var gravity = Physics.gravity * Time.deltaTime * 3.0f;
            velocity += gravity;
            
            velocity = transform.TransformDirection(velocity);
            controller.Move(velocity * Time.deltaTime);

            // Only forward input (input.y > 0) counts as running; backward or sideways input plays
            // idle. The _isRunning and _isIdle flags make each trigger fire once per change.
            if (input.y > 0 )
            {
                if (!_isRunning)
                {
                    _isIdle = false;
                    _isRunning = true;
                    _animator.ResetTrigger("idle");
                    _animator.SetTrigger("run");
                }
            }
            else if (!_isIdle)
            {
                _isRunning = false;
                _isIdle = true;
                _animator.ResetTrigger("run");
                _animator.SetTrigger("idle");
            }

            // Repeats the jump test above before _jumpDelay is reset, so the upward speed and the
            // jump animation start in the same frame.
            if (Input.GetKeyDown(KeyCode.Space) && !_chatInput.isFocused &&  _jumpDelay < 0)
            {
                _jumpDelay = 1;
                _isIdle = false;
                _isRunning = false;
                _animator.ResetTrigger("idle");
                _animator.ResetTrigger("run");
                _animator.ResetTrigger("death");
                _animator.ResetTrigger("attack");
                _animator.SetTrigger("jump");
            }

            if (Input.GetKeyDown(KeyCode.Q) && !_chatInput.isFocused)
            {
                _isIdle = false;
                _isRunning = false;
                _animator.ResetTrigger("idle");
                _animator.ResetTrigger("run");
                _animator.ResetTrigger("jump");
                _animator.ResetTrigger("attack");
                _animator.SetTrigger("death");
            }

            // _isAttacking blocks a new attack until enableAttack ends, 1.1 seconds after it
            // starts.
            if (Input.GetKeyDown(KeyCode.E) && !_chatInput.isFocused && !_isAttacking)
            {
                _isIdle = false;
                _isRunning = false;
                _animator.ResetTrigger("idle");
                _animator.ResetTrigger("run");
                _animator.ResetTrigger("jump");
                _animator.ResetTrigger("death");
                _animator.SetTrigger("attack");
                StartCoroutine(enableAttack());
            }
        }
    }

    private bool _isAttacking = false;
    /// <summary>
    /// The collider is on from 0.3 to 0.8 seconds after the key press, and a new attack is allowed
    /// at 1.1 seconds.
    /// </summary>
    private IEnumerator enableAttack()
    {
        _isAttacking = true;
        yield return new WaitForSeconds(0.3f);
        batCollider.enabled = true;
        yield return new WaitForSeconds(0.5f);
        batCollider.enabled = false;
        yield return new WaitForSeconds(0.3f);
        _isAttacking = false;
    }
}
