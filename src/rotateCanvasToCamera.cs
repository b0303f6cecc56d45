using UnityEngine;

/// <summary>
/// Copies the camera's rotation, so the canvas faces the same way as the view rather than pointing
/// at the camera's position.
/// </summary>
public class rotateCanvasToCamera : MonoBehaviour
{
    private Transform _cameraTransform;
    // Start is called before the first frame update
    void Start()
    {
        _cameraTransform = Camera.main.transform;
    }

    // Update is called once per frame
    void Update()
    {
        transform.rotation = _cameraTransform.rotation;
    }
}
