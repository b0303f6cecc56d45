/*
 * Caches the CharacterController at Start; Update is empty, so the serialized speed and rotation
 * values have no effect.
 */
using UnityEngine;

public class playerMovement3D : MonoBehaviour
{
    [SerializeField] private float _speed = 10;
    [SerializeField] private float _rotationSpeed = 180f;

    CharacterController _controller;
    public string JumpButton = ("Jump");
    Vector3 velocity;
    Vector3 rotation;
    float jump;


    void Start()
    {
        _controller = GetComponent<CharacterController>();
    }

    public void Update()
    {

    }
}
