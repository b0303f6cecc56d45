/*
 * Keeps a character turned to match the camera until it is hit. HitRat then stops its movement,
 * waits the given time, and flies it toward a point saved at Start while spinning it about its z
 * axis. Because the target is copied at Start, moving outOfScreenPosition later has no effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RatHitAnimationController : MonoBehaviour
{
    public Transform outOfScreenPosition;
    private Vector3 _startOutOfScreenPos;
    private Transform ratTransform;
    public Transform CameraTransform;
    private DogeMovementController _ratMovementController;
    private float ratMovementSpeed = 25f;
    private float ratRotationSpeed = 800;
    private bool _isRotating = true;
    private void Start()
    {
        _startOutOfScreenPos = outOfScreenPosition.position;
        _ratMovementController = GetComponent<DogeMovementController>();
        ratTransform = GetComponent<Transform>();
    }

    public void HitRat(float duration)
    {
        _isRotating = false;
        _ratMovementController.StopMovement();
        StartCoroutine(HitRatController(duration));
    }

    private void Update()
    {
        if (_isRotating)
        {
            transform.rotation = CameraTransform.rotation;
        }
    }

    private IEnumerator HitRatController(float duration)
    {
        yield return new WaitForSeconds(duration);

        // At 25 units per second, a point 10 units away takes about 0.4 seconds; the loop ends
        // within 0.5 units of the target.
        while (Vector3.Distance(ratTransform.position, _startOutOfScreenPos) > 0.5f)
        {
            ratTransform.position = Vector3.MoveTowards(ratTransform.position, _startOutOfScreenPos, ratMovementSpeed * Time.deltaTime);
            ratTransform.Rotate(0f, 0f, -ratRotationSpeed * Time.deltaTime);
            yield return null;
        }
    }
}
