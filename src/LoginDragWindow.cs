/*
 * Lets the user drag a frameless launcher window by moving the native window through Win32 calls
 * while the mouse drags this UI element. OnBeginDrag records the mouse position. Each OnDrag adds
 * the mouse offset from that point to a tracked window position and moves the window there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Runtime.InteropServices;


public class LoginDragWindow : MonoBehaviour, IDragHandler, IBeginDragHandler
{
    public LoginController loginController;
    private Vector2 _startMousePos;
    private Vector2 _currentPosReal;
    
    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string className, string windowName);

    [DllImport("user32.dll")]
    static extern bool SetCursorPos(int X, int Y);
    
    public static void SetPosition(int x, int y, int resX = 0, int resY = 0)
    {
        // Finds the window by its title. Flag 0x1 is SWP_NOSIZE, so when either size is 0 only the
        // position changes.
        SetWindowPos(FindWindow(null, "DogeRift"), 0, x, y, resX, resY, (resX * resY == 0) ? 0x1 : 0);
    }
    
    void Awake()
    {
        // Starts from a window centred for 600 by 500 on the main display; 1920 by 1080 gives 660,
        // 290.
        _currentPosReal.x = (Display.main.systemWidth - 600) / 2;
        _currentPosReal.y = (Display.main.systemHeight - 500) / 2;
    }

    public void OnDrag(PointerEventData eventData)
    {
        _currentPosReal.x += (Input.mousePosition.x - _startMousePos.x);
        // Y is subtracted because Unity's mouse y grows upward while Win32 window y grows
        // downward.
        _currentPosReal.y -= (Input.mousePosition.y - _startMousePos.y);
        SetPosition((int)_currentPosReal.x, (int)_currentPosReal.y);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _startMousePos = Input.mousePosition;
    }
}
