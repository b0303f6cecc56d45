/*
 * Drives one player character from keyboard, controller or mobile joystick input through a
 * CharacterController, and mirrors its state into Animator parameters and HUD sprites. Start finds
 * the camera, look-at target, attack HUD and scene-specific objects, and Update then runs every
 * frame: remote or menu copies only toggle the jetpack model, while the owned copy reads input,
 * applies gravity, jump, dash, attack, jetpack, swimming and slope sliding, and finally calls Move
 * once. Timing rests on timestamps compared against Time.time, not on coroutines. Many branches
 * depend on the active scene name, and UI updates need the attack controller assigned in Start.
 */
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DogeMovementController3D : MonoBehaviour
{
    #region Variables

    private CinemachineFreeLook _freeLook;
    private CharacterController _controller;
    /// <summary>
    /// Jump target height; Jump turns it into a launch speed with the gravity multiplier.
    /// </summary>
    [SerializeField] private float _jumpHeight = 1f;
    /// <summary>
    /// Scales Physics.gravity for falling and for the jump launch speed.
    /// </summary>
    [SerializeField] private float _gravityMultiplier = 2f;
    /// <summary>
    /// Window in which a jump still counts after leaving the ground, and during which a fresh jump
    /// cannot be repeated.
    /// </summary>
    [SerializeField] private float _jumpButtonGracePeriod = 0.2f;
    private Animator _animator;
    /// <summary>
    /// Vertical speed carried between frames; gravity accumulates into it unless flying, and it is
    /// written into velocity.y before Move.
    /// </summary>
    private float _ySpeed;
    private float _lastGroundedTime;
    private float _lastJumpTime;
    private float _originalStepOffset;
    private float _playerSpeed = 4f;
    private float _lastRollTime;
    private bool _isRolling;
    private float _lastAttackTime;
    private bool _isAttacking;
    private bool _isAttacking2;
    private bool _isFlying;
    private bool _wasFlying;
    private bool _isStartingToFly;
    private bool _isLanded;
    private float _flyStartTime;
    private float _flyStartSpeed;
    private bool _isDancing;
    /// <summary>
    /// Blend value for the "Dance Type" animator float: 0, 0.5 or 1 depending on the dance key.
    /// </summary>
    private float _danceType;
    public KeyCode dashKey = KeyCode.LeftShift;
    public KeyCode jumpKey = KeyCode.Space;
    public KeyCode leaveGameKey = KeyCode.F;
    public KeyCode jetpackKey = KeyCode.Alpha1;
    public KeyCode interactKey = KeyCode.E;
    public string dashButton = "Fire1";
    public string jumpButton = "Fire2";
    public string leaveGameButton = "Fire4";
    public string jetpackButton = "Fire5";
    public string interactButton = "Fire3";
    /// <summary>
    /// Set to 1 while the leave key is held and to 0 otherwise; divided by 3 into the rift HUD
    /// fill.
    /// </summary>
    private float _riftChargeDuration;

    private Transform _cameraTransform;
    private Transform _playerLookAtPos;
    public GameObject jetPackGameobject;

    /// <summary>
    /// Ground normal taken from the last low collider hit; used for slope sliding and the jump
    /// angle limit.
    /// </summary>
    private Vector3 currentSurfaceNormal = Vector3.up;
    private bool _isJumping;
    private PhotonView _view;
    public bool isMenuDoge;
    private string _sceneName;
    public bool isMenuUnlocked;
    private DogeAttacksController _dogeAttackController;
    private DogeCollisionController3D _dogeCollisionController;
    public FixedJoystick Joystick;

    public void UpdateKeybinds()
    {
        // Each stored name falls back to the current key's name; a stored string that is not a
        // KeyCode name makes Enum.Parse throw.
        dashKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("dashKey", dashKey.ToString()));
        jumpKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("jumpKey", jumpKey.ToString()));
        leaveGameKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("leaveGameKey", leaveGameKey.ToString()));
        jetpackKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("jetpackKey", jetpackKey.ToString()));
        interactKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("interactKey", interactKey.ToString()));
    }

    // Audio
    public AudioClip DashAudioClip;
    public AudioClip WarriorDashAudioClip;
    public AudioClip JumpAudioClip;
    public AudioClip AttackAudioClip;
    public AudioClip MageAttackAudioClip;
    public AudioClip WarriorAttackAudioClip;
    public AudioClip SwimmingAudioClip;
    public AudioClip JetPackStartAudioClip;
    public AudioClip JetPackIdleAudioClip;
    private AudioSource _audioSource;

    public ServerManager.CurrentCharacter activeDoge;

    public FootballUIController FootballUIController;
    public ScoreboardParkour ScoreBoardParkour;
    public float playerHitBallTime;

    #endregion

    #region Awake

    private void Awake()
    {
        // Fetched in Awake so Start can set minMoveDistance and read stepOffset from it.
        _controller = transform.GetComponent<CharacterController>();
    }

    #endregion

    #region Start

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _freeLook = FindObjectOfType<CinemachineFreeLook>();
        _dogeCollisionController = GetComponent<DogeCollisionController3D>();
        // A CharacterController skips moves shorter than minMoveDistance; zero lets the small
        // per-frame moves and nudges apply.
        _controller.minMoveDistance = 0;
        _animator = transform.GetComponent<Animator>();
        _cameraTransform = FindObjectOfType<Camera>().transform;
        _originalStepOffset = _controller.stepOffset;
        _lastJumpTime = Time.time;
        jetPackGameobject.SetActive(false);
        _sceneName = SceneManager.GetActiveScene().name;
        _view = GetComponent<PhotonView>();


        // Only the local player's copy, or any copy in the main menu, wires up mobile controls,
        // keybinds and the camera look-at target.
        if (_view.IsMine || _sceneName == "MainMenu")
        {
            if (ServerManager.SM.isMobile)
            {
                var cam = FindObjectOfType<CameraControlerMobile>();
                cam.DogeMovementController = this;
                Joystick = cam.movementJoystickInput;
                cam.SetupMobileControlls();
            }

            UpdateKeybinds();
            _playerLookAtPos = GameObject.Find("PlayerLookAtPos").transform;
            if (_sceneName != "MainMenu")
            {
                // The attack HUD controller is needed by later Update code in every scene except
                // MainMenu, Adventure and AdventureTest.
                _dogeAttackController = _playerLookAtPos.GetComponent<DogeAttacksController>();
            }
        }

        if (_view.Owner != null)
        {
            // The name label sits at a fixed child path (child 1, then 0, then 2); changing the
            // prefab hierarchy breaks this lookup.
            transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = _view.Owner.NickName;
            if (SceneManager.GetActiveScene().name.StartsWith("Football"))
            {
                GetComponent<DogeFootballController>().CheckMyColor();
            }
        }
        else
        {
            transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = ServerManager.SM.playerName;
        }

        _riftChargeDuration = 0;

        // Returns at once for the owned copy or outside Football scenes, so only remote players in
        // Football are moved to layer 8.
        SetLayerRecursively(gameObject, 8);

        if (SceneManager.GetActiveScene().name.StartsWith("Football"))
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                if (FootballUIController == null)
                {
                    FootballUIController = FindObjectOfType<FootballUIController>();
                }

                // Non-master clients in Football start at the spectate position facing 180
                // degrees, and the match timer text shows SPECTATE.
                transform.position = FootballUIController.spectatePosition.position;
                FootballUIController.matchTimeText.text = "SPECTATE";
                transform.rotation = Quaternion.Euler(0, 180, 0);
            }
        }

        if (SceneManager.GetActiveScene().name.StartsWith("Parkour"))
        {
            if (_view.IsMine)
            {
                ScoreBoardParkour = FindObjectOfType<ScoreboardParkour>();
                // The owned Parkour player takes the audio listener from the main camera so sound
                // is heard from the character.
                Destroy(Camera.main.GetComponent<AudioListener>());
                gameObject.AddComponent<AudioListener>();
            }
        }
    }

    public void ResetPlayerGravity()
    {
        // A small negative speed, as in the grounded branch, keeps the controller pressed to the
        // ground.
        _ySpeed = -1;
    }

    public void SetPlayerNameMenu()
    {
        transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "gg";
    }

    private void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if(_view.IsMine || !SceneManager.GetActiveScene().name.StartsWith("Football")) return;
        print("CHANGING OTHER PLAYER LAYER!! CHECK?");
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    #endregion

    #region Audio

    private void PlaySwimSound()
    {
        _audioSource.PlayOneShot(SwimmingAudioClip);
    }

    private void PlayDashSound()
    {
        switch (activeDoge)
        {
            // Doge and Mage share the same dash clip; any other character value throws.
            case ServerManager.CurrentCharacter.Doge:
                _audioSource.PlayOneShot(DashAudioClip);
                break;
            case ServerManager.CurrentCharacter.Mage:
                _audioSource.PlayOneShot(DashAudioClip);
                break;
            case ServerManager.CurrentCharacter.Warrior:
                _audioSource.PlayOneShot(WarriorDashAudioClip);
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    private void PlayJetPackStart()
    {
        _audioSource.PlayOneShot(JetPackStartAudioClip);
    }

    private void PlayJetPackMovement()
    {
        _audioSource.PlayOneShot(JetPackIdleAudioClip);
    }

    private void PlayJumpSound()
    {
        _audioSource.PlayOneShot(JumpAudioClip);
    }


    private void PlayAttackSound()
    {
        switch (activeDoge)
        {
            case ServerManager.CurrentCharacter.Doge:
                _audioSource.PlayOneShot(AttackAudioClip);
                break;
            case ServerManager.CurrentCharacter.Mage:
                _audioSource.PlayOneShot(MageAttackAudioClip);
                break;
            case ServerManager.CurrentCharacter.Warrior:
                _audioSource.PlayOneShot(WarriorAttackAudioClip);
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
    }

    #endregion

    #region DogeActions

    /// <summary>
    /// Returns true on movement from either axis, on a press of Q, interact, Left Shift, dash or
    /// jetpack, on joystick deflection, or on any mapped controller button; Update uses it to end a
    /// dance.
    /// </summary>
    private bool IsActionInputDetected()
    {
        // Check for horizontal or vertical input from axes
        if (Input.GetAxisRaw("Horizontal") != 0 || Input.GetAxisRaw("Vertical") != 0)
        {
            return true;
        }

        // Check for specific key presses
        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(interactKey) ||
            Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(dashKey) || Input.GetKeyDown(jetpackKey))
        {
            return true;
        }

        // Check for joystick input on mobile
        if (Joystick != null)
        {
            if (Joystick.Horizontal != 0 || Joystick.Vertical != 0)
            {
                return true;
            }
        }
        //check for controller inputs
        if (Input.GetButtonDown(jumpButton) || Input.GetButtonDown(dashButton) ||
            Input.GetButtonDown(leaveGameButton) || Input.GetButtonDown(jetpackButton) || Input.GetButtonDown(interactButton))
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Update

    private void Update()
    {
        // Remote copies and menu copies show the jetpack only while the animator plays a "Rocket"
        // or "Fly" clip; an empty clip array makes the [0] index throw, which the catch absorbs.
        if (!_view.IsMine || isMenuDoge)
        {
            try
            {
                if (_animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Rocket" || _animator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "Fly")
                {
                    jetPackGameobject.SetActive(true);
                }
                else
                {
                    jetPackGameobject.SetActive(false);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }

            // Menu copies continue into full input handling only once isMenuUnlocked is set;
            // remote copies stop here.
            if (!isMenuUnlocked)
                return;
        }

        // timeSinceSwimEnded is compared as a moment in time, so the swim animation lingers 0.3 s
        // after swimming stops.
        if (isSwimming || Time.time - timeSinceSwimEnded < 0.3f )
        {
            _animator.SetBool("isSwimming", true);
        }
        else
        {
            _animator.SetBool("isSwimming", false);
        }

        // Moves the camera look-at point toward 1.25 units above the player, covering about a
        // tenth of the gap for each 1/100 s of frame time.
        _playerLookAtPos.position = Vector3.Lerp(_playerLookAtPos.position, transform.position + new Vector3(0,1.25f,0),
            Time.deltaTime * 10);

        if (Input.mouseScrollDelta.y != 0)
        {
            try
            {
                // Each scroll notch changes the middle orbit radius by 0.2, kept between 4 and 8.
                _freeLook.m_Orbits[1].m_Radius -= Input.mouseScrollDelta.y / 5;
                _freeLook.m_Orbits[1].m_Radius = Mathf.Clamp(_freeLook.m_Orbits[1].m_Radius, 4f, 8f);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }


        //Dance Stop if doge 
        if (_isDancing)
        {
            if (_isDancing)
            {
                //stop if input is given by the user. 
                if ( _isDancing && IsActionInputDetected())
                {
                    _isDancing = false;
                    _animator.SetBool("isDancing", false);
                }
            }
        }

        //////////////////////////////////
        /// 
        /// <DOGE ACTIONS>
        /// 

        //Get the nput direction 
        var inputDirection = ServerManager.SM.isChatOn ? Vector3.zero : new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));

        if (Joystick != null)
        {
            if (Joystick.Horizontal != 0 || Joystick.Vertical != 0)
            {
                inputDirection = new Vector3(Joystick.Horizontal, 0, Joystick.Vertical);
            }
        }


        //Get the amount of input pressed
        var inputMagnitude = Mathf.Clamp01(inputDirection.magnitude);
        // Holding Shift walks at a third of the input magnitude; combined with the swim reduction
        // below it becomes a ninth.
        if (!ServerManager.SM.isChatOn)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                inputMagnitude /= 3;
            }
        }

        //Lower input magnitutde if swimming is happening
        if (isSwimming || Time.time - timeSinceSwimEnded < 0.4f)
        {
            inputMagnitude /= 3f;
        }

        if (!ServerManager.SM.isChatOn)
        {
            if (Input.GetKeyDown(dashKey) || Input.GetButtonDown(dashButton))
            {
                // Dash has a 1 s cooldown from the last roll and is blocked during a ground
                // attack.
                if (Time.time - _lastRollTime > 1 && !_isAttacking) // if the players isnt rolling 
                {
                    Dash();
                }
            }
        }

        // Holding the leave key or button calls LeaveRoom on the same frame; the charge is then
        // stored as -1 and returns to 0 once released.
        if (!ServerManager.SM.isChatOn && (Input.GetKey(leaveGameKey) || Input.GetButton(leaveGameButton)))
        {
            _riftChargeDuration = 1;
            if (_riftChargeDuration > 0)
            {
                ServerManager.SM.LeaveRoom();
                _riftChargeDuration = -1;
            }
        }
        else
        {
            _riftChargeDuration = 0;
        }

        if (_sceneName != "MainMenu" && _sceneName != "Adventure" && _sceneName != "AdventureTest")
        {
            _dogeAttackController.riftImage.fillAmount = _riftChargeDuration / 3;
        }

        if (!ServerManager.SM.isChatOn)
        {
            // The Football check inside this branch can never match, because the outer condition
            // already excludes Football.
            if (Input.GetKey(KeyCode.Q) && _sceneName != "Adventure" && _sceneName != "AdventureTest" && _sceneName != "Football")
            {
                _isAttacking2 = true;
                _animator.SetBool("isAttacking2", true);
                if (_sceneName == "Football")
                {
                    ServerManager.SM.ActivateFootballUiAbilityCooldown(1);
                }
            }
            else
            {
                _isAttacking2 = false;
                _animator.SetBool("isAttacking2", false);
                if (_sceneName != "MainMenu" && _sceneName != "Adventure" && _sceneName != "AdventureTest" && _sceneName != "Football")
                {
                    _dogeAttackController.bladestormImage.sprite = _dogeAttackController.bladestormOff;
                }
            }
        }

        // The roll flag lasts 0.6 s, while the doubled roll speed further down lasts only 0.4 s.
        if (Time.time - _lastRollTime > 0.6f)
        {
            _isRolling = false;
            _animator.SetBool("isRolling", false);
        }

        //Attack
        if (!ServerManager.SM.isChatOn)
        {
            // Attacks are allowed outside Football, not while swimming, with a 1 s cooldown; the
            // attack flag then clears after 0.7 s.
            if (Input.GetKeyDown(interactKey) && _sceneName != "Football" && Time.time - _lastAttackTime > 1f && !isSwimming)
            {
                _lastAttackTime = Time.time;
                _isAttacking = true;
                _animator.SetBool("isAttacking", true);
                if (_sceneName == "Football")
                {
                    ServerManager.SM.ActivateFootballUiAbilityCooldown(2);
                }
            }
        }

        if (Time.time - _lastAttackTime > 0.7f)
        {
            _isAttacking = false;
            _animator.SetBool("isAttacking", false);
        }
        /// <DOGE ACTIONS>
        /// 
        //////////////////////////////////
        

        //Update IsMoving boolean in animator
        _animator.SetFloat("Input Magnitue", inputMagnitude, 0.07f, Time.deltaTime);

        //Calculate direction relative to the camera not the player
        inputDirection = Quaternion.AngleAxis(_cameraTransform.rotation.eulerAngles.y, Vector3.up) * inputDirection;

        if (_isFlying)
        {
            // While flying the player follows the camera's full forward vector, including pitch,
            // instead of the stick direction.
            inputDirection = Camera.main.transform.forward;
        }

        //Normalize the direction, to make sure the player doesnt move faster diagonally
        inputDirection.Normalize();

        //Rotate the player
        if (inputDirection != Vector3.zero)
        {
            // Turns at up to 680 degrees per second, so a 180 degree turn takes about 0.26 s.
            var toRotation = Quaternion.LookRotation(inputDirection, Vector3.up);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, toRotation,
                680 * Time.deltaTime);
        }

        

        if (!_isFlying)
        {
            _ySpeed += Physics.gravity.y * Time.deltaTime * _gravityMultiplier;
        }

        // Swimming and steep slopes count as not grounded, so they skip the ground reset below.
        if (_controller.isGrounded && !isSwimming && !ShouldSlide())
        {
            _lastGroundedTime = Time.time;
            // Holding _ySpeed at -1 keeps isGrounded reporting true between frames; the grace
            // check keeps a fresh jump speed from being overwritten while the controller still
            // reports grounded.
            if (Time.time - _lastJumpTime > _jumpButtonGracePeriod)
            {
                _ySpeed = -1f;
            }

            _animator.SetBool("isGrounded", true);
            _animator.SetBool("isJumping", false);
            _isJumping = false;
            _animator.SetBool("isFalling", false);
            _controller.stepOffset = _originalStepOffset;
        }

        else
        {
            _animator.SetBool("isGrounded", false);
            // Falling shows earlier after a jump (below -2) than after walking off a ledge (below
            // -3).
            if ((_isJumping && _ySpeed < -2f) || _ySpeed < -3f)
            {
                _animator.SetBool("isFalling", true);
            }
        }

        if (!ServerManager.SM.isChatOn)
        {
            //Check for jump input
            if (Input.GetKeyDown(jumpKey) || Input.GetButtonDown(jumpButton))
            {
                if (!_isFlying && !isSwimming)
                {
                    Jump();
                }
            }
        }


        _isStartingToFly = Time.time - _flyStartTime < 1;

        //Check for JP input
        if (!ServerManager.SM.isChatOn && (Input.GetKey(jetpackKey) || Input.GetButton(jetpackButton)) && !_isLanded)
        {
            // Jetpack use is allowed for the master client in Football scenes, or in Adventure and
            // MainMenu when the inventory holds a Jetpack item.
            if (SceneManager.GetActiveScene().name.StartsWith("Football") && PhotonNetwork.IsMasterClient ||
               (SceneManager.GetActiveScene().name == "Adventure" || SceneManager.GetActiveScene().name == "MainMenu") && InventoryManager.Instance.HasItem("Jetpack"))
            {
                // Takeoff starts only from the ground; _flyStartSpeed begins at 15 for the launch
                // phase.
                if (_controller.isGrounded && _isFlying == false)
                {
                    _isFlying = true;
                    _flyStartTime = Time.time;
                    _flyStartSpeed = 15f;
                }

                _isStartingToFly = Time.time - _flyStartTime < 1;

                if (!_isStartingToFly)
                {
                    // At this point at least 1 s has passed since takeoff, so the clamp yields 1
                    // and full speed.
                    inputMagnitude = Mathf.Clamp(Time.time - _flyStartTime, 0f, 1f);

                    if (_controller.isGrounded)
                    {
                        // Touching ground after the launch phase sets _isLanded, which blocks the
                        // jetpack branch and ends flight next frame until the key is released.
                        _isLanded = true;
                    }
                }
            }
        }
        //if were executing a move or end the flying 
        else if (Time.time - _flyStartTime > 1 || _isLanded ||
                 (SceneManager.GetActiveScene().name.StartsWith("Football") && PhotonNetwork.IsMasterClient))
        {
            if (_isFlying)
            {
                // Clears pitch and roll left from flying along the camera forward, keeping only
                // yaw.
                Vector3 tempVect = transform.rotation.eulerAngles;
                tempVect.x = 0;
                tempVect.z = 0;

                transform.rotation = Quaternion.Euler(tempVect);
            }

            if (_isFlying)
            {
                _audioSource.Stop();
            }
            _isFlying = false;
            _flyStartSpeed = 0f;
        }

        // Releasing the jetpack input re-arms flight after a landing.
        if (!Input.GetKey(jetpackKey) && !Input.GetButton(jetpackButton))
        {
            _isLanded = false;
        }

        jetPackGameobject.SetActive(_isFlying);
        _animator.SetBool("isFlying", _isFlying);

        // Jetpack HUD sprite is only updated in scenes where the attack controller was assigned.
        if (_sceneName != "MainMenu" && _sceneName != "Adventure" && _sceneName != "AdventureTest")
        {
            if (_isFlying)
            {
                _dogeAttackController.jetpackImage.sprite = _dogeAttackController.jetpackOn;
            }
            else
            {
                _dogeAttackController.jetpackImage.sprite = _dogeAttackController.jetpackOff;
            }
        }

        //Apply movement
        var velocity = inputMagnitude * _playerSpeed * inputDirection;

        if (Time.time - _lastRollTime <= .4f)
        {
            velocity *= 2;
        }

        // A grounded attack zeroes horizontal movement; vertical speed is restored on the next
        // step unless flying.
        if (_isAttacking && _controller.isGrounded)
        {
            velocity = Vector3.zero;
        }

        if (!_isFlying)
        {
            velocity.y = _ySpeed;
        }

        // Launch phase: hover in place for 0.3 s, then rise at a speed falling from 15 by 15 per
        // second, about 4.5 when the 1 s phase ends.
        if (_isStartingToFly)
        {
            if (Time.time - _flyStartTime < .3f)
            {
                velocity = new Vector3(0, 0, 0f);
            }
            else
            {
                velocity = new Vector3(0, _flyStartSpeed, 0f);
                _flyStartSpeed -= 15 * Time.deltaTime;
            }

        }

        // After launch, flight speed is doubled, giving 8 units per second at full input.
        if (_isFlying && !_isStartingToFly)
        {
            velocity *= 2;
        }

        // Set on every frame the owned copy reaches this point, moving or not.
        DogeServerProperties.DSP.isDogeMoving = true;
        // Near-zero x and z get a tiny alternating nudge of ±0.01, so Move is never called with a
        // zero horizontal component.
        if (velocity.x > -.01f && velocity.x < .01f)
        {
            if (_xShift % 2 == 0)
            {
                velocity.x = .01f;
            }
            else
            {
                velocity.x = -.01f;
            }
            _xShift += 1;
        }
        if (velocity.z > -.01f && velocity.z < .01f)
        {
            if (_zShift % 2 == 0)
            {
                velocity.z = .01f;
            }
            else
            {
                velocity.z = -.01f;
            }
            _zShift += 1;
        }

        if (isSwimming)
        {
            if(_isSwimmingStarted == false)
            {
                _isSwimmingStarted = true;
                _swimStartTime = Time.time;
            }

            // After 0.3 s in water the upward drift grows by 1 per second and replaces vertical
            // speed, so 1.3 s into a swim the player rises at about 1 unit per second.
            if(Time.time - _swimStartTime > .3f)
            {
                _swimUplift += 1f * Time.deltaTime;
            }

            velocity.y = _swimUplift;
            _ySpeed = _swimUplift;
        }
        else
        {
            _swimUplift = 0;
            // The swim start is only re-armed once 0.3 s have passed since it began, so brief
            // exits and re-entries keep the earlier start time.
            if(Time.time - _swimStartTime > .3f)
            {
                _isSwimmingStarted = false;
            }
        }

        if (FootballUIController != null)
        {
            // Horizontal movement freezes when the Football timer reaches zero, the game has
            // ended, or for 3.3 s after a goal; gravity still applies.
            if (FootballUIController.timer <= 0 || FootballUIController.isGameEnded ||
                Time.time - FootballUIController.lastGoalTime < 3.3f)
            {
                velocity.x = 0;
                velocity.z = 0;
            }
        } else if (ScoreBoardParkour != null)
        {
            // While Parkour movement is blocked the player stands still, faces yaw 270 and dances.
            if (GameManagerParkour.instance.isPlayerMovementBlocked)
            {
                velocity.x = 0;
                velocity.z = 0;

                transform.rotation = Quaternion.Euler(0, 270, 0);
                _animator.SetBool("isDancing", true);
                _isDancing = true;
            }
        }

        _controller.Move(velocity * Time.deltaTime);

        // Sliding is a second Move after the main one, so it adds to this frame's movement.
        if (ShouldSlide())
        {
            SlideDownSlope();
        }

        // Time.time is constant within a frame, so this holds only on frames where the grounded
        // branch above ran; dances can start only while standing on walkable ground.
        if (Time.time - _lastGroundedTime == 0)
        {
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                _isDancing = true;
                _animator.SetBool("isDancing", true);
                _danceType = 0;
            }

            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                _isDancing = true;
                _animator.SetBool("isDancing", true);
                _danceType = .5f;
            }

            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                _isDancing = true;
                _animator.SetBool("isDancing", true);
                _danceType = 1;
            }
        }

        if (_isDancing)
        {
            _animator.SetFloat("Dance Type", _danceType, 0.07f, Time.deltaTime);
        }

        //Save from void
        if (transform.position.y <= -2.3f)
        {
            if (SceneManager.GetActiveScene().name.StartsWith("Football"))
            {
                ChangeDogePosition(
                    GameObject.Find("SpawnPoint").transform.position + new Vector3(0, 3, 0), 0);
            }
            else
            {
                transform.position = new Vector3(transform.position.x, -2.3f,
                    transform.position.z);
            }
        }

        if (isSwimming)
        {
            _lastSwimTime = Time.time;
        }
    }

    public void ChangeDogePosition(Vector3 newPosition, float delay)
    {
        // Only the master client moves the character; on other clients the call does nothing.
        if (PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(delayPlayerSpawn(newPosition, delay));
        }
    }

    private System.Collections.IEnumerator delayPlayerSpawn(Vector3 newPosition, float delay)
    {
        yield return new WaitForSeconds(delay);
        transform.position = newPosition;
        // Resets vertical speed after the teleport so accumulated fall speed is not carried to the
        // new position.
        _ySpeed = -1;
    }

    #endregion

    #region Actions

    public void Jump()
    {
        // Check if it's ok to jump, otherwise the jump fails
        if (!CanJump())
        {
            return;
        }

        //Allows Jumping Very shortly after physics stuff is done and also can't interrupt another jump
        if (Time.time - _lastGroundedTime <= _jumpButtonGracePeriod && Time.time - _lastJumpTime > _jumpButtonGracePeriod)
        {
            if (_isRolling)
            {
                //Stop Roll
                _isRolling = false;
                _animator.SetBool("isRolling", false);
                // Backdating the roll by 0.6 s ends its speed boost at once and makes the next
                // dash available 0.4 s later.
                _lastRollTime = Time.time - 0.6f;
            }
            //Apply Upward Movement
            _ySpeed = Mathf.Sqrt(_jumpHeight * -3f * Physics.gravity.y * _gravityMultiplier);
            _animator.SetBool("isJumping", true);
            _isJumping = true;
            _lastJumpTime = Time.time;
        }
    }

    /// <summary>
    /// Same launch as Jump but skips the CanJump slope and swim checks, and moves the controller
    /// immediately by one frame of the new speed.
    /// </summary>
    public void MobileJump()
    {
        if (Time.time - _lastGroundedTime <= _jumpButtonGracePeriod && Time.time - _lastJumpTime > _jumpButtonGracePeriod)
        {

            //Apply Upward Movement
            _ySpeed = Mathf.Sqrt(_jumpHeight * -3f * Physics.gravity.y * _gravityMultiplier);
            _animator.SetBool("isJumping", true);
            _isJumping = true;
            _lastJumpTime = Time.time;
            _controller.Move(new Vector3(0, _ySpeed, 0) * Time.deltaTime);
        }
    }


    /// <summary>
    /// Starts a roll and cancels any jump animation; Update doubles speed for 0.4 s and clears the
    /// roll after 0.6 s.
    /// </summary>
    public void Dash()
    {
        _animator.SetBool("isRolling", true);
        _lastRollTime = Time.time;
        _isRolling = true;
        _isJumping = false;
        _animator.SetBool("isJumping", false);
        if (_sceneName == "Football")
        {

            ServerManager.SM.ActivateFootballUiAbilityCooldown(3);
        }
    }

    #endregion

    #region

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        var bottomOfPlayer = _controller.transform.position;
        // Computes a reference height: half the controller height minus skin width below the
        // position, then 0.56 up; hits under that plus 0.33 count as ground.
        bottomOfPlayer.y -= (_controller.height / 2) - _controller.skinWidth;
        bottomOfPlayer.y += .56f;
        if (hit.point.y < bottomOfPlayer.y + .33f)
        {
            currentSurfaceNormal = hit.normal;
        }
    }

    /// <summary>
    /// Returns true on grounded surfaces of 46 degrees or steeper, except within 0.3 s after
    /// swimming; as a side effect it limits downward speed to -3 whenever grounded.
    /// </summary>
    public bool ShouldSlide()
    {
        if (!_controller.isGrounded || _lastSwimTime + .3f > Time.time)
        {
            return false;
        }

        if (_ySpeed < -3)
        {
            _ySpeed = -3;
        }

        var slopeAngle = Vector3.Angle(currentSurfaceNormal, Vector3.up);

        if (slopeAngle >= 46)
        {
            return true;
        }

        return false;

    }

    #endregion
    #region

    /// <summary>
    /// Swimming always allows a jump; otherwise the player must have been grounded within the grace
    /// period on a surface under 60 degrees.
    /// </summary>
    public bool CanJump()
    {

        if (isSwimming)
        {
            return true;
        }

        if (Time.time - _lastGroundedTime <= _jumpButtonGracePeriod && Vector3.Angle(currentSurfaceNormal, Vector3.up) < 60)
        {
            return true;
        }
        return false;
    }

    private void SlideDownSlope()
    {
        if (!_controller.isGrounded)
        {
            return;
        }
        var slopeAngle = Vector3.Angle(currentSurfaceNormal, Vector3.up);
        // Projecting straight down onto the surface plane gives the downhill direction along the
        // slope.
        Vector3 slopeDirection = Vector3.ProjectOnPlane(Vector3.down, currentSurfaceNormal).normalized;

        //make speed dependent on angle 
        var multiplier = slopeAngle / 90;
        // Slide speed is 5 × angle/90, so a 60 degree slope slides at about 3.33 units per second.
        _controller.Move(slopeDirection * 5 * multiplier * Time.deltaTime);
    }

    #endregion

    /// <summary>
    /// Counters alternating the sign of the ±0.01 nudges applied in Update.
    /// </summary>
    private int _xShift;
    private int _zShift;
    public float timeSinceSwimEnded;
    private float _swimUplift;
    /// <summary>
    /// Read throughout Update but never set in this class.
    /// </summary>
    public bool isSwimming;
    bool _isSwimmingStarted;
    private float _swimStartTime;
    private float _lastSwimTime;
}
