/*
 * Coroutine that lowers an audio source's volume linearly to zero over FadeTime seconds, then
 * stops it and restores the starting volume. Setting the shared flag aborts the fade: the volume
 * is restored, the flag is reset, and the source is stopped all the same.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace ylands
{
    public static class AudioUtil
    {
      public class BreakCurrentAudioEffect
      {
        public bool breakIt;
      }


      public static IEnumerator FadeOut(AudioSource audioSource, float FadeTime, BreakCurrentAudioEffect breakIt)
      {
        float startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
          audioSource.volume -= startVolume * Time.deltaTime / FadeTime;
          yield return null;

          if (breakIt.breakIt)
          {
            audioSource.volume = startVolume;
            breakIt.breakIt = false;
            break;
          }
            
        }

        audioSource.Stop();
        audioSource.volume = startVolume;
      }
    }
}
