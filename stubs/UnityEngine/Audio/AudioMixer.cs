// Stand-in for the engine (UnityEngine.Audio.AudioMixer): exposed values kept by name; groups and snapshots are made
// by name as they are asked for, as there is no mixer asset to read them from.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerGroup> m_Groups = new Dictionary<string, AudioMixerGroup>();
        readonly Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();

        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            m_Values[name] = value;
            return true;
        }

        // An exposed value never set stands at 0 dB, the faders' rest position.
        public bool GetFloat(string name, out float value)
        {
            if (!m_Values.TryGetValue(name, out value))
                value = 0f;
            return true;
        }


        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup group;
            if (!m_Groups.TryGetValue(subPath, out group))
            {
                string[] parts = subPath.Split('/');
                group = new AudioMixerGroup { name = parts[parts.Length - 1], audioMixer = this };
                m_Groups.Add(subPath, group);
            }
            return new[] { group };
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            AudioMixerSnapshot snapshot;
            if (!m_Snapshots.TryGetValue(name, out snapshot))
            {
                snapshot = new AudioMixerSnapshot { name = name, audioMixer = this };
                m_Snapshots.Add(name, snapshot);
            }
            return snapshot;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
                audioMixer.currentSnapshot = this;
        }
    }
}
