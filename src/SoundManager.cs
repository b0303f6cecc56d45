/*
 * Keeps one SoundManager across scene loads; any later instance destroys its own GameObject in
 * Awake.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager SM;

    private void Awake()
    {
        if(SM!= null)
        {
            Destroy(gameObject);
            return;
        } else
        {
            SM = this;
        }
        DontDestroyOnLoad(this);
    }
}
