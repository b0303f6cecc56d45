/*
 * Makes the object fall under three times world gravity by moving its CharacterController each
 * frame.
 */
using UnityEngine;

public class dogeDummy : MonoBehaviour
{
    private CharacterController controller;
    private Vector3 velocity;
    void Start() //Find our components
    {
        controller = GetComponent<CharacterController>();
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 gravityVector;
        gravityVector = Time.deltaTime * 3f* Physics.gravity;
        // Velocity is kept in local space, so rotating the object also turns the stored velocity.
        velocity += transform.InverseTransformDirection(gravityVector);

        var worldVelocity = transform.TransformDirection(velocity);
        controller.Move(worldVelocity * Time.deltaTime);
    }
}
