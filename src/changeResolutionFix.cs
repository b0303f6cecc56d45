/*
 * Goes fullscreen on mobile, otherwise opens a 400x500 window scaled up for wide screens, and
 * targets 60 FPS.
 */
using UnityEngine;

public class changeResolutionFix : MonoBehaviour
{
    void Awake()
    {
        if (Application.isMobilePlatform)
        {
            Screen.fullScreen = true;
        }else
        {
            Resolution currentRes = Screen.currentResolution;
            float ratio = currentRes.width / 1920f;
            if (ratio <= 1)
            {
                ratio = 1;
            }
            else
            {
                // Only half the width beyond 1920 counts, so a 3840-wide screen gives ratio 1.5
                // and a 600x750 window.
                ratio = 1f + (ratio - 1) / 2f;
            }
            Screen.SetResolution((int)(400f * ratio), (int)(500f * ratio), false);
        }

        Application.targetFrameRate = 60;

    }
}
