/*
 * Keeps one persistent object that fetches the best-run replays for the selected parkour from
 * PlayFab and spawns a ghost bot for each. The global best comes from title data and the personal
 * best from the player's read-only data; each callback decodes its frames and spawns its ghost
 * once. StartReplays then runs one coroutine per ghost, which moves the ghost through its recorded
 * frames against the Photon network clock. Replays load when a scene loads, so LoadReplays must
 * finish before StartReplays has anything to play.
 */
using Newtonsoft.Json;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReplayManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy themselves in Awake.
    /// </summary>
    public static ReplayManager Instance { get; private set; }

    private List<GhostRecorder.FrameData> globalBestReplayData;
    private List<GhostRecorder.FrameData> personalBestReplayData;

    /// <summary>
    /// Cleared when the personal ghost is hidden because its run matches the global one, which
    /// stops its coroutine from starting.
    /// </summary>
    private bool _isPersonalActive = true;

    private GameObject globalBestGhost;
    private GameObject personalBestGhost;

    private Coroutine globalBestGhostCoroutine;
    private Coroutine personalBestGhostCoroutine;

    /// <summary>
    /// Both ghost coroutines write this one field when they start, and both read it every step, so
    /// the ghosts share the clock of whichever started last.
    /// </summary>
    private double _replayStartedTime;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Surviving scene loads keeps the sceneLoaded handler firing for every later scene.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// A Parkour scene outside level mode loads replays at once; in level mode the load waits three
    /// seconds, whatever the scene name; any other scene loads nothing.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name.StartsWith("Parkour") && !ServerManager.SM.isLevel)
        {
            LoadReplays();
        }

        if (ServerManager.SM.isLevel)
        {
            StartCoroutine(delayTestStart());
        }
    }

    private IEnumerator delayTestStart()
    {
        yield return new WaitForSeconds(3);
        LoadReplays();
    }

    /// <summary>
    /// Sends two independent requests, and the callbacks may arrive in either order. Only the key
    /// prefix separates the two sources, and both use the selected parkour number as the suffix.
    /// </summary>
    public void LoadReplays()
    {
        string globalBestReplayKey = $"BestPlayerReplay{ServerManager.SM.selectedParkour}";
        string personalBestReplayKey = $"BestParkourReplay{ServerManager.SM.selectedParkour}";

        // Load Global Best Replay
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest()
        {
            Keys = new List<string> { globalBestReplayKey }
        },
        OnGetGlobalBestReplaySuccess,
        OnPlayFabError);

        // Load Personal Best Replay
        PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest()
        {
            PlayFabId = ServerManager.SM.myPlayFabId,
            Keys = new List<string> { personalBestReplayKey }
        },
        OnGetPersonalBestReplaySuccess,
        OnPlayFabError);
    }

    private void OnGetGlobalBestReplaySuccess(GetTitleDataResult result)
    {
        // The key is rebuilt from the current selection, so a selection change before the reply
        // arrives makes the lookup miss.
        string globalBestReplayKey = $"BestPlayerReplay{ServerManager.SM.selectedParkour}";

        if (result.Data.ContainsKey(globalBestReplayKey))
        {
            var jsonData = result.Data[globalBestReplayKey];
            // The stored value is a JSON string whose contents are themselves the serialized
            // frames, so it is unwrapped once before GhostRecorder parses it.
            globalBestReplayData = GhostRecorder.DeserializeFrames(JsonConvert.DeserializeObject<string>(jsonData));

            // Spawn Global Best Ghost
            if (globalBestGhost == null)
            {
                globalBestGhost = Instantiate(Resources.Load<GameObject>("ReplayBot"));
                globalBestGhost.name = "GlobalBestGhost";
                // This path depends on the ReplayBot prefab's child layout, where the third child
                // under the second child's first child holds the name label.
                globalBestGhost.transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Champion";
                globalBestGhost.transform.position = globalBestReplayData.First().Position;
            }
        }
    }

    private void OnGetPersonalBestReplaySuccess(GetUserDataResult result)
    {
        string personalBestReplayKey = $"BestParkourReplay{ServerManager.SM.selectedParkour}";

        if (result.Data.ContainsKey(personalBestReplayKey))
        {
            var jsonData = result.Data[personalBestReplayKey].Value;
            personalBestReplayData = GhostRecorder.DeserializeFrames(JsonConvert.DeserializeObject<string>(jsonData));

            // Spawn Personal Best Ghost
            if (personalBestGhost == null)
            {
                personalBestGhost = Instantiate(Resources.Load<GameObject>("ReplayBot"));
                personalBestGhost.name = "PersonalBestGhost";
                personalBestGhost.transform.GetChild(1).GetChild(0).GetChild(2).GetComponent<TextMeshProUGUI>().text = "Personal Best";
                personalBestGhost.transform.position = personalBestReplayData.First().Position;
            }
        }
    }

    private void OnPlayFabError(PlayFabError error)
    {
        Debug.LogError("PlayFab Error: " + error.GenerateErrorReport());
    }

    public void StartReplays()
    {
        // Stop existing coroutines before starting new ones
        if (globalBestGhostCoroutine != null)
        {
            StopCoroutine(globalBestGhostCoroutine);
        }
        if (personalBestGhostCoroutine != null)
        {
            StopCoroutine(personalBestGhostCoroutine);
        }

        if (globalBestReplayData != null)
        {
            // Start Global Best Ghost Replay
            globalBestGhostCoroutine = StartCoroutine(PlayReplay(globalBestGhost, globalBestReplayData));
        }

        // Equal final timestamps mean the personal run is as fast as the global one, so only the
        // Champion ghost is shown and replayed.
        if (personalBestReplayData != null && globalBestReplayData != null && personalBestReplayData.Last().Time == globalBestReplayData.Last().Time)
        {
            personalBestGhost.SetActive(false);
            _isPersonalActive = false;
        }
        else if (personalBestGhost != null) {
            personalBestGhost.SetActive(true);
            _isPersonalActive = true;
        }

        
        if (personalBestReplayData != null && _isPersonalActive)
        {
            // Start Personal Best Ghost Replay
            personalBestGhostCoroutine = StartCoroutine(PlayReplay(personalBestGhost, personalBestReplayData));
        }
    }

    /// <summary>
    /// For each frame pair the ghost is interpolated from the current frame toward the next until
    /// the network time passes the next frame's timestamp. For example, with frames at 0.0 s and
    /// 0.5 s, 0.2 s after start elapsedTime is 0.2 and t is 0.4, so the ghost sits 40% of the way
    /// along that segment.
    /// </summary>
    private IEnumerator PlayReplay(GameObject ghost, List<GhostRecorder.FrameData> replayData)
    {
        Animator animator = ghost.GetComponent<Animator>();
        int frameIndex = 0;
        _replayStartedTime = Photon.Pun.PhotonNetwork.Time; // Get the current network time

        while (frameIndex < replayData.Count)
        {
            var currentFrame = replayData[frameIndex];
            // The final frame pairs with itself, giving a zero duration so the inner loop is
            // skipped.
            var nextFrame = (frameIndex < replayData.Count - 1) ? replayData[frameIndex + 1] : currentFrame;

            float frameDuration = nextFrame.Time - currentFrame.Time;
            float elapsedTime = (float)(Photon.Pun.PhotonNetwork.Time - _replayStartedTime - currentFrame.Time);

            // A negative value means this frame's timestamp has not been reached yet, so the
            // coroutine waits a physics step and checks again.
            if (elapsedTime >= 0)
            {
                // Update animations based on frame data, once per frame so the state is not
                // restarted on every physics step
                if (currentFrame.AnimationNo != nextFrame.AnimationNo && ghost != null)
                {
                    SetAnimationState(ghost, nextFrame.AnimationNo);
                }

                // Play the dancing animation at the end of the replay; the last frame has no
                // duration, so this runs before the inner loop
                if (frameIndex == replayData.Count - 1 && ghost != null)
                {
                    SetAnimationState(ghost, 6); // Set Dancing at the end
                }

                // If the clock has already passed the next frame, this loop never runs and the
                // frame is skipped without moving the ghost.
                while (elapsedTime < frameDuration)
                {
                    // Guards the zero-duration case, where division would give NaN or infinity.
                    float t = frameDuration > 0 ? elapsedTime / frameDuration : 1f;

                    // Ensure the ghost bot still exists
                    if (ghost == null) break;

                    ghost.transform.position = Vector3.Lerp(currentFrame.Position, nextFrame.Position, t);
                    ghost.transform.rotation = Quaternion.Lerp(Quaternion.Euler(currentFrame.EulerAngles), Quaternion.Euler(nextFrame.EulerAngles), t);

                    // Speed in units per second, capped at 1, drives the locomotion blend; for
                    // example 0.3 units over 0.5 s gives 0.6.
                    float inputMagnitude = Mathf.Clamp(Vector3.Distance(currentFrame.Position, nextFrame.Position) / frameDuration, 0, 1);
                    // The parameter string must match the name in the ghost's animator controller
                    // exactly, and 0.07 s is the damping time.
                    animator.SetFloat("Input Magnitue", inputMagnitude, 0.07f, Time.deltaTime);

                    yield return new WaitForFixedUpdate();

                    // Update elapsedTime dynamically based on the current network time
                    elapsedTime = (float)(Photon.Pun.PhotonNetwork.Time - _replayStartedTime - currentFrame.Time);
                }
                // Reached also when the ghost was destroyed mid-segment, so the loop keeps
                // advancing frames without touching a missing object.
                frameIndex++;
            }
            else
            {
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Maps a recorded animation number to a state on layer 0 and restarts it from the beginning;
    /// number 6 is the end-of-run dance, and any number outside 1 to 6 falls back to Idle.
    /// </summary>
    private void SetAnimationState(GameObject ghost, int animationNo)
    {
        Animator animator = ghost.GetComponent<Animator>();
        switch (animationNo)
        {
            case 1:
                animator.Play("IdleWalkRun", 0, 0f);
                break;
            case 2:
                animator.Play("Jump", 0, 0f);
                break;
            case 3:
                animator.Play("Roll", 0, 0f);
                break;
            case 4:
                animator.Play("Falling", 0, 0f);
                break;
            case 5:
                animator.Play("Swim", 0, 0f);
                break;
            case 6:
                animator.Play("Dancing", 0, 0f);
                break;
            default:
                animator.Play("Idle", 0, 0f);  // Default to Idle state
                break;
        }
    }
}
