/*
 * Holds an inspector-set list of camera transforms and has no behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraMovementController : MonoBehaviour
{
    public List<Transform> cameraPositions;
}
