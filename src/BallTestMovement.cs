using UnityEngine;

/// <summary>
/// Has fields only. Update does nothing.
/// </summary>
public class BallTestMovement : MonoBehaviour
{
    public Transform moveTo;
    public float speed;
    // Update is called once per frame
    void Update()
    {
        
    }
}
