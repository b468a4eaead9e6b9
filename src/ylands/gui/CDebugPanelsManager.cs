/*
 * A singleton that shows and hides a stats debug panel and an environment audio debug panel, and
 * writes text into the audio panel. ToggleDebug switches the stats panel only in debug builds and
 * records the state that IsActive reports. ToggleStatsDebug switches the same panel without
 * changing that state. While the audio panel is active, a coroutine rewrites the audio
 * configuration and mixer gains every 0.25 s. LogAmbients writes only while that panel is visible.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class CDebugPanelsManager : CSingleton<CDebugPanelsManager>
    {
        public GameObject m_PanelAudio;
        public GameObject m_PanelStats;
        public Text m_AmbientTextInfo;
        public Text m_AudioAddInfo;

        private bool m_DebugPanelActive = false;

        void Awake()
        {
            this.SingletonInit(this, true, true);
        }

        void OnDestroy()
        {
            this.SingletonDestroy();
        }

        public void ToggleDebug(bool enable)
        {
            // Returns early when the requested state is already set, so repeated calls do nothing.
            // It also returns early in non-debug builds, so the panel is never switched there.
            if(m_DebugPanelActive == enable || !Debug.isDebugBuild)
            {
                return;
            }
            m_PanelStats.SetActive(enable);
            m_DebugPanelActive = enable;
        }

        public void ToggleEnvAudioDebug(bool enable)
        {
            m_PanelAudio.SetActive(enable);
            if(enable)
            {
                // The coroutine is started and stopped by the same string name, which lets
                // StopCoroutine find the routine that was started here.
                StartCoroutine("UpdateAudioAddInfo");
            }
            else
            {
                StopCoroutine("UpdateAudioAddInfo");
            }
        }

        public void ToggleStatsDebug(bool enable)
        {
            m_PanelStats.SetActive(enable);
        }

        public void LogAmbients(string info)
        {
            if(m_PanelAudio.activeInHierarchy)
            {
                m_AmbientTextInfo.text = info;
            }
        }

        public bool ShouldLogAmbients
        {
            get { return m_PanelAudio.activeInHierarchy; }
        }

        public bool IsActive
        {
            get { return m_DebugPanelActive; }
        }

        IEnumerator UpdateAudioAddInfo()
        {
            AudioConfiguration ac = AudioSettings.GetConfiguration();
            // The loop ends by itself once the panel is no longer active in the hierarchy. The
            // audio configuration is read once, before the loop, and is not read again while it
            // runs.
            while(m_PanelAudio.activeInHierarchy)
            {
                string info = "Audio Config:\n" + ac.dspBufferSize + "/" + ac.numRealVoices + "/" + ac.numVirtualVoices + "/" + ac.sampleRate + "/" + ac.speakerMode;
                info += GetMixerVol("MasterVol");
                info += GetMixerVol("MusicVol");
                info += GetMixerVol("SFXVol");
                info += "\n\nAudioListener glob vol : " + AudioListener.volume;
                m_AudioAddInfo.text = info;
                yield return YieldersUtil.WaitForSeconds(0.25f);
            }
        }

        string GetMixerVol(string name)
        {
            float outVol = 0;
            string info = "\n";
            // GetFloat reads an exposed mixer parameter by name. If the read fails, the line shows
            // ERROR. A successful gain is truncated to whole decibels, so -6.7 shows as -6dB.
            if(CSingleton<CMasterMixer>.Instance.MasterMixer.GetFloat(name, out outVol))
            {
                info += name + " gain: " + (int)outVol + "dB";
            }
            else
            {
                info += name + ": ERROR";
            }
            return info;
        }
    }
}
