/*
 * Routes a sibling AudioSource that has no output group into the first mixer group matching
 * "ObjectSoundGroup" of the "AudioMixer" asset. It does this in Awake, which also runs in edit
 * mode because of the attribute.
 */
using Base.Assets;
using UnityEngine;
using UnityEngine.Audio;

[ExecuteInEditMode]
public class CObjectSound : MonoBehaviour
{
    #region Mixer management
    private void Awake()
    {
        var audioSource = gameObject.GetComponent<AudioSource>();
        // A source that already has a group keeps it, and an object without an AudioSource is left
        // alone.
        if (audioSource && audioSource.outputAudioMixerGroup == null)
        {
            AudioMixer mixer = AssetManager.Instance.Load("AudioMixer") as AudioMixer;
            if (!mixer)
            {
                CDebug.LogError("Can't load Resources/Audio/AudioMixer");
                return;
            }

            AudioMixerGroup[] groups = mixer.FindMatchingGroups("ObjectSoundGroup");
            if (groups.Length == 0)
            {
                CDebug.LogError("Can't find sound group  Resources/Audio/AudioMixer");
                return;
            }

            audioSource.outputAudioMixerGroup = groups[0];
        }
    }
    #endregion

}
