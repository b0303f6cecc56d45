/*
 * Runs the parkour round loop on each client: it tracks per-player start times, records finish and
 * best times on the scoreboard, and restarts the course for the local player. FinishLine calls
 * PlayerFinished through its RPC. When the local player's own finish arrives, the NewRound
 * coroutine resets the map, respawns the local avatar and re-enables movement and ghost recording
 * after about 4.5 seconds. Update starts the first round and lets the R key surrender. Finishes
 * reached through the trigger are also sent to a PlayFab cloud function.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using PlayFab.CloudScriptModels;
using Newtonsoft.Json;
using PlayFab;

public class GameManagerParkour : MonoBehaviour
{
    /// <summary>
    /// Serialized to JSON as the playerData parameter of the FinishParkour cloud function.
    /// </summary>
    [Serializable]
    public class playerFinishTimeData
    {
        /// <summary>
        /// Finish time in hundredths of a second, as computed in SendParkourFinishData.
        /// </summary>
        public int finishTime { get; set; }
        public string version { get; set; }
        public string replayData { get; set; }

        public int mapNumber { get; set; }
    }

    /// <summary>
    /// First finish time of each player in the current round; it is cleared when the next round
    /// begins, so a later finish in the same round is ignored.
    /// </summary>
    public Dictionary<string, double> playerFinishTimes = new Dictionary<string, double>();
    /// <summary>
    /// Lowest finish time seen for each player across rounds in this scene.
    /// </summary>
    public Dictionary<string, double> playerFinishBestTimes = new Dictionary<string, double>();
    public static GameManagerParkour instance;
    private bool _isFirstRoundStarted;
    public Transform spawnPosition;
    public ScoreboardParkour scoreboard;
    public FinishLine finishLine;
    public double roundDuration = 120f;
    public List<Animator> VreckingBalls = new List<Animator>();
    public List<RotatingPlatform> RotatingPlatforms = new List<RotatingPlatform>();
    public List<ObstacleMovement1Controller> ObstaclesMovement = new List<ObstacleMovement1Controller>();

    public AudioClip StartRoundAudioClip;
    public AudioClip EndRoundAudioClip;
    public AudioSource parkourAudioSource;

    public bool isPlayerMovementBlocked;
    DogeMovementController3D _localPlayer;
    public Transform playerSpawnPoint;

    /// <summary>
    /// Network time at which each player's current run began, keyed by nickname; finish times are
    /// measured from it.
    /// </summary>
    public Dictionary<string, double> individualStartTimes = new Dictionary<string, double>();
    private playerFinishTimeData playerScoreData = new playerFinishTimeData();

    private void Awake()
    {
        // Keeps the first instance as the shared one and destroys the object of any later
        // duplicate.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        ServerManager.SM.wasInLevel = true;
        parkourAudioSource = GetComponent<AudioSource>();

        foreach (Player player in PhotonNetwork.PlayerList)
        {
            // Every player already in the room starts timing at the current network time.
            SetIndividualStartTime(player.NickName, PhotonNetwork.Time);
        }

        isPlayerMovementBlocked = true;
    }

    public void SetIndividualStartTime(string playerName, double startTime)
    {
        print(playerName);
        if (!individualStartTimes.ContainsKey(playerName))
        {
            individualStartTimes.Add(playerName, startTime);
        }
        else
        {
            individualStartTimes[playerName] = startTime;
        }

        // Only the first scoreboard row with this name gets the time, since the method returns
        // right after it.
        foreach (Transform score in scoreboard.transform)
        {
            Score s = score.GetComponent<Score>();
            if (s.playerName == playerName)
            {
                s.individualStartTime = startTime;
                return;
            }
        }
    }

    public void PlayerFinished(string playerName, double finishTime)
    {
        // A player is recorded only once per round, so a repeated finish for the same name does
        // not change the times.
        if (!playerFinishTimes.ContainsKey(playerName))
        {
            playerFinishTimes[playerName] = finishTime;

            // A lower time replaces the best, e.g. a stored 42.5 is replaced by 40.1 but kept
            // against 45.0.
            if (!playerFinishBestTimes.ContainsKey(playerName) || playerFinishBestTimes[playerName] > finishTime)
            {
                playerFinishBestTimes[playerName] = finishTime;

                foreach (Transform score in scoreboard.transform)
                {
                    Score s = score.GetComponent<Score>();
                    if (s.playerName == playerName)
                    {
                        s.UpdateBestTime(finishTime);
                    }
                }
            }


            foreach (Transform score in scoreboard.transform)
            {
                Score s = score.GetComponent<Score>();
                if (s.playerName == playerName)
                {
                    s.isFinished = true;
                    s.UpdateFinishTime(finishTime);
                }
            }
        }

        // Only the local player's finish restarts the course, and the flag stops a second NewRound
        // from starting while one is running.
        if (playerName == PhotonNetwork.LocalPlayer.NickName && !isNewRoundStarted)
        {
            isNewRoundStarted = true;
            StartCoroutine(NewRound());
        }
    }

    public void DestroyChildren(GameObject parent)
    {
        // Start from the end of the children and destroy each child.
        for (int i = parent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.transform.GetChild(i).gameObject);
        }
    }

    IEnumerator NewRound()
    {
        print("NW ROUND");

        parkourAudioSource.PlayOneShot(EndRoundAudioClip);

        StartCoroutine(scoreboard.AllPlayerFinished());

        if (!_isFirstRoundStarted)
        {
            _isFirstRoundStarted = true;
        }

        // Wait for a moment after the end-of-round text is displayed.
        yield return new WaitForSeconds(2f);
        // Start the countdown UI coroutine.
        StartCoroutine(scoreboard.CountdownUI());

        // Only the avatar owned by this client is moved back to the spawn point, after being
        // unparented from anything it was riding.
        DogeMovementController3D[] dogeMovementControllers = FindObjectsOfType<DogeMovementController3D>();
        foreach (DogeMovementController3D controller in dogeMovementControllers)
        {
            if (controller.GetComponent<PhotonView>() != null && controller.GetComponent<PhotonView>().IsMine)
            {
                controller.transform.SetParent(null); // Remove parent.
                controller.transform.position = playerSpawnPoint.position; // Set new position.

                _localPlayer = controller;
            }
        }

        foreach (RotatingPlatform platform in RotatingPlatforms)
        {
            platform.ResetRotation();
        }
        foreach (ObstacleMovement1Controller obstacle in ObstaclesMovement)
        {
            obstacle.ResetPosition();
        }
        foreach (Animator animator in VreckingBalls)
        {
            if (animator != null)
            {
                // This will play the default animation from the beginning.
                animator.Play("Wrecking ball 2AnimacijaMarko", 0, 0f);
            }
        }


        parkourAudioSource.PlayOneShot(StartRoundAudioClip);

        // Wait for a moment to separate the countdown from the player being able to move.
        yield return new WaitForSeconds(2.5f);

        // Clearing finish times here lets PlayerFinished record the next round's finishes.
        playerFinishTimes.Clear();

        FindObjectOfType<SpectatorCamera>().TurnOffSpectate();

        isPlayerMovementBlocked = false;

        scoreboard.StartRound();

        isNewRoundStarted = false;

        ReplayManager.Instance.StartReplays();

        // Recording restarts with an empty buffer and times measured from this moment, which
        // GhostRecorder subtracts from each frame's network time.
        _localPlayer.GetComponent<GhostRecorder>().ResetFrames();

        _localPlayer.GetComponent<GhostRecorder>().isDisabled = false;
        _localPlayer.GetComponent<GhostRecorder>().startRoundTime = PhotonNetwork.Time;
    }
    public bool isNewRoundStarted;

    void Update()
    {
        // The first round starts as soon as the room lists any player; NewRound sets
        // _isFirstRoundStarted before its first yield, and StartCoroutine runs up to that point at
        // once, so this starts only one first round.
        if (PhotonNetwork.PlayerList.Length >= 1)
        {
            if (!_isFirstRoundStarted)
            {
                isNewRoundStarted = true;
                StartCoroutine(NewRound());
            }
            
        }

        if (!isNewRoundStarted && PhotonNetwork.PlayerList.Length >= 1)
        {
            // Elapsed time since the local player's start; it needs an entry for the local
            // nickname, which Start and the finish paths write.
            var finishTime = PhotonNetwork.Time - individualStartTimes[PhotonNetwork.LocalPlayer.NickName];

            // Surrender is allowed only after at least one second of the run and once network time
            // is past one second.
            if (Input.GetKeyDown(KeyCode.R) && finishTime >= 1 && PhotonNetwork.Time > 1)
            {
                isPlayerMovementBlocked = true;

                finishLine.PlayerSurrender(PhotonNetwork.LocalPlayer.NickName);
            }
        }
    }

    private bool isDailyQuestDone;

    public void SendParkourFinishData(string finishTime, string frames)
    {
        print("Finish time: " + finishTime);

        // Prepare the request
        playerScoreData.version = ServerManager.DogeRiftVersion;
        // Converts seconds to hundredths, e.g. "12.34" gives 1234.
        int roundedFinishTime = Mathf.RoundToInt(float.Parse(finishTime) * 100);

        // Times under one second are scaled up by a further 100, so "0.57" gives 57 and then 5700.
        if(roundedFinishTime < 100)
        {
            roundedFinishTime *= 100;
        }

        playerScoreData.finishTime = roundedFinishTime;
        playerScoreData.replayData = frames;
        playerScoreData.mapNumber = ServerManager.SM.selectedParkour;

        print("Send finish time: " + playerScoreData.finishTime);

        var jsonData = JsonConvert.SerializeObject(playerScoreData);

        ExecuteFunctionRequest request = new ExecuteFunctionRequest()
        {
            Entity = new PlayFab.CloudScriptModels.EntityKey()
            {
                Id = PlayFabSettings.staticPlayer.EntityId, // Get this from when you logged in,
                Type = PlayFabSettings.staticPlayer.EntityType, // Get this from when you logged in,
            },
            FunctionName = "FinishParkour", // Arbitrary function name (must exist in your uploaded cloud.js file) 
            FunctionParameter = new Dictionary<string, object>()
            {
                { "playerData", jsonData }
            }, // Belongs to the function
            GeneratePlayStreamEvent = true, // Optional - Shows this event in PlayStream
        };

        // Execute the request
        PlayFabCloudScriptAPI.ExecuteFunction(request, (ExecuteFunctionResult result) =>
        {
            // Quest 4 is completed at most once per manager instance, on the first successful
            // call, before the result size is checked.
            if (!isDailyQuestDone)
            {
                DailyQuestManager.Instance.CompleteQuest(4);
            }
            
            isDailyQuestDone = true;
            if (result.FunctionResultTooLarge ?? false)
            {
                Debug.Log("This can happen if you exceed the limit that can be returned from an Azure Function, See PlayFab Limits Page for details.");
                return;
            }
            Debug.Log(string.Format("The {0} function took {1} to complete", result.FunctionName, result.ExecutionTimeMilliseconds));
            Debug.Log(result.FunctionResult.ToString());
        }, (PlayFabError error) =>
        {
            // A failure only logs the PlayFab error report; nothing is retried.
            Debug.Log("Opps Something went wrong: " + error.GenerateErrorReport());
        });
    }
}
