/*
 * Pushes a CharacterController after ball contact. AddImpact adds to a push vector, and
 * FixedUpdate moves the controller by it while its length exceeds 0.1, decaying it toward zero on
 * every step.
 */
using UnityEngine;

public class DogePushFromBallController: MonoBehaviour
{
    float mass = 3; // defines the character mass
    Vector3 impact = Vector3.zero;
    private CharacterController _controller;

    void Start()
    {
        _controller = GetComponent<CharacterController>();
    }
    public void AddImpact(Vector3 dir, float force)
    {
        dir.Normalize();
        // A downward push is mirrored upward, so the character is never pushed into the ground.
        if (dir.y < 0)
        {
            dir.y = -dir.y;
        }

        // The push size is the character's own current speed divided by mass 3; the force argument
        // does not affect it.
        impact += dir.normalized * GetComponent<CharacterController>().velocity.magnitude/mass;
    }

    private void FixedUpdate()
    {
        if (impact.magnitude > 0.1)
        {
            _controller.Move(impact * Time.fixedDeltaTime*2);
        }
        // Each step keeps 1 − 4 × fixedDeltaTime of the push, which is 92 % at a 0.02 s step.
        impact = Vector3.Lerp(impact, Vector3.zero, Time.fixedDeltaTime * 4);
    }
}
