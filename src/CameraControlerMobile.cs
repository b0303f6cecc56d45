/*
 * Feeds camera look input to Cinemachine and wires the on-screen mobile controls to the local
 * player's movement. Awake shows the joystick overlay on mobile in Parkour, Adventure and Football
 * scenes and hides some scene UI by child index. SetupMobileControlls must then be called to
 * attach the jump, dash and leave-room buttons. On mobile, Update turns right-half finger drags,
 * or the mouse axes when no finger is down, into movementDelta. GetAxisValue hands out each axis
 * once and zeroes it, so a delta reaches the camera a single time; off mobile it reads the mouse
 * axes directly.
 */
using Cinemachine;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CameraControlerMobile : MonoBehaviour, AxisState.IInputAxisProvider
{
    /// <summary>
    /// Last screen position of each tracked finger, keyed by fingerId; an entry lives from Began
    /// until Ended or Canceled, and a Moved delta is measured against it.
    /// </summary>
    private Dictionary<int, Vector2> lastFingerPositions = new Dictionary<int, Vector2>();
    private Vector2 movementDelta = Vector2.zero;
    /// <summary>
    /// Scales touch pixel deltas; a finger moving from (800,300) to (810,295) gives (10,-5) * 0.2 =
    /// (2,-1).
    /// </summary>
    private float touchSensitivity = 0.2f;
    private float joystickSensitivity = 5f;

    public DogeMovementController3D DogeMovementController;
    public GameObject mobileJoystickUI;
    public FixedJoystick movementJoystickInput;
    private bool _isEditor;

    private void Awake()
    {
        // The joystick is taken as the first child of the overlay, and its parent's other children
        // are later looked up by index as the action buttons.
        movementJoystickInput = mobileJoystickUI.transform.GetChild(0).GetComponent<FixedJoystick>();
        if (SceneManager.GetActiveScene().name.StartsWith("Parkour") || SceneManager.GetActiveScene().name == "Adventure" || SceneManager.GetActiveScene().name.StartsWith("Football"))
        {

            if (Application.isMobilePlatform)
            {
                mobileJoystickUI.SetActive(true);
            }

	        if (Application.isMobilePlatform)
	        {
                if (SceneManager.GetActiveScene().name == "Adventure")
                {
                    var mobileUI = FindObjectOfType<adventureModeUIController>().transform;
                    mobileUI.GetChild(1).gameObject.SetActive(false);
		            mobileUI.GetChild(3).gameObject.SetActive(false);
	            }
	        }
    
	        if (Application.isMobilePlatform)
	        {
                if (SceneManager.GetActiveScene().name.StartsWith("Football"))
                {
                    var mobileUI = FindObjectOfType<FootballUIController>().transform;
                    mobileUI.GetChild(4).gameObject.SetActive(false);
                }
            }

            if (Application.isMobilePlatform)
	        {
                if (SceneManager.GetActiveScene().name.StartsWith("Parkour"))
                {
                    var mobileUI = FindObjectOfType<BattleSceneManager>().transform;
                    mobileUI.GetChild(6).gameObject.SetActive(false);
		            // Child 4 of the button row is the respawn button, shown only on Parkour maps
		            // and routed to a surrender.
		            movementJoystickInput.transform.parent.GetChild(4).GetComponent<Button>().onClick.AddListener(RespawnPlayer);
		            movementJoystickInput.transform.parent.GetChild(4).gameObject.SetActive(true);
	            }
            }
        }
    }

    public void RespawnPlayer()
    {
        // Passes the local nickname, so PlayerSurrender's own-player check passes and the
        // surrender RPC is sent.
        FindObjectOfType<FinishLine>().PlayerSurrender(PhotonNetwork.LocalPlayer.NickName);
    }

    public void SetupMobileControlls()
    {
        movementJoystickInput.transform.parent.GetChild(1).GetComponent<Button>().onClick.AddListener(JumpButtonClick);
        movementJoystickInput.transform.parent.GetChild(2).GetComponent<Button>().onClick.AddListener(DashButtonClick);
        // Children 1 to 3 of the joystick's parent are jump, dash and leave room, in that order.
        movementJoystickInput.transform.parent.GetChild(3).GetComponent<Button>().onClick.AddListener(ServerManager.SM.LeaveRoom);
    }

    public void JumpButtonClick()
    {
        DogeMovementController.MobileJump();
    }

    public void DashButtonClick()
    {
        DogeMovementController.Dash();
    }

    private void OnDestroy()
    {
        // If any step of the lookup throws, the exception is written to the console and
        // destruction carries on.
        try
        {
            movementJoystickInput.transform.parent.GetChild(1).GetComponent<Button>().onClick.RemoveListener(JumpButtonClick);
            movementJoystickInput.transform.parent.GetChild(2).GetComponent<Button>().onClick.RemoveListener(DashButtonClick);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
        }
    }

    private void Update()
    {
        if (ServerManager.SM.isMobile)
        {
            bool movementFound = false;

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
            
                // Any touch sets this, including a left-half touch that the check below skips, so
                // the mouse fallback runs only with no finger down.
                movementFound = true;
                // Left-half touches belong to the joystick and are skipped, but Ended and Canceled
                // always pass, so a finger that started on the right and slid left is still
                // removed.
                if (touch.position.x > Screen.width / 2 || touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    switch (touch.phase)
                    {
                        case TouchPhase.Began:
                            if (!lastFingerPositions.ContainsKey(touch.fingerId))
                            {
                                lastFingerPositions.Add(touch.fingerId, touch.position);
                            }

                            break;
                        case TouchPhase.Moved:
                            if (lastFingerPositions.ContainsKey(touch.fingerId))
                            {
                                Vector2 deltaMovement = touch.position - lastFingerPositions[touch.fingerId];
                                lastFingerPositions[touch.fingerId] = touch.position;
                                // Overwrites rather than adds, so with two right-half fingers
                                // moving, the later one in the touch list wins this frame.
                                movementDelta = deltaMovement * touchSensitivity;
                            }
                            break;
                        case TouchPhase.Ended:
                        case TouchPhase.Canceled:
                            if (lastFingerPositions.ContainsKey(touch.fingerId))
                            {
                                lastFingerPositions.Remove(touch.fingerId);
                            }
                            break;
                    }
                }
            }

            if (!movementFound)
            {
                
                float horizontalMouseMovement = Input.GetAxis("Mouse X") * joystickSensitivity;
                float verticalMouseMovement = Input.GetAxis("Mouse Y") * joystickSensitivity;

                movementDelta = new Vector2(horizontalMouseMovement, verticalMouseMovement);
            }
        }
    }

    public float GetAxisValue(int axis)
    {
        if (ServerManager.SM.isMobile)
        {
            float axisValue = 0f;

	        // Reading an axis zeroes it; axes other than 0 and 1 return 0.
	        if (axis == 0)
            {
                axisValue = movementDelta.x;
                movementDelta.x = 0f;
            }
	        else if(axis == 1)
            {
                axisValue = movementDelta.y;
                movementDelta.y = 0f;
	        }
	        return axisValue;
        }
	    else
        {
            switch (axis)
            {
                case 0:
                    return Input.GetAxis("Mouse X");
                case 1:
                    return Input.GetAxis("Mouse Y");
                default:
                    return 0f;
            }    
        }
    }
}
