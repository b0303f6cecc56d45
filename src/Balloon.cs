    /*
     * Bobs the object up and down on a sine wave around its starting height, with x and z held at
     * their Start values.
     */
    using UnityEngine;

public class Balloon : MonoBehaviour
{
    private Vector3 originalPosition;
    private float originalY; 
    public float floatStrength = 1f;
    public float floatFrequency = 1f;
    private void Start()
    {
        originalPosition = transform.position;
        originalY = transform.position.y;
    }
    
    private void Update()
    {
        // With strength 1 and frequency 1, y swings between originalY − 1 and originalY + 1, with
        // a period of about 6.28 s.
        float newY = originalY + Mathf.Sin(Time.time * floatFrequency) * floatStrength; 
        transform.position = new Vector3(originalPosition.x, newY, originalPosition.z); 
    }
}
