/*
 * Makes this object's Button play the shared click sound whenever it is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour
{
    private Button _button;

    private void Start()
    {
        _button = GetComponent<Button>();

        _button.onClick.AddListener(ServerManager.SM.PlayButtonClickSound);
    }
}
