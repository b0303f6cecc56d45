/*
 * Lets the player rebind five actions and keeps each choice in PlayerPrefs under the same key
 * string that WaitForKey receives. Start loads each saved binding, falling back to the field's
 * default, and shows it in its label. Each Change method starts WaitForKey for one action. Once a
 * key is captured, the binding, its label and PlayerPrefs are updated, and the movement and
 * collision controllers are told to reload their keybinds.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class KeybindChangeController : MonoBehaviour
{
    public KeyCode dashKey = KeyCode.LeftShift;
    public KeyCode jumpKey = KeyCode.Space;
    public KeyCode leaveGameKey = KeyCode.F;
    public KeyCode jetpackKey = KeyCode.Alpha1;
    public KeyCode interactKey = KeyCode.E;

    public TextMeshProUGUI dashKeyText;
    public TextMeshProUGUI jumpKeyText;
    public TextMeshProUGUI leaveGameKeyText;
    public TextMeshProUGUI jetpackKeyText;
    public TextMeshProUGUI interactKeyText;

    private void Start()
    {
        // Enum.Parse throws if a stored string is not a KeyCode name. Values saved by WaitForKey
        // come from KeyCode.ToString, so they parse back.
        dashKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("dashKey", dashKey.ToString()));
        jumpKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("jumpKey", jumpKey.ToString()));
        leaveGameKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("leaveGameKey", leaveGameKey.ToString()));
        jetpackKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("jetpackKey", jetpackKey.ToString()));
        interactKey = (KeyCode)System.Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString("interactKey", interactKey.ToString()));
        dashKeyText.text = dashKey.ToString();
        jumpKeyText.text = jumpKey.ToString();
        leaveGameKeyText.text = leaveGameKey.ToString();
        jetpackKeyText.text = jetpackKey.ToString();
        interactKeyText.text = interactKey.ToString();
    }

    public void ChangeDashKey(TextMeshProUGUI text)
    {
        StartCoroutine(WaitForKey(text, "dashKey"));
    }

    public void ChangeJumpKey(TextMeshProUGUI text)
    {
        StartCoroutine(WaitForKey(text, "jumpKey"));
    }

    public void ChangeLeaveGameKey(TextMeshProUGUI text)
    {
        StartCoroutine(WaitForKey(text, "leaveGameKey"));
    }

    public void ChangeJetpackKey(TextMeshProUGUI text)
    {
        StartCoroutine(WaitForKey(text, "jetpackKey"));
    }

    public void ChangeInteractKey(TextMeshProUGUI text)
    {
        StartCoroutine(WaitForKey(text, "interactKey"));
    }

    /// <summary>
    /// The prompt goes to the label passed in, but the captured key name is written to the label
    /// field picked by keyString.
    /// </summary>
    private IEnumerator WaitForKey(TextMeshProUGUI text, string keyString)
    {
        text.text = "Press a key";
        // Yields one frame at a time until some key or mouse button goes down this frame.
        while (!Input.anyKeyDown)
        {
            yield return null;
        }

        var newKeyCode = KeyCode.None;
        // Scans KeyCode values in declaration order and keeps the first one pressed this frame.
        // Mouse buttons are KeyCode values too, so a click can become the binding.
        foreach (KeyCode keyCode in System.Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKeyDown(keyCode))
            {
                newKeyCode = keyCode;
                break;
            }
        }

        // If nothing matched, no binding or preference changes and the passed label keeps the
        // prompt text.
        if (newKeyCode != KeyCode.None)
        {
            if (keyString == "dashKey")
            {
                dashKey = newKeyCode;
                dashKeyText.text = dashKey.ToString();
            }
            else if (keyString == "jumpKey")
            {
                jumpKey = newKeyCode;
                jumpKeyText.text = jumpKey.ToString();
            }
            else if (keyString == "leaveGameKey")
            {
                leaveGameKey = newKeyCode;
                leaveGameKeyText.text = leaveGameKey.ToString();
            }
            else if (keyString == "jetpackKey")
            {
                jetpackKey = newKeyCode;
                jetpackKeyText.text = jetpackKey.ToString();
            }
            else if (keyString == "interactKey")
            {
                interactKey = newKeyCode;
                interactKeyText.text = interactKey.ToString();
            }

            // Saved under keyString, so Start reads it back on the next load. FindObjectOfType
            // needs both controllers present in the scene, or the UpdateKeybinds calls throw
            // NullReferenceException.
            PlayerPrefs.SetString(keyString, newKeyCode.ToString());
            FindObjectOfType<DogeMovementController3D>().UpdateKeybinds();
            FindObjectOfType<DogeCollisionController3D>().UpdateKeybinds();
        }

    }
}
