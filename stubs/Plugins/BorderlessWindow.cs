// Stand-in for the borderless-window plug-in, which calls Windows' user32 (there is no Windows window here, and Unity can't be had): it keeps the window's state.
using UnityEngine;

public static class BorderlessWindow
{
    public static bool framed = true;
    // Stand-in-only: the rest of the window's state.
    public static bool minimized, maximized;
    public static Vector2 position;

    public static void SetFramelessWindow() => framed = false;

    public static void MoveWindowPos(Vector2 posDelta, int newWidth, int newHeight)
    {
        position += posDelta;
        Screen.width = newWidth;
        Screen.height = newHeight;
    }

    public static void MinimizeWindow() => minimized = true;

    public static void MaximizeWindow()
    {
        maximized = true;
        minimized = false;
    }

    public static void RestoreWindow() => maximized = minimized = false;

    // Stand-in-only: back to a framed, restored window at the origin.
    public static void Reset()
    {
        framed = true;
        minimized = maximized = false;
        position = Vector2.zero;
    }
}
