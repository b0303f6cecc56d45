// Stand-in for the Joystick Pack asset's on-screen joystick, which can't be had here without Unity: the host sets the stick's axes.
using System;
using UnityEngine;

public class Joystick : MonoBehaviour
{
    [field: NonSerialized] public float Horizontal { get; set; }
    [field: NonSerialized] public float Vertical { get; set; }
}

public class FixedJoystick : Joystick { }
