using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using ylands;

public class AudioTests
{
    static readonly string[] Presets =
    {
        "CreaturesNormal", "CreaturesQuiet", "CreaturesLoud", "FootstepsPlayer", "FootstepsCreaturesNormal",
        "FootstepsCreaturesQuiet", "FootstepsCreaturesLoud", "Impact", "SFX", "PlayerSFX", "PlayerVO",
        "ObjectNormal", "ObjectQuiet", "ObjectLoud", "Ambient",
    };

    [Fact]
    public void MasterVolumeSettingDrivesTheMixer()
    {
        var go = new GameObject("MasterMixer");
        go.SetActive(false);
        foreach (string preset in Presets)
            new GameObject("SoundSourcePreset" + preset).AddComponent<AudioSource>().transform.SetParent(go.transform);
        var mixer = go.AddComponent<CMasterMixer>();
        mixer.m_MasterMixer = new AudioMixer();
        go.SetActive(true);
        try
        {
            float db;
            CvarAudioMasterVolume.Value = 0.1f;
            mixer.m_MasterMixer.GetFloat("MasterVol", out db);
            Assert.InRange(db, -45f, -44f);

            CvarAudioMasterVolume.Value = 0f;
            mixer.m_MasterMixer.GetFloat("MasterVol", out db);
            Assert.Equal(-80f, db);
        }
        finally
        {
            Object.DestroyImmediate(go);
            CvarAudioMasterVolume.Value = 1f;
        }
    }
}
