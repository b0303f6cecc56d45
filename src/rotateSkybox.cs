using UnityEngine;

public class rotateSkybox : MonoBehaviour
{
    //Number from the Inspector that we can change to rotate faster or slower
    public float skyBoxRotationSpeed = 1;
    private float _currRotation;

    // Update is called once per frame
    void Update()
    {
        // The skybox material needs a _Rotation property. The angle keeps growing without
        // wrapping.
        _currRotation += Time.deltaTime * skyBoxRotationSpeed;
        RenderSettings.skybox.SetFloat("_Rotation", _currRotation);
        //We rotate the skybox with speed skybox every frame in relation to time
    }
}
