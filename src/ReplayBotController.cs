/*
 * Gives the replay bot no-op versions of the sound event methods, so each such event on it does
 * nothing.
 */
using UnityEngine;

public class ReplayBotController : MonoBehaviour
{

    // Sound effect event methods
    void PlaySwimSound()
    {
    }

    void PlayDashSound()
    {
    }

    void PlayJetPackStart()
    {
    }

    void PlayJetPackMovement()
    {
    }

    void PlayJumpSound()
    {
    }

    void PlayAttackSound()
    {
    }
}
