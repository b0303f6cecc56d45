/*
 * Reference-counts requests for beach wave sound. The first PlayWavesSound starts the clip and
 * fades the volume up toward 0.4 at 0.25 per second. Extra calls only raise the count.
 * StopWavesSound lowers it, and at zero or below it fades the volume out and stops.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class soundManagerAdventure : MonoBehaviour
{
    public AudioClip WaterflowAudioClip;
    public AudioClip WavesAudioClip;
    public AudioSource BeachWavesAudioSource;

    /// <summary>
    /// Play calls minus Stop calls. It goes negative if Stop is called more often.
    /// </summary>
    private int _playCount = 0;
    
    public void PlayWavesSound()
    {
        if (_playCount < 1)
        {
            _playCount++;
            BeachWavesAudioSource.clip = WavesAudioClip;
            BeachWavesAudioSource.Play();
            StartCoroutine(StartPlayWavesSoundCoroutine());
        }
        else
        {
            _playCount++;
        }
    }

    IEnumerator StartPlayWavesSoundCoroutine()
    {
        // Starts from the current volume and stops early if the count drops to zero, letting the
        // fade-out take over.
        while (BeachWavesAudioSource.volume < 0.4f && _playCount > 0)
        {
            BeachWavesAudioSource.volume += Time.deltaTime / 4f;
            yield return new WaitForEndOfFrame();
        }
    }
    IEnumerator StopPlayWavesSoundCoroutine()
    {
        while (BeachWavesAudioSource.volume > 0 && _playCount < 1)
        {
            BeachWavesAudioSource.volume -= Time.deltaTime / 4f;
            yield return new WaitForEndOfFrame();
        }

        // Checked again so a Play call during the fade-out keeps the source playing.
        if (_playCount < 1)
        {
            BeachWavesAudioSource.Stop();
        }
    }
    public void StopWavesSound()
    {
        _playCount--;
        if (_playCount <= 0)
        {
            StartCoroutine(StopPlayWavesSoundCoroutine());
        }
    }
}
