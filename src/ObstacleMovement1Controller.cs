/*
 * Moves an object back and forth along its local x axis at speed units per second, turning at
 * leftBoundary and rightBoundary. It can pass a boundary by up to one frame's step before turning.
 */
using UnityEngine;

public class ObstacleMovement1Controller : MonoBehaviour
{
    public float speed;
    public float leftBoundary;
    public float rightBoundary;
    private bool moveRight;
    private Vector3 pos;
    private Vector3 startPos;

    void Start()
    {
        moveRight = true;
        pos = transform.localPosition;
        startPos = pos;
    }

    void Update()
    {
        if (moveRight)
        {
            pos.x += speed * Time.deltaTime;
        }
        else
        {
            pos.x -= speed * Time.deltaTime;
        }

        if (pos.x > rightBoundary)
        {
            moveRight = false;
        }
        else if (pos.x < leftBoundary)
        {
            moveRight = true;
        }

        transform.localPosition = pos;
    }

    public void ResetPosition()
    {
        // Takes effect on the next Update.
        pos = startPos;
    }
}
