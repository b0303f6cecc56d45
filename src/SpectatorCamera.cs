/*
 * Drives a Cinemachine FreeLook camera so that, while spectating, it jumps to a randomly chosen
 * target from a list every CameraSwitchDelay seconds. The original follow and look-at targets are
 * captured in Start and restored whenever spectating is off. TurnOnSpectate supplies the list and
 * picks a first target at once, and TurnOffSpectate clears it. Start must run before either call,
 * because it fetches the camera component.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpectatorCamera : MonoBehaviour
{
    public bool Spectate;
    public float CameraSwitchDelay = 5f;

    private CinemachineFreeLook freeLookCamera;

    public List<Transform> targets;
    private int currentTargetIndex;
    /// <summary>
    /// Starts at zero, so spectating enabled in the inspector switches on the first frame.
    /// </summary>
    private float timeUntilNextSwitch;

    private Transform startingFollowTarget;
    private Transform startingLookAtTarget;

    private void Start()
    {
        freeLookCamera = GetComponent<CinemachineFreeLook>();

        // Captured before any spectate target is applied, so these are the camera's own targets to
        // return to.
        startingFollowTarget = freeLookCamera.Follow;
        startingLookAtTarget = freeLookCamera.LookAt;

        if (targets != null && targets.Count > 0)
        {
            currentTargetIndex = UnityEngine.Random.Range(0, targets.Count);
            freeLookCamera.Follow = targets[currentTargetIndex];
            freeLookCamera.LookAt = targets[currentTargetIndex];
        }
    }

    private void Update()
    {
        if (Spectate && targets != null && targets.Count >= 1)
        {
            timeUntilNextSwitch -= Time.deltaTime;

            if (timeUntilNextSwitch <= 0f)
            {
                if (targets.Count == 1)
                {
                    freeLookCamera.Follow = targets[0];
                    freeLookCamera.LookAt = targets[0];
                }
                else {
                    int newTargetIndex = currentTargetIndex;
                    // Repeats until the pick differs from the current target; with two or more
                    // targets a different index is eventually chosen.
                    while (newTargetIndex == currentTargetIndex)
                    {
                        newTargetIndex = UnityEngine.Random.Range(0, targets.Count);
                    }
                    freeLookCamera.Follow = targets[newTargetIndex];
                    freeLookCamera.LookAt = targets[newTargetIndex];
                    currentTargetIndex = newTargetIndex;
                }

                // The countdown restarts only after a switch, so each target is held for the full
                // delay.
                timeUntilNextSwitch = CameraSwitchDelay;
            }
        }
        else
        {
            // Runs every frame while not spectating, so any Follow or LookAt assigned elsewhere is
            // overwritten on the next frame.
            freeLookCamera.Follow = startingFollowTarget;
            freeLookCamera.LookAt = startingLookAtTarget;
        }
    }

    public void TurnOnSpectate(List<Transform> newTargets)
    {
        Spectate = true;
        targets = newTargets;
        // The first automatic switch comes one full delay after this call.
        timeUntilNextSwitch = CameraSwitchDelay;

        if (targets != null && targets.Count > 0)
        {
            currentTargetIndex = UnityEngine.Random.Range(0, targets.Count);
            freeLookCamera.Follow = targets[currentTargetIndex];
            freeLookCamera.LookAt = targets[currentTargetIndex];
        }
    }

    public void TurnOffSpectate()
    {
        Spectate = false;
        targets = null;
        freeLookCamera.Follow = startingFollowTarget;
        freeLookCamera.LookAt = startingLookAtTarget;
    }
}
