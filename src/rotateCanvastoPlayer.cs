using UnityEngine;

public class rotateCanvastoPlayer : MonoBehaviour
{
    [HideInInspector]
    public Transform localPositionMoveTo;

    private Transform _cameraTransform;
    // Start is called before the first frame update
    void Start()
    {
        _cameraTransform = FindObjectOfType<Camera>().transform;
    }

    // Update is called once per frame
    void Update()
    {
        // Copying the camera rotation keeps the label parallel to the screen.
        transform.rotation = _cameraTransform.rotation;
        // localPositionMoveTo is hidden in the Inspector and must be set by code before Update
        // runs.
        transform.position = localPositionMoveTo.position + new Vector3(0, 0.9f, 0);
    }
}
