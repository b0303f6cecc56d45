/*
 * Records the local player's movement during a parkour run as a compact text ghost, and parses
 * such text back into frames. Recording happens only on the client that owns the avatar. It stays
 * off until GameManagerParkour clears the buffer, sets startRoundTime and enables it at round
 * start; FinishLine then sends the accumulated string. Each frame is written as
 * "time|x,y,z|rx,ry,rz|anim;" in invariant culture, and DeserializeFrames splits and parses it
 * back the same way.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using Photon.Pun;
using System;

public class GhostRecorder : MonoBehaviour
{
    public struct FrameData
    {
        public float Time;
        public Vector3 Position;
        public Vector3 EulerAngles;
        public int AnimationNo;

        public FrameData(float time, Vector3 position, Vector3 eulerAngles, int animationNo)
        {
            Time = time;
            Position = position;
            EulerAngles = eulerAngles;
            AnimationNo = animationNo;
        }
    }

    private float currentTime;
    private int frameCount;
    /// <summary>
    /// Created only on the owning client, so it stays null on remote copies.
    /// </summary>
    public StringBuilder frames;
    /// <summary>
    /// The starting value of -1 matches no state number, so the first enabled step after Start
    /// always records.
    /// </summary>
    private int previousAnimationNo = -1;
    private Animator animator;
    public double startRoundTime = -1;
    public bool isDisabled = true;


    private PhotonView _view;

    // Start is called before the first frame update
    void Start()
    {
        _view = GetComponent<PhotonView>();

        if (!_view.IsMine)
        {
            return;
        }

        frames = new StringBuilder();

        animator = GetComponent<Animator>();

        isDisabled = true;
    }

    public void ResetFrames()
    {
        if (!_view.IsMine)
        {
            return;
        }

        frames.Clear();
        frameCount = 0;
    }

    private void FixedUpdate()
    {
        if (!_view.IsMine)
        {
            return;
        }

        if (isDisabled)
        {
            return;
        }

        frameCount++;
        var currentAnimationNo = GetAnimationState();
        // Samples every 15th physics step, plus any step where the animation state changes, so a
        // state change gets its own frame even between samples.
        if (frameCount % 15 == 0 || currentAnimationNo != previousAnimationNo) // Record every 15th frame or on animation change
        {
            currentTime = (float)(PhotonNetwork.Time - startRoundTime);

            // Position is rounded to 2 decimals and rotation to whole degrees; e.g. time 1.5,
            // position (1.234,0,2) and rotation (0,90.4,0) in IdleWalkRun give
            // "1.5|1.23,0,2|0,90,0|1;".
            Vector3 roundedPosition = RoundVector3(transform.position, 2);
            var roundedEulerAngles = RoundVector3(transform.rotation.eulerAngles, 0);

            previousAnimationNo = currentAnimationNo;

            frames.Append(FormattableString.Invariant($"{currentTime}|{roundedPosition.x},{roundedPosition.y},{roundedPosition.z}|{roundedEulerAngles.x},{roundedEulerAngles.y},{roundedEulerAngles.z}|{currentAnimationNo};"));
        }
    }

    int GetAnimationState()
    {
        // Maps the base layer's current state to 1 to 6 by name, and any other state to 0.
        var currentStateInfo = animator.GetCurrentAnimatorStateInfo(0);
        if (currentStateInfo.IsName("IdleWalkRun"))
        {
            return 1;
        }
        else if (currentStateInfo.IsName("Jump"))
        {
            return 2;
        }
        else if (currentStateInfo.IsName("Roll"))
        {
            return 3;
        }
        else if (currentStateInfo.IsName("Falling"))
        {
            return 4;
        }
        else if (currentStateInfo.IsName("Swim"))
        {
            return 5;
        }
        else if (currentStateInfo.IsName("Dancing"))
        {
            return 6;
        }
        else
        {
            return 0; // unknown state
        }
    }

    static Vector3 RoundVector3(Vector3 vector, int decimalPlaces)
    {
        // Math.Round works on the double value, so a value exactly halfway rounds to the even
        // digit.
        float x = (float)Math.Round(vector.x, decimalPlaces);
        float y = (float)Math.Round(vector.y, decimalPlaces);
        float z = (float)Math.Round(vector.z, decimalPlaces);
        return new Vector3(x, y, z);
    }

    public static List<FrameData> DeserializeFrames(string framesString)
    {
        List<FrameData> parsedFrames = new List<FrameData>();

        string[] frames = framesString.Split(';');

        foreach (string frame in frames)
        {
            // Skips empty pieces, such as the one after the trailing ';'; a non-empty piece with
            // fewer than four parts or an unparsable number throws instead.
            if (!string.IsNullOrEmpty(frame))
            {
                // Split each frame into its components
                string[] components = frame.Split('|');

                // Parse each component back into its original data type
                float time = float.Parse(components[0], CultureInfo.InvariantCulture);

                string[] posComponents = components[1].Split(',');
                Vector3 position = new Vector3(float.Parse(posComponents[0], CultureInfo.InvariantCulture), float.Parse(posComponents[1], CultureInfo.InvariantCulture), float.Parse(posComponents[2], CultureInfo.InvariantCulture));

                string[] rotComponents = components[2].Split(',');
                Vector3 eulerAngles = new Vector3(float.Parse(rotComponents[0], CultureInfo.InvariantCulture), float.Parse(rotComponents[1], CultureInfo.InvariantCulture), float.Parse(rotComponents[2], CultureInfo.InvariantCulture));

                int animationNo = int.Parse(components[3], CultureInfo.InvariantCulture);

                // Create a Frame and add it to the parsedFrames list
                parsedFrames.Add(new FrameData(time, position, eulerAngles, animationNo));
            }
        }

        return parsedFrames;
    }
}
