/*
 * On startup, opens a windowed 400 by 500 window enlarged by half the screen's width beyond 1920
 * (a 3840-wide screen gives 600 by 750), and caps the frame rate at 60.
 */
using UnityEngine;

public class LauncherResController : MonoBehaviour
{
    private void Awake()
    {
        var resolution = Screen.currentResolution;
        var multi = resolution.width / 1920f;
        if (multi <= 1)
        {
            multi = 1;
        }
        else
        {
            multi = 1 + (multi - 1) / 2;
        }
        Screen.SetResolution((int)(multi*400), (int)(multi*500), false);
        Application.targetFrameRate = 60;
    }

    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
