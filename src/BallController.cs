/*
 * Simulates one football and keeps it in step across clients over Photon. The client whose
 * nickname matches _lastPlayerHitBall runs the physics. From FixedUpdate it sends position,
 * rotation and velocity on every other step, and all other clients ease their rigidbody toward the
 * last received position. A kick sets the velocity and makes the kicker the owner, and receivers
 * learn the new owner from the instant flag on the next move event. Only the owner checks the goal
 * line; it raises a goal event for everyone, including itself, and each client then repositions
 * its local player, updates the score UI and plays sounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.CloudScriptModels;
using Photon.Pun;
using Photon.Realtime;
using QFSW.QC;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using EventData = ExitGames.Client.Photon.EventData;
using Player = Photon.Realtime.Player;
using Object = System.Object;
using Random = UnityEngine.Random;
using SerializeField = UnityEngine.SerializeField;


public class BallController : MonoBehaviourPunCallbacks, IOnEventCallback
{
    private Rigidbody _rigidBody;
    /// <summary>
    /// Latest position received from the owning client; UpdateBallPositionOtherPlayer eases the
    /// rigidbody toward it.
    /// </summary>
    private Vector3 _ballPosOtherPlayer = Vector3.zero;
    /// <summary>
    /// Nickname of the client that simulates the ball, compared against PhotonNetwork.NickName to
    /// choose between sending updates and following received ones; it stays null on non-master
    /// clients until the first move event arrives.
    /// </summary>
    private string _lastPlayerHitBall;
    public string BallOwner => _lastPlayerHitBall;
    private Quaternion _ballRotation;
    /// <summary>
    /// Time of the last bounce sound; further bounces within 0.1 s of it stay silent.
    /// </summary>
    private float _lastSoundPlayTime = -1f;
    /// <summary>
    /// Vector3.zero means not yet found; Start fills it 4 units below SpawnPoint, while
    /// UpdateBallColision fills it without that offset if it is still zero.
    /// </summary>
    private Vector3 _ballSpawnPos = Vector3.zero;

    public FootballUIController footballUiController;
    public AudioClip KickBallAudioClip, BallBounceAudioClip1, BallBounceAudioClip2, BallBounceAudioClip3,
                    BallBounceAudioClip4, WhistleAudioClip1, WhistleAudioClip2, WhistleAudioClip3,
                    GoalCelebrationAudioClip, WhooshAudioClip;

    private AudioSource _ballAudioSource;
    public Transform blueTeamSpawnPos, orangeTeamSpawnPos;

    private bool _isBotKick;
    /// <summary>
    /// Cleared at the start of every FixedUpdate, so at most one player kick is sent per physics
    /// step.
    /// </summary>
    private bool _isCollisionDetected; //If Ball Hits something (Player/Terrain)

    private bool _skipBounceSound;

    /// <summary>
    /// Filled and serialized to JSON in SendScoreGoalData for the cloud function call.
    /// </summary>
    private playerScoreGoalData playerScoreData = new playerScoreGoalData();
    /// <summary>
    /// Set when a goal event is handled and cleared 2.5 s later by goalScoreTextDisplay; while set,
    /// kicks and further goal events are ignored.
    /// </summary>
    private bool _isGoal;

    private Vector3 _storedPosition = Vector3.zero;
    private Vector3 _ballDirection = Vector3.zero;

    private float _soundCooldown = 0.5f; // Wait half a second before the same caller can play the sound again

    public const byte ScoreGoalEventCode = 2;
    /// <summary>
    /// Local Time.time of the last handled goal; goals and kicks within 2.5 s after it are ignored,
    /// and since it starts at 0 the first 2.5 s of play are blocked as well.
    /// </summary>
    private float _timeWhenGoalScored;
    public TextMeshProUGUI goalScoreText;

    /// <summary>
    /// Absolute gap in seconds between PhotonNetwork.Time and the send time of the latest accepted
    /// move event.
    /// </summary>
    private float _lag;
    /// <summary>
    /// Latest accepted move-event send time per sender actor number.
    /// </summary>
    private Dictionary<int, double> PlayerSendTimes = new Dictionary<int, double>();

    /// <summary>
    /// Counts UpdateBallColision calls; only odd counts send an update, which halves the send rate
    /// relative to FixedUpdate.
    /// </summary>
    private int _count;

    public const byte MoveBallToTargetPositionEventCode = 1;

    public float ballSpeed = 1;
    public float ballRotation = 1;

    private Vector3 _totalForceOnBall;
    private int _lastCaller; // Save the last caller so we don't spam the same sound
    private float _lastSoundTime; // Save time of the last sound played


    private float _distanceToTarget;
    private float _angleToTarget;

    /// <summary>
    /// Last owner name passed to the UI, so Update calls UpdateBallOwner only when the owner
    /// changes.
    /// </summary>
    private string _shownBallOwner;

    #region <-- Event Subscribe/Desubscribe-->

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    #endregion <--END of Event Subscribe/Desubscribe-->
    
    #region <-- Master Client Disconnect Handling -->
    /// <summary>
    /// Every client leaves the room whenever the master changes, so the match never continues under
    /// a new master.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        PhotonNetwork.LeaveRoom();
    }
    #endregion
    
    #region <-- Start/Update Metods -->
    void Start()
    {
        // Filled only when still unset.
        if (_ballSpawnPos == Vector3.zero)
        {
            _ballSpawnPos = GameObject.Find("SpawnPoint").transform.position + new Vector3(0, -4, 0);
        }

        blueTeamSpawnPos = GameObject.Find("blueTeamSpawnPoint").transform;
        orangeTeamSpawnPos = GameObject.Find("orangeTeamSpawnPoint").transform;
        _ballAudioSource = GetComponent<AudioSource>();
        goalScoreText = GameObject.Find("GoalScoreText").GetComponent<TextMeshProUGUI>();
        goalScoreText.text = "";
        footballUiController = FindObjectOfType<FootballUIController>();

        // Both rates are set to 30 per second for the whole Photon client, not only for this ball.
        PhotonNetwork.SendRate = 30;
        PhotonNetwork.SerializationRate = 30;

        _rigidBody = GetComponent<Rigidbody>();
        // The master starts as owner, so at the start exactly one client simulates the ball and
        // the others take their name from its first move event.
        if (PhotonNetwork.IsMasterClient)
        {
            _lastPlayerHitBall = PhotonNetwork.NickName;
        }

        // Bots chase this rigidbody; only bots present when Start runs receive it.
        foreach (Bot bot in FindObjectsOfType<Bot>())
        {
            bot.ballRigidbody = _rigidBody;
        }

        foreach (GoalkeeperBot gkBot in FindObjectsOfType<GoalkeeperBot>())
        {
            gkBot.ballRigidbody = _rigidBody;
        }
    }

    [Command("testFirst")]
    public void TestQuantumConsoleFunction()
    {
        print("xD dela quantum");
    }

    private void Update()
    {
        if (_lastPlayerHitBall != _shownBallOwner)
        {
            _shownBallOwner = _lastPlayerHitBall;
            footballUiController.UpdateBallOwner(_lastPlayerHitBall);
        }

        // Countdown text is driven only on the master.
        if (!PhotonNetwork.IsMasterClient)
            return;

        // Example: timer -2.5 shows "3", -0.5 shows "1", 0.5 shows "GO!", 1.5 clears it; from 2
        // upward the text is left untouched, so goal announcements are not overwritten.
        if (footballUiController.timer < -2)
        {
            goalScoreText.text = "3";
        }
        else if (footballUiController.timer < -1)
        {
            goalScoreText.text = "2";
        }
        else if (footballUiController.timer < 0)
        {
            goalScoreText.text = "1";
        }
        else if (footballUiController.timer < 1)
        {
            goalScoreText.text = "GO!";
        }
        else if (footballUiController.timer < 2)
        {
            goalScoreText.text = "";
        }
    }

    #endregion <-- END of Start/Update Method -->


    #region <-- Collision Methods -->

    private void OnCollisionEnter(Collision collision)
    {
        // Touching these objects by name means the ball left the pitch, and it is put back at once
        // without a sound.
        if (collision.gameObject.name == "Terrain" || collision.gameObject.name == "SeaFloor")
        {
            RespawnBall();
            return;
        }

        _skipBounceSound = false;
        // An object without a PhotonView throws here and the exception is caught, so
        // _skipBounceSound stays false and a bounce sound plays; any object with a PhotonView,
        // owned or not, reaches the line that suppresses the bounce sound.
        try
        {
            // Only the client that owns the touching player sends the kick, so one player's
            // contact is not applied by several clients.
            if (collision.gameObject.GetComponent<PhotonView>().IsMine)
            {
                if (_isCollisionDetected)
                {
                    return;
                }

                _isCollisionDetected = true;
                print("Ball detected collision, sending ball kick! ------------------" + Time.time);

                // Kick strength comes from the player root's CharacterController speed; caller
                // number 1 shares the kick-sound cooldown with other player kicks.
                SendKickBallEvent(collision.transform.root.position,
                    collision.transform.root.GetComponent<CharacterController>().velocity.magnitude,
                    collision.transform.root.GetComponent<CharacterController>().velocity, false,
                    1); // 1 for player  
            }

            _skipBounceSound = true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        // Clip chosen by ball speed: below 3 uses clip 2, 3 up to 6 uses clip 1 (speed 4 gives
        // clip 1), and 6 or more uses clip 3.
        if (!_skipBounceSound && Time.time - _lastSoundPlayTime > 0.1f)
        {
            if (_rigidBody.velocity.magnitude < 3)
            {
                _ballAudioSource.PlayOneShot(BallBounceAudioClip2);
            }
            else if (_rigidBody.velocity.magnitude < 6)
            {
                _ballAudioSource.PlayOneShot(BallBounceAudioClip1);
            }
            else
            {
                _ballAudioSource.PlayOneShot(BallBounceAudioClip3);
            }


            _lastSoundPlayTime = Time.time;
        }
    }

    /// <summary>
    /// Pushes the player horizontally away from the ball; y is zeroed before normalizing, and the
    /// ball's current speed is passed as the force.
    /// </summary>
    public void PushPlayerAway(Collision collision)
    {
        Vector3 pushDir = collision.transform.root.position - transform.position;
        pushDir.y = 0;
        pushDir.Normalize();
        collision.transform.root.GetComponent<DogePushFromBallController>().AddImpact(pushDir, _rigidBody.velocity.magnitude);
    }

    #endregion <-- END of Collision Methods -->

    #region <-- Score/Respawn/DelayRespawn Methods-->

    private void OnTriggerEnter(Collider other)
    {
        print("GOOOL");
        // Only the owning client reacts to the goal line, so exactly one client raises the goal
        // event.
        if (_lastPlayerHitBall == PhotonNetwork.NickName)
        {
            if (other.gameObject.name == "GoalLine")
            {
                if (_timeWhenGoalScored + 2.5f > Time.time)
                {
                    return;
                }

                if (_isGoal)
                {
                    return;
                }

                // The goal line's first child's name identifies the goal and is sent as the goal
                // id.
                StartCoroutine(delayBallRespawn(other.transform.GetChild(0).name));
            }
        }
    }

    /// <summary>
    /// The event goes out immediately, and the ball is reset 2 s later on the owner; the others see
    /// the reset through the owner's move events.
    /// </summary>
    IEnumerator delayBallRespawn(string whichGoal)
    {
        ScoreGoalEvent(whichGoal);
        yield return new WaitForSeconds(2f);
        RespawnBall();
    }

    /// <summary>
    /// Places the ball 3 units above the spawn point with a small horizontal offset, and clears
    /// linear and angular velocity so it drops straight down.
    /// </summary>
    public void RespawnBall()
    {
        transform.position = _ballSpawnPos + new Vector3(0.1f, 3, 0.1f);
        _rigidBody.velocity = Vector3.zero;
        _rigidBody.angularVelocity = Vector3.zero;
    }

    #region <-- Score to the PlayFab Attempt -->

    /// <summary>
    /// On a win, completes daily quest 2. It then sends version, stadium and result as a JSON
    /// string under "playerData" to a cloud function; success and failure are only logged.
    /// </summary>
    public void SendScoreGoalData(bool isWin)
    {
        print("IS Win?: " + isWin);
        if (isWin)
        {
            DailyQuestManager.Instance.CompleteQuest(2);
        }

        playerScoreData.isWin = isWin;
        playerScoreData.version = ServerManager.DogeRiftVersion;
        playerScoreData.stadiumNo = ServerManager.SM.selectedStadium;
        var jsonStr = JsonConvert.SerializeObject(playerScoreData);

        PlayFabCloudScriptAPI.ExecuteFunction(new ExecuteFunctionRequest()
        {
            Entity = new PlayFab.CloudScriptModels.EntityKey() //Required, This entity is from whom perspective the function code will run
            {
                Id = PlayFabSettings.staticPlayer.EntityId,
                Type = PlayFabSettings.staticPlayer.EntityType,
            },
            // The name of the CloudScript function (can be called by any client if set to "Public", otherwise only server logic can call it)
            FunctionName = "ScoreGoalBeta", //Required
            // The parameter provided to the function, exactly as it was encoded by the caller. In practice, this is a serialized JSON object.
            FunctionParameter = new Dictionary<string, Object>() { { "playerData", jsonStr } },
            // Setting this value to true will cause a PlayStream event to be emitted after function execution. This event will contain both the parameter
            // provided to the function and its return value. Event execution is asynchronous from the function call.
            GeneratePlayStreamEvent = true,
        }, (ExecuteFunctionResult result) =>
        {
            // OnSuccess callback
            // "result" is of type ExecuteFunctionResult
            if (result.FunctionResultTooLarge ?? false)
            {
                Debug.Log(
                    "This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                return;
            }

            Debug.Log($"The {result.FunctionName} function took {result.ExecutionTimeMilliseconds} to complete");
            Debug.Log(result.FunctionResult.ToString());
            print("GOAL SCORE MARKED!");

            print(result.FunctionResult.ToString());
        },
            (PlayFabError error) =>
            {
                // OnFailure callback
                // "error" is of type PlayFabError
                Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
            }
        );
    }

    #endregion <--------------- END of Score to the PlayFab Attempt --->

    /// <summary>
    /// Two whistles 2 s apart, started once per handled goal.
    /// </summary>
    IEnumerator scoreGoalPlaySounds()
    {
        _ballAudioSource.PlayOneShot(WhistleAudioClip1);
        yield return new WaitForSeconds(2f);
        _ballAudioSource.PlayOneShot(WhistleAudioClip2);
    }

    private void ScoreGoalEvent(string whichGoal) // ("Blue") or ("Orange")
    {
        // Index 0 is the goal id, index 1 the network time and index 2 whether a bot kicked last.
        // Receivers read by these indices.
        object[] eventPackedData = new object[]
        {
            whichGoal, // Which team scored ?
            PhotonNetwork.Time, // Time when it scored
            _isBotKick, // Only the scoring client knows whether a bot kicked last
        };

        RaiseEventOptions raiseEventOptions = new RaiseEventOptions
        {
            Receivers = ReceiverGroup.All
        };

        // The goal event is sent reliably to All, which includes the sender, so the scorer handles
        // its own goal in OnEvent like every other client.
        PhotonNetwork.RaiseEvent(ScoreGoalEventCode, eventPackedData, raiseEventOptions,
            SendOptions.SendReliable); // Send event
    }

    /// <summary>
    /// A player's team comes from their position in playersInRoomList: the first entry is orange,
    /// the second blue, and so on alternating, so [A, B, C] gives A orange, B blue, C orange. If
    /// the name is not in the list, no name prefix is shown.
    /// </summary>
    IEnumerator goalScoreTextDisplay(string playerName, string whichGoal)
    {
        string playerNameColor = "";
        int teamCounter = 1;
        foreach (string key in ServerManager.SM.playersInRoomList)
        {
            string teamColor = teamCounter % 2 == 0 ? "blue" : "orange";
            teamCounter++;
            if (key == playerName)
            {
                if (teamColor == "orange")
                {
                    playerNameColor = "<color=orange>" + playerName;
                }
                else
                {
                    playerNameColor = "<color=#5B96FF>" + playerName;
                }

                // The bot flag replaces the scorer's label with a fixed blue name, but only when
                // the sender's name was found in the list.
                if (_isBotKick)
                {
                    playerNameColor = "<color=#5B96FF>" + "Ronaldo";
                }
            }
        }

        print("Which goal?" + whichGoal);
        // The announced team is the opposite of the goal id, so a "Blue" goal is reported as
        // scored for Orange.
        goalScoreText.text = playerNameColor + " <color=white>scored for " +
                             (whichGoal == "Blue" ? "<color=orange>Orange" : "<color=#5B96FF>Blue");

        yield return new WaitForSeconds(2f);
        goalScoreText.text = "";

        yield return new WaitForSeconds(.5f);
        // Clears _isGoal 2.5 s after the announcement starts, which releases kicks and goal
        // handling again.
        _isGoal = false;
    }

    #endregion <------- END of Score Methods ----->

    #region <-- Ball Movement Methods -->

    /// <summary>
    /// Runs on the owner each FixedUpdate and also immediately after a kick; it resets a fallen
    /// ball and sends a move event on alternate calls.
    /// </summary>
    public void UpdateBallColision(bool instant)
    {
        if (instant)
        {
            // A kick resets the counter, so this call's count becomes 1 (odd) and the update is
            // always sent.
            _count = 0;
        }

        _count++;

        // The owner puts the ball back when it sinks below y 0.
        if ((_lastPlayerHitBall == PhotonNetwork.NickName) && transform.position.y < 0)
        {
            if (_ballSpawnPos == Vector3.zero)
            {
                _ballSpawnPos = GameObject.Find("SpawnPoint").transform.position;
            }

            transform.position = _ballSpawnPos + new Vector3(0.1f, 3, 0.1f);
            _rigidBody.velocity = Vector3.zero;
        }

        if (_count % 2 == 0)
        {
            return;
        }

        if (_storedPosition == Vector3.zero)
        {
            _storedPosition = _rigidBody.position;
        }

        _ballDirection = _rigidBody.velocity;
        _storedPosition = _rigidBody.position;


        var pingDelay = PhotonNetwork.GetPing() / 1000f;
        var time = PhotonNetwork.Time;
        // The target sent is the current position plus velocity times 0.02; for example, velocity
        // (10,0,0) puts the target 0.2 units ahead.
        SendMoveBallToTargetPositionEvent(FuturePosition2(Time.deltaTime, _ballDirection), _rigidBody.rotation,
            _ballDirection, instant, time); // Save player velocity and position and send data to other player.

        // Flushes the event now rather than waiting for the next send tick.
        PhotonNetwork.SendAllOutgoingCommands();
    }

    void SendMoveBallToTargetPositionEvent(Vector3 ballPos, Quaternion ballRot, Vector3 ballDir, bool isInstant,
        double currentTime)
    {
        // Receivers cast by index in this order, so the order and types must match OnEvent.
        object[] eventPackedData = new object[]
        {
            ballPos, // Ball target position that we need to move to
            ballRot, // Ball rotation that we need to rotate to 
            ballDir, // Ball direction
            isInstant, // If the ball need to be moved instantly
            currentTime, // Time when event was sent
        };

        RaiseEventOptions raiseEventOptions = new RaiseEventOptions
        {
            Receivers = ReceiverGroup.Others
        };

        // Sent unreliably, so OnEvent drops events that arrive out of order using their
        // timestamps.
        PhotonNetwork.RaiseEvent(MoveBallToTargetPositionEventCode, eventPackedData, raiseEventOptions,
            SendOptions.SendUnreliable); // Send event
    }

    #endregion <--------- Ball Movement Methods -------->

    #region <-- OnEvent Data Read Handling -->
    
    public void OnEvent(EventData photonEvent)
    {
        byte eventCode = photonEvent.Code; // Save eventCode because we are sending two types of data
        if (eventCode == MoveBallToTargetPositionEventCode)
        {
            object[] data = (object[])photonEvent.CustomData;
            Vector3 ballPos = (Vector3)data[0];
            Quaternion ballRot = (Quaternion)data[1];
            Vector3 ballDir = (Vector3)data[2];
            bool isInstant = (bool)data[3];
            double sendTime = (double)data[4];

            // An instant event marks a kick: its sender becomes the owner here, and the kick sound
            // plays.
            if (isInstant)
            {
                _lastPlayerHitBall = PhotonNetwork.CurrentRoom.GetPlayer(photonEvent.Sender).NickName;
                _ballAudioSource.PlayOneShot(KickBallAudioClip);
            }

            // The first move event gives ownership to its sender if no owner is known.
            if (_lastPlayerHitBall == null)
            {
                _lastPlayerHitBall = PhotonNetwork.CurrentRoom.GetPlayer(photonEvent.Sender).NickName;
            }

            // The latest time stamp is stored per sender. Events older than that one arrived out
            // of order and are dropped.
            if (!PlayerSendTimes.ContainsKey(photonEvent.Sender))
            {
                PlayerSendTimes.Add(photonEvent.Sender, sendTime);
            }

            if (PlayerSendTimes[photonEvent.Sender] > sendTime)
            {
                return;
            }
            PlayerSendTimes[photonEvent.Sender] = sendTime;
            // Only accepted events update the lag and the target pose.
            _lag = Mathf.Abs((float)(PhotonNetwork.Time - sendTime));

            _ballPosOtherPlayer = ballPos;
            _ballRotation = ballRot;

            if (_rigidBody == null)
            {
                _rigidBody = GetComponent<Rigidbody>();
            }

            // Non-owners take the sender's velocity so their ball keeps moving between updates;
            // the owner keeps its own physics.
            if (_lastPlayerHitBall != PhotonNetwork.NickName)
            {
                _rigidBody.velocity = ballDir;
            }
        }

        if (eventCode == ScoreGoalEventCode)
        {
            object[] data = (object[])photonEvent.CustomData;

            // Duplicate goal events are dropped while a goal is active or within 2.5 s of the last
            // one.
            if (_isGoal)
                return;

            if (_timeWhenGoalScored + 2.5f > Time.time)
            {
                return;
            }


            string whichGoal = (string)data[0];
            int teamCounter = 1;
            string localTeamColor = "";
            // Same alternating team rule as goalScoreTextDisplay; if the local name is not in the
            // list, localTeamColor stays empty and the blue spawn is used.
            foreach (string key in ServerManager.SM.playersInRoomList)
            {
                string teamColor = teamCounter % 2 == 0 ? "Blue" : "Orange";
                teamCounter++;
                if (key == ServerManager.SM.playerName) // If player on that team is the same as mine, remember the team
                {
                    localTeamColor = teamColor;
                }
            }

            if (localTeamColor == "Orange")
            {
                // Each client moves only its own player, to its team spawn with a random offset of
                // up to 1 unit in x and z.
                ServerManager.SM.localPlayer.GetComponent<DogeMovementController3D>().ChangeDogePosition(
                    orangeTeamSpawnPos.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)), 2f);
            }
            else
            {
                ServerManager.SM.localPlayer.GetComponent<DogeMovementController3D>().ChangeDogePosition(
                    blueTeamSpawnPos.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f)), 2f);
            }


            // Bots are respawned only by the master.
            if (PhotonNetwork.IsMasterClient)
            {
                footballUiController.RespawnBotsAfterGoal();
            }

            footballUiController.ScoreGoal(whichGoal);
            StartCoroutine(scoreGoalPlaySounds());

            _timeWhenGoalScored = Time.time;
            _isGoal = true;
            // The bot flag is read from the event before the display coroutine uses it.
            _isBotKick = (bool)data[2];
            StartCoroutine(goalScoreTextDisplay(
                PhotonNetwork.CurrentRoom.GetPlayer(photonEvent.Sender)
                .NickName, // Second value is player nickname who scored
                whichGoal)); // First value is which team scored
        }
    }
    #endregion <--- EnD of OnEvent Read Handling -->
    #region <<--- Positon Methods --->>
    /// <summary>
    /// Steps the velocity through time / fixedDeltaTime fixed steps, scaling it by the drag factor
    /// each step and adding the result to the position, then restores the starting y. For example,
    /// drag 0.5 and a step of 0.02 give a factor of 0.99, and time 0.1 gives about five steps.
    /// </summary>
    public Vector3 FuturePosition(float time) //CALC More EXACT future position of the ball.
    {
        // Reusable variables
        Vector3 futurePosition = _rigidBody.position;
        float positionY = futurePosition.y;
        // Clamp01 keeps the factor between 0 and 1, so a very high drag stops the ball rather than
        // reversing it.
        float totalDragTimesdt = Mathf.Clamp01(1 - _rigidBody.drag * Time.fixedDeltaTime);
        Vector3 futureVelocity = _rigidBody.velocity;

        for (int i = 0; i < time / Time.fixedDeltaTime; i++)
        {
            futureVelocity *= totalDragTimesdt;
            futurePosition += futureVelocity * Time.fixedDeltaTime;
        }

        // If there's no gravity in effect do not modify Y position
        futurePosition.y = positionY;
        return futurePosition;
    }

    public Vector3 FuturePosition2(float time, Vector3 direction)
    {
        // The lead is always 0.02 s of the given velocity; the time argument does not affect the
        // result.
        return _rigidBody.position + direction * 0.02f;
    }

    #endregion <<--- END of Position Methods --->>


    #region <-- Kick Ball Methods -->
    
    public void SendKickBallEvent(Vector3 playerPos, float playerVelocityMagnitude, Vector3 playerDirection,
        bool isBot, int callerNumber)
    {
        // Stored before the goal check, so even a rejected kick updates the bot flag.
        _isBotKick = isBot;
        if (_isGoal ||
            _timeWhenGoalScored + 2.5f > Time.time) // If goal saved, then dont let the ball moove => End of function
        {
            return;
        }

        // The direction points from the kicker to the ball; below 0.5 the vertical part is
        // removed, otherwise it is scaled to 30 %, so (1, 0.8, 0) becomes (1, 0.24, 0) before
        // normalizing.
        Vector3 direction = transform.position - playerPos;
        if (direction.y < 0.5f)
        {
            direction.y = 0; // To kick the ball Straighter
        }
        else
        {
            direction.y *= .3f; // Reduce Up bots
        }

        direction.Normalize();
        // The speed is the player's speed if it exceeds the ball's; otherwise the ball's speed
        // capped at 10. For example, player 4 and ball 12 give 10, and 15 after the 1.5 factor;
        // the player's own speed is not capped.
        _totalForceOnBall = direction.normalized * (
            playerVelocityMagnitude > _rigidBody.velocity.magnitude
                ? playerVelocityMagnitude
                : _rigidBody.velocity.magnitude > 10 ? 10 : _rigidBody.velocity.magnitude);

        _rigidBody.velocity = _totalForceOnBall * 1.5f; // To feel kick Impact

        // The kicker becomes the owner locally, and the instant update tells the other clients to
        // switch.
        _lastPlayerHitBall = PhotonNetwork.NickName;
        UpdateBallColision(true);
        // Check if the caller is different from the last caller or if cooldown has passed
        if (callerNumber != _lastCaller || Time.time - _lastSoundTime > _soundCooldown)
        {
            _ballAudioSource.PlayOneShot(KickBallAudioClip); // Play the kick sound
            _lastSoundTime = Time.time; // Update the last sound time
            _lastCaller = callerNumber; // Update the last caller
        }
    }
    
    #endregion <--- END of Kick Ball Methods -->

    #region<--- OtherClientsUpdate Methods -->

    private void UpdateBallPositionOtherPlayer()
    {
        // Each call covers 10 % of the remaining gap, so a 1 m gap shrinks to 0.9 m, then 0.81 m,
        // and never quite closes before the next update arrives.
        _distanceToTarget = Vector3.Distance(_rigidBody.position, _ballPosOtherPlayer);
        _angleToTarget = Quaternion.Angle(_rigidBody.rotation, _ballRotation);

        _rigidBody.position =
            Vector3.MoveTowards(_rigidBody.position, _ballPosOtherPlayer, _distanceToTarget * 0.1f);
        if (_angleToTarget == 0)
        {
            return;
        }

        _rigidBody.rotation = Quaternion.RotateTowards(_rigidBody.rotation, _ballRotation, _angleToTarget * 0.1f);
    }

    #endregion <-- END of OtherClientsUpdate Methods -->
    #region <-- Ball Sync Logic Methods -->
    /// <summary>
    /// Called with the name of a player who left. If they owned the ball, the master takes over;
    /// other clients keep the leaver's name and go on following received positions.
    /// </summary>
    public void CheckIfBallOwnerLeft(string playerWhoLeft)
    {
        if (_lastPlayerHitBall == playerWhoLeft)
        {
            _lastPlayerHitBall = PhotonNetwork.IsMasterClient ? PhotonNetwork.NickName : playerWhoLeft;
        }
    }

    #endregion <-- END of Ball Sync Logic Methods -->
    private void FixedUpdate()
    {
        // Cleared on every physics step so one player kick per step can be sent.
        _isCollisionDetected = false;

        if (_lastPlayerHitBall == PhotonNetwork.NickName)
        {
            UpdateBallColision(false);
        }
        else
        {
            UpdateBallPositionOtherPlayer();
        }
    }

    /// <summary>
    /// Json.NET writes these property names as the JSON keys read by the cloud function.
    /// </summary>
    [Serializable]
    public class playerScoreGoalData
    {
        public bool isWin { get; set; }
        public string version { get; set; }
        public int stadiumNo { get; set; }
        
    }
}
