using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using ylands;

[Collection("Engine")]
public class AudioTests
{
    static readonly string[] Presets =
    {
        "CreaturesNormal", "CreaturesQuiet", "CreaturesLoud", "FootstepsPlayer", "FootstepsCreaturesNormal",
        "FootstepsCreaturesQuiet", "FootstepsCreaturesLoud", "Impact", "SFX", "PlayerSFX", "PlayerVO",
        "ObjectNormal", "ObjectQuiet", "ObjectLoud", "Ambient",
    };

    // The master mixer object as its prefab holds it: the mixer and one preset sound source per kind of sound.
    internal static CMasterMixer MasterMixer()
    {
        var go = new GameObject("MasterMixer");
        go.SetActive(false);
        foreach (string preset in Presets)
            new GameObject("SoundSourcePreset" + preset).AddComponent<AudioSource>().transform.SetParent(go.transform);
        go.transform.Find("SoundSourcePresetImpact").GetComponent<AudioSource>().volume = 0.8f;
        var mixer = go.AddComponent<CMasterMixer>();
        mixer.m_MasterMixer = new AudioMixer();
        go.SetActive(true);
        return mixer;
    }

    [Fact]
    public void MasterVolumeSettingDrivesTheMixer()
    {
        var mixer = MasterMixer();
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
            Object.DestroyImmediate(mixer.gameObject);
            CvarAudioMasterVolume.Value = 1f;
        }
    }

    [Fact]
    public void SoundPlaysThroughItsMixerGroupAtItsPresetVolume()
    {
        var mixer = MasterMixer();
        var audio = new GameObject("Audio");
        new GameObject("DefaultEntSoundSource").AddComponent<AudioSource>().transform.SetParent(audio.transform);
        var manager = new GameObject("Systems").AddComponent<CAudioManager>();
        ((IOrderlyInitialized)manager).OIAwake();
        try
        {
            var clip = AudioClip.Create("hit", 44100, 1, 44100, false);
            AudioSource played = manager.PlaySound(clip, Vector3.zero, ESoundType.ImpactSound, 0.5f);

            Assert.True(played.isPlaying);
            Assert.Same(mixer.m_MasterMixer.FindMatchingGroups("Impacts")[0], played.outputAudioMixerGroup);
            Assert.Equal(0.4f, played.volume, 3);
            Assert.NotSame(played, manager.PlaySound(clip, Vector3.zero, ESoundType.ImpactSound));
        }
        finally
        {
            ((IOrderlyInitialized)manager).OIDestroy();
            Object.DestroyImmediate(manager.gameObject);
            Object.DestroyImmediate(audio);
            Object.DestroyImmediate(mixer.gameObject);
        }
    }

    // In the main menu the preloader's music hands over to the menu's music player once its track has ended. In the running
    // play scene the environment audio samples the biotopes around the player and plays the ambient loop of the one found
    // (the shipped biotope's) through the mixer's ambient group; then the music starts.
    [Fact]
    public void MenuMusicThenAmbientLoopOfTheBiotopesAroundThePlayerThenMusic()
    {
        Game.Tests.Starts.PlaySceneTests.PlayFromMainMenu(new string[0], () =>
        {
            AudioSource menuMusic = GameObject.Find("MusicPlayer").GetComponent<AudioSource>();
            for (int frame = 0; frame < 50 && !menuMusic.isPlaying; frame++)
                EngineLoop.Step(0.1f);

            Assert.True(menuMusic.isPlaying);
            Assert.StartsWith("Ysland ", menuMusic.clip.name);
            Assert.Null(GameObject.Find("PreloaderMusic"));
            Game.Tests.Starts.PlaySceneTests.HostNewYland();
        }, () =>
        {
            AudioSource playing = null;
            for (int frame = 0; frame < 300 && playing == null; frame++)
            {
                EngineLoop.Step(0.1f);
                playing = Object.FindObjectsOfType<CAmbientSoundSource>().SelectMany(s => s.m_AudioSources).FirstOrDefault(s => s.isPlaying);
            }

            Assert.NotNull(playing);
            Assert.Equal("Loop", playing.clip.name);
            Assert.Same(CMasterMixer.Instance.GroupAmbient, playing.outputAudioMixerGroup);
            Assert.Equal("AmbAudio_DEFAULT", playing.transform.parent.name);

            // Music starts after its first delay with a shipped day or night track, through the mixer's music group,
            // while the ambient loop keeps running (each pass sets the mixer's snapshot again).
            AudioSource music = CMusicManager.Instance.GetComponent<AudioSource>();
            CMasterMixer.Instance.ActiveSnapshot = null;
            for (int frame = 0; frame < 60 && !music.isPlaying; frame++)
                EngineLoop.Step(0.5f);

            Assert.True(music.isPlaying);
            Assert.StartsWith("Ysland ", music.clip.name);
            Assert.Same(CMasterMixer.Instance.GroupMusic, music.outputAudioMixerGroup);
            Assert.Same(CMasterMixer.Instance.SnapshotDefault, CMasterMixer.Instance.ActiveSnapshot);
        });
    }

    // A custom track is found in the user's music folder whatever the case of its extension.
    [Fact]
    public void CustomTrackWithAnUpperCaseExtensionIsFound()
    {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "music-" + System.Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(folder);
        try
        {
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "Song.MP3"), new byte[16]);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "notes.txt"), "");

            Assert.Equal("Song.MP3", System.IO.Path.GetFileName(Assert.Single(CMusicTracks.GetTracks(folder))));
        }
        finally
        {
            System.IO.Directory.Delete(folder, true);
        }
    }
}
