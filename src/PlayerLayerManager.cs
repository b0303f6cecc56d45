/*
 * Puts the object and all its descendants on the "PlayerParkour" layer in the "Parkour" scene and
 * on "Player" elsewhere, once at Start and again on every active scene change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerLayerManager : MonoBehaviour
{
    private void Start()
    {
        // Subscribe to the active scene changed event
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
        SetLayerByScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Removes the static event handler so a destroyed object is not called on later scene changes.
    /// </summary>
    private void OnDestroy()
    {
        // Unsubscribe from the active scene changed event to prevent memory leaks
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    private void OnActiveSceneChanged(Scene previousScene, Scene newScene)
    {
        SetLayerByScene(newScene.name);
    }

    private void SetLayerByScene(string sceneName)
    {
        int newLayer;

        // Only an exact "Parkour" match switches layers; other scene names fall back to "Player".
        if (sceneName == "Parkour")
        {
            newLayer = LayerMask.NameToLayer("PlayerParkour");
        }
        else
        {
            newLayer = LayerMask.NameToLayer("Player");
        }

        SetLayerRecursively(gameObject, newLayer);
    }

    /// <summary>
    /// Recurses through the transform hierarchy, reaching children at every depth, including
    /// inactive ones.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
