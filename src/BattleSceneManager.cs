/*
 * Each frame writes the smoothed FPS, Photon ping and screen resolution into fpsText, or an empty
 * string while isFpsOn is false.
 */
using UnityEngine.SceneManagement;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BattleSceneManager : MonoBehaviour
{
    public Text fpsText;
    public float deltaTime;
    public bool isFpsOn;

    private void Awake()
    {

    }

    private void Update()
    {
        // Moves the average 10% toward this frame's time. A 0.02 average and a 0.03 frame give
        // 0.021, shown as Ceil(47.6) = 48.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
        float fps = 1.0f / deltaTime;
        fpsText.text = isFpsOn ? Mathf.Ceil(fps).ToString() + "  " + PhotonNetwork.GetPing() + "ms Resolution: " + Screen.width + " " + Screen.height : "";
    }
}
