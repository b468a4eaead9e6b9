/*
 * Owns the game's central AudioMixer. Awake resolves the named mixer groups, snapshots and child
 * AudioSource presets once, and other code reads them back through read-only properties. The
 * master, SFX and music volume cvars are each mapped from a 0–1 value onto the decibel range
 * between LowestVolDB and the level that exposed parameter had in the mixer asset; that level is
 * captured once into static fields before the first write. Snapshot changes go through the
 * SetSnapshot methods, which track the active snapshot so that a transition already underway is
 * not restarted. GetSoundTypeForWeight picks quiet, normal or loud sound variants from a weight,
 * and the GetASTemplate methods pick the matching preset by a -1/0/1 index.
 */
namespace ylands
{
    using System;
    using UnityEngine;
    using UnityEngine.Audio;

    /// <summary>
    /// Singleton instance; OnDestroy resets Instance to null before calling SingletonDestroy.
    /// </summary>
    public class CMasterMixer : CSingleton<CMasterMixer>
    {
        public const bool LOG_IMPACTS = true;
        /// <summary>
        /// These hold the dB levels that the MasterVol, SFXVol and MusicVol exposed parameters have
        /// in the mixer asset, read once. They are the top of every volume mapping, including the
        /// one in CMusicManager's Volume setter.
        /// </summary>
        public static float MaxGroupVolumeMaster;
        public static float MaxGroupVolumeSFX;
        public static float MaxGroupVolumeMusic;
        [Header("NOT TO BE EDITED")]
        public AudioMixer m_MasterMixer;
        private AudioMixerGroup m_GroupSFX;
        private AudioMixerGroup m_GroupGUI;
        private AudioMixerGroup m_GroupFootsteps;
        private AudioMixerGroup m_GroupFootstepsPlayer;
        private AudioMixerGroup m_GroupFootstepsCreatures;
        private AudioMixerGroup m_GroupCreatures;
        private AudioMixerGroup m_GroupAmbient;
        private AudioMixerGroup m_GroupImpact;
        private AudioMixerGroup m_GroupPlayer;
        private AudioMixerGroup m_GroupPlayerVO;
        private AudioMixerGroup m_GroupPlayerSFX;
        private AudioMixerGroup m_GroupObject;
        private AudioMixerGroup m_GroupObjectFall;
        private AudioMixerGroup m_GroupPlayerMusic;
        private AudioMixerSnapshot m_SnapshotDefault;
        private AudioMixerSnapshot m_SnapshotGenesysEditing;
        private AudioMixerSnapshot m_SnapshotCave;
        /// <summary>
        /// This is the last snapshot requested through this class. Only the SetSnapshot methods and
        /// the ActiveSnapshot setter change it, so a TransitionTo called on a snapshot from
        /// elsewhere is not reflected here.
        /// </summary>
        private AudioMixerSnapshot m_CurrentSnapShot;
        /// <summary>
        /// Raised at the end of Awake, after every group, preset and snapshot is assigned. Starting
        /// from an empty delegate lets it be invoked when nothing has subscribed.
        /// </summary>
        public static Action OnMasterMixerInited = delegate {};
        [Header("GUI sounds and volume multpliers"), Space(10f)]
        public AudioClip m_GUIButtonBasicClick;
        public AudioClip m_GUIButtonBasicSelected;
        public AudioClip m_GUISliderDragClick;
        public AudioClip m_GUIInventoryOpen;
        public AudioClip m_GUIInventoryClose;
        public AudioClip m_GUIEquipChanged;
        public AudioClip m_HotbarSlotChange;
        public AudioClip m_ItemCrafted;
        public AudioClip m_PanelOpened;
        public AudioClip m_WarningShown;
        public AudioClip m_ItemAdded;
        public AudioClip m_ItemRemoved;
        public AudioClip m_ItemDragStart;
        public AudioClip m_ItemDragEnd;
        /// <summary>
        /// These are AudioSource presets found among this object's children in Awake. Callers read
        /// them through the ASTemplate properties and the GetASTemplate methods.
        /// </summary>
        private AudioSource m_AudioSourceTemplateFootstepsPlr;
        private AudioSource m_AudioSourceTemplateImpact;
        private AudioSource m_AudioSourceTemplateGenSFX;
        private AudioSource m_AudioSourceTemplatePlayerSFX;
        private AudioSource m_AudioSourceTemplatePlayerVO;
        private AudioSource m_AudioSourceTemplateAmbient;
        private AudioSource m_AudioSourceTemplateObjectNormal;
        private AudioSource m_AudioSourceTemplateObjectQuiet;
        private AudioSource m_AudioSourceTemplateObjectLoud;
        private AudioSource m_AudioSourceTemplateCreaturesNormal;
        private AudioSource m_AudioSourceTemplateCreaturesQuiet;
        private AudioSource m_AudioSourceTemplateCreaturesLoud;
        private AudioSource m_AudioSourceTemplateFootstepsCreaturesNormal;
        private AudioSource m_AudioSourceTemplateFootstepsCreaturesQuiet;
        private AudioSource m_AudioSourceTemplateFootstepsCreaturesLoud;
        /// <summary>
        /// The flag is static, so the mixer maxima are read only once for the lifetime of the
        /// static field. A recreated singleton reuses the values captured by the first one instead
        /// of reading the mixer again.
        /// </summary>
        private static bool MaxGroupVolumesSet = false;
        [Space(10f), Header("Max mixer group volumes in dB")]
        public float LowestVolDB = -60f;
        /// <summary>
        /// Volume values paired by name with the GUI clips above.
        /// </summary>
        public float m_GUIButtonBasicClickVol = 0.1f;
        public float m_GUIButtonBasicSelectedVol = 0.1f;
        public float m_GUISliderDragClickVol = 0.05f;
        public float m_GUIInventoryOpenVol = 1f;
        public float m_GUIInventoryCloseVol = 1f;
        public float m_GUIEquipChangedVol = 0.3f;
        public float m_HotbarSlotChangeVol = 0.25f;
        public float m_ItemCraftedVol = 1f;
        public float m_PanelOpenedVol = 0.1f;
        public float m_WarningShownVol = 0.2f;
        public float m_ItemAddedVol = 0.12f;
        public float m_ItemRemovedVol = 0.08f;
        public float m_ItemDragStartVol = 0.08f;
        public float m_ItemDragEndVol = 0.05f;

        /// <summary>
        /// A master volume of exactly 0 is handled separately and silences the mixer; any other
        /// value goes through the logarithmic mapping.
        /// </summary>
        private void OnMasterVolumeChanged()
        {
            // Called first so that the maxima are captured from the mixer before the SetFloat
            // below overwrites the parameter.
            this.EnsureInitMaxGroupVolumesSet();
            if (CvarAudioMasterVolume.Value == 0f)
            {
                this.DisableAudio();
            }
            else
            {
                this.EnsureInitMaxGroupVolumesSet();
                // A value v becomes t = log10((10v+1)·0.9), and Lerp clamps t to 0–1. With a -60
                // dB floor and a 0 dB maximum: v=1 gives t≈0.996 (about -0.3 dB), v=0.65 gives
                // t≈0.829 (about -10.2 dB), and v=0.1 gives t≈0.255 (about -44.7 dB). Any v below
                // about 0.011 makes t negative, so it clamps to the floor.
                this.MasterMixer.SetFloat("MasterVol", Mathf.Lerp(this.LowestVolDB, MaxGroupVolumeMaster, Mathf.Log10(((CvarAudioMasterVolume.Value * 10f) + 1f) * 0.9f)));
            }
        }

        private void OnSFXVolumeChanged()
        {
            this.EnsureInitMaxGroupVolumesSet();
            // Unlike master, an SFX value of 0 is not special-cased. t goes negative, Lerp clamps
            // it to 0, and the group sits at LowestVolDB instead of -80 dB.
            this.MasterMixer.SetFloat("SFXVol", Mathf.Lerp(this.LowestVolDB, MaxGroupVolumeSFX, Mathf.Log10(((CvarAudioSfxVolume.Value * 10f) + 1f) * 0.9f)));
        }

        private void OnMusicVolumeChanged()
        {
            this.EnsureInitMaxGroupVolumesSet();
            // CMusicManager's Volume setter listens to the same cvar and writes the same MusicVol
            // parameter. For non-zero values both produce the same level, but for 0 it writes -80
            // dB, so the result then depends on which listener runs last.
            this.MasterMixer.SetFloat("MusicVol", Mathf.Lerp(this.LowestVolDB, MaxGroupVolumeMusic, Mathf.Log10(((CvarAudioMusicVolume.Value * 10f) + 1f) * 0.9f)));
        }

        private void Awake()
        {
            // The volume listeners are registered before the groups are looked up. Each handler
            // calls EnsureInitMaxGroupVolumesSet itself, so the maxima are captured by whichever
            // handler runs first.
            base.SingletonInit(this, true, true);
            CvarAudioMasterVolume.AddAndExecuteChangeListener(new Action(this.OnMasterVolumeChanged));
            CvarAudioSfxVolume.AddAndExecuteChangeListener(new Action(this.OnSFXVolumeChanged));
            CvarAudioMusicVolume.AddAndExecuteChangeListener(new Action(this.OnMusicVolumeChanged));
            // Each preset must be a named child of this object. A missing child makes FindChild
            // return null, GetComponent then throws, and the rest of Awake does not run.
            this.m_AudioSourceTemplateCreaturesNormal = this.transform.FindChild("SoundSourcePresetCreaturesNormal").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateCreaturesQuiet = this.transform.FindChild("SoundSourcePresetCreaturesQuiet").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateCreaturesLoud = this.transform.FindChild("SoundSourcePresetCreaturesLoud").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateFootstepsPlr = this.transform.FindChild("SoundSourcePresetFootstepsPlayer").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateFootstepsCreaturesNormal = this.transform.FindChild("SoundSourcePresetFootstepsCreaturesNormal").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateFootstepsCreaturesQuiet = this.transform.FindChild("SoundSourcePresetFootstepsCreaturesQuiet").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateFootstepsCreaturesLoud = this.transform.FindChild("SoundSourcePresetFootstepsCreaturesLoud").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateImpact = this.transform.FindChild("SoundSourcePresetImpact").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateGenSFX = this.transform.FindChild("SoundSourcePresetSFX").GetComponent<AudioSource>();
            this.m_AudioSourceTemplatePlayerSFX = this.transform.FindChild("SoundSourcePresetPlayerSFX").GetComponent<AudioSource>();
            this.m_AudioSourceTemplatePlayerVO = this.transform.FindChild("SoundSourcePresetPlayerVO").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateObjectNormal = this.transform.FindChild("SoundSourcePresetObjectNormal").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateObjectQuiet = this.transform.FindChild("SoundSourcePresetObjectQuiet").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateObjectLoud = this.transform.FindChild("SoundSourcePresetObjectLoud").GetComponent<AudioSource>();
            this.m_AudioSourceTemplateAmbient = this.transform.FindChild("SoundSourcePresetAmbient").GetComponent<AudioSource>();
            // FindMatchingGroups matches against mixer group paths and can return several groups,
            // so the first match is taken here. An empty result throws IndexOutOfRangeException
            // and aborts Awake.
            this.m_GroupImpact = this.m_MasterMixer.FindMatchingGroups("Impacts")[0];
            this.m_GroupSFX = this.m_MasterMixer.FindMatchingGroups("SFX")[0];
            this.m_GroupGUI = this.m_MasterMixer.FindMatchingGroups("GUI")[0];
            this.m_GroupFootsteps = this.m_MasterMixer.FindMatchingGroups("SFX/Footsteps")[0];
            this.m_GroupFootstepsPlayer = this.m_MasterMixer.FindMatchingGroups("Player Footsteps")[0];
            this.m_GroupFootstepsCreatures = this.m_MasterMixer.FindMatchingGroups("Creatures Footsteps")[0];
            this.m_GroupCreatures = this.m_MasterMixer.FindMatchingGroups("SFX/Creatures")[0];
            this.m_GroupAmbient = this.m_MasterMixer.FindMatchingGroups("SFX/Ambient")[0];
            this.m_GroupPlayerVO = this.m_MasterMixer.FindMatchingGroups("Player VO")[0];
            this.m_GroupPlayerSFX = this.m_MasterMixer.FindMatchingGroups("Player SFX")[0];
            this.m_GroupPlayerMusic = this.m_MasterMixer.FindMatchingGroups("Music")[0];
            this.m_GroupObject = this.m_MasterMixer.FindMatchingGroups("Objects")[0];
            this.m_GroupObjectFall = this.m_MasterMixer.FindMatchingGroups("Objects/Fall")[0];
            // A search for Player can also return Player VO, Player SFX and Player Footsteps. The
            // loop therefore takes the first group whose name contains none of VO, SFX or Foot; if
            // no group qualifies, m_GroupPlayer stays null.
            foreach (AudioMixerGroup group in this.m_MasterMixer.FindMatchingGroups("Player"))
            {
                if ((!group.name.Contains("VO") && !group.name.Contains("SFX")) && !group.name.Contains("Foot"))
                {
                    this.m_GroupPlayer = group;
                    break;
                }
            }
            // FindSnapshot returns null for an unknown name, so a missing snapshot only shows up
            // when it is later transitioned to.
            this.m_SnapshotDefault = this.m_MasterMixer.FindSnapshot("Game Default");
            this.m_SnapshotGenesysEditing = this.m_MasterMixer.FindSnapshot("GenesysEditing");
            this.m_SnapshotCave = this.m_MasterMixer.FindSnapshot("Cave");
            // The default snapshot is marked active before the instant transition below. As a
            // result, SetSnapshotDefault does nothing until another snapshot has been chosen.
            this.m_CurrentSnapShot = this.m_SnapshotDefault;
            this.EnsureInitMaxGroupVolumesSet();
            // Subscribers run after all lookups are done, but before the default snapshot is
            // applied.
            OnMasterMixerInited();
            // A zero-duration transition applies the default snapshot immediately.
            this.SnapshotDefault.TransitionTo(0f);
        }

        /// <summary>
        /// Reads the current MasterVol, SFXVol and MusicVol values as the maxima, on the first call
        /// only. The flag is set before the reads, so a GetFloat that fails is not retried.
        /// </summary>
        private void EnsureInitMaxGroupVolumesSet()
        {
            if (!MaxGroupVolumesSet)
            {
                MaxGroupVolumesSet = true;
                this.m_MasterMixer.GetFloat("MasterVol", out MaxGroupVolumeMaster);
                this.m_MasterMixer.GetFloat("SFXVol", out MaxGroupVolumeSFX);
                this.m_MasterMixer.GetFloat("MusicVol", out MaxGroupVolumeMusic);
            }
        }

        private void Start()
        {
            // Re-applies the master level from the cvar, using the same mapping as
            // OnMasterVolumeChanged. It relies on Awake having already captured
            // MaxGroupVolumeMaster.
            if (CvarAudioMasterVolume.Value == 0f)
            {
                this.DisableAudio();
            }
            else
            {
                this.MasterMixer.SetFloat("MasterVol", Mathf.Lerp(this.LowestVolDB, MaxGroupVolumeMaster, Mathf.Log10(((CvarAudioMasterVolume.Value * 10f) + 1f) * 0.9f)));
            }
        }

        private void OnDestroy()
        {
            // The listeners are removed using newly created delegates. Removal still matches the
            // registered handlers because delegates compare equal by target and method.
            CSingleton<CMasterMixer>.Instance = null;
            base.SingletonDestroy();
            CvarAudioMasterVolume.ChangeListener -= new Action(this.OnMasterVolumeChanged);
            CvarAudioSfxVolume.ChangeListener -= new Action(this.OnSFXVolumeChanged);
            CvarAudioMusicVolume.ChangeListener -= new Action(this.OnMusicVolumeChanged);
        }

        public void DisableAudio()
        {
            // -80 dB is the bottom of the AudioMixer volume range and serves as silence here,
            // below LowestVolDB. The next non-zero master value overwrites it.
            this.m_MasterMixer.SetFloat("MasterVol", -80f);
        }

        public AudioMixer MasterMixer
        {
            get
            {
                return this.m_MasterMixer;
            }
        }

        public AudioMixerGroup GroupSFX
        {
            get
            {
                return this.m_GroupSFX;
            }
        }

        public AudioMixerGroup GroupGUI
        {
            get
            {
                return this.m_GroupGUI;
            }
        }

        public AudioMixerGroup GroupFootsteps
        {
            get
            {
                return this.m_GroupFootsteps;
            }
        }

        public AudioMixerGroup GroupFootstepsPlayer
        {
            get
            {
                return this.m_GroupFootstepsPlayer;
            }
        }

        public AudioMixerGroup GroupFootstepsCreatures
        {
            get
            {
                return this.m_GroupFootstepsCreatures;
            }
        }

        public AudioMixerGroup GroupCreatures
        {
            get
            {
                return this.m_GroupCreatures;
            }
        }

        public AudioMixerGroup GroupAmbient
        {
            get
            {
                return this.m_GroupAmbient;
            }
        }

        public AudioMixerGroup GroupImpact
        {
            get
            {
                return this.m_GroupImpact;
            }
        }

        public AudioMixerGroup GroupPlayerVO
        {
            get
            {
                return this.m_GroupPlayerVO;
            }
        }

        public AudioMixerGroup GroupPlayerSFX
        {
            get
            {
                return this.m_GroupPlayerSFX;
            }
        }

        public AudioMixerGroup GroupMusic
        {
            get
            {
                return this.m_GroupPlayerMusic;
            }
        }

        public AudioMixerGroup GroupObject
        {
            get
            {
                return this.m_GroupObject;
            }
        }

        public AudioMixerGroup GroupObjectFall
        {
            get
            {
                return this.m_GroupObjectFall;
            }
        }

        /// <summary>
        /// Null when no Player group passes the name filter in Awake.
        /// </summary>
        public AudioMixerGroup GroupPlayer
        {
            get
            {
                return this.m_GroupPlayer;
            }
        }

        public AudioMixerSnapshot SnapshotDefault
        {
            get
            {
                return this.m_SnapshotDefault;
            }
        }

        public AudioMixerSnapshot SnapshotEditor
        {
            get
            {
                return this.m_SnapshotGenesysEditing;
            }
        }

        public AudioMixerSnapshot SnapshotCave
        {
            get
            {
                return this.m_SnapshotCave;
            }
        }

        public void SetSnapshotGenesysEditing(float duration = 0.5f)
        {
            // The transition is skipped when this snapshot is already tracked as active, so
            // repeated calls do not restart it. The tracked value changes at once, even though the
            // blend takes duration seconds.
            if (this.ActiveSnapshot != this.m_SnapshotGenesysEditing)
            {
                this.ActiveSnapshot = this.m_SnapshotGenesysEditing;
                this.m_SnapshotGenesysEditing.TransitionTo(duration);
            }
        }

        public void SetSnapshotDefault(float duration = 0.5f)
        {
            // Uses the same guard as the editing snapshot. Here TransitionTo runs before the
            // tracking assignment, which gives the same outcome.
            if (this.ActiveSnapshot != this.m_SnapshotDefault)
            {
                this.m_SnapshotDefault.TransitionTo(duration);
                this.ActiveSnapshot = this.m_SnapshotDefault;
            }
        }

        public void SetSnapshotCave(float duration = 2f)
        {
            // The cave snapshot blends in over 2 s by default, slower than the 0.5 s default of
            // the other two.
            if (this.ActiveSnapshot != this.m_SnapshotCave)
            {
                this.m_SnapshotCave.TransitionTo(duration);
                this.ActiveSnapshot = this.m_SnapshotCave;
            }
        }

        /// <summary>
        /// A weight strictly between 0 and 10 gives loudness -1, and a weight above 100 gives +1.
        /// Zero, negative weights and weights from 10 to 100 stay at 0. For example, ObjectSound
        /// with weight 5 becomes ObjectSoundQuiet, with weight 150 becomes ObjectSoundLoud, and
        /// with exactly 100 stays ObjectSound.
        /// </summary>
        public static ESoundType GetSoundTypeForWeight(ESoundType soundType, float weight)
        {
            int loudness = 0;
            if ((weight > 0f) && (weight < 10f))
            {
                loudness = -1;
            }
            else if (weight > 100f)
            {
                loudness = 1;
            }
            // Only the three base types are remapped. Every other type, including variants that
            // are already quiet or loud, is returned unchanged.
            switch (soundType)
            {
                case ESoundType.ObjectSound:
                    if (loudness != -1)
                    {
                        if (loudness == 1)
                        {
                            return ESoundType.ObjectSoundLoud;
                        }
                        return soundType;
                    }
                    return ESoundType.ObjectSoundQuiet;

                case ESoundType.CreatureSound:
                    if (loudness != -1)
                    {
                        if (loudness == 1)
                        {
                            return ESoundType.CreatureSoundLoud;
                        }
                        return soundType;
                    }
                    return ESoundType.CreatureSoundQuiet;

                case ESoundType.StepSoundCreature:
                    if (loudness != -1)
                    {
                        if (loudness == 1)
                        {
                            return ESoundType.StepSoundCreatureLoud;
                        }
                        return soundType;
                    }
                    return ESoundType.StepSoundCreatureQuiet;
            }
            return soundType;
        }

        /// <summary>
        /// An index of -1 selects the quiet preset and 1 the loud one. Any other index, not only 0,
        /// falls back to normal, which matches the -1/0/1 loudness scale used by
        /// GetSoundTypeForWeight.
        /// </summary>
        public AudioSource GetASTemplateCreatures(int volIdx = 0)
        {
            switch (volIdx)
            {
                case -1:
                    return this.m_AudioSourceTemplateCreaturesQuiet;

                case 1:
                    return this.m_AudioSourceTemplateCreaturesLoud;
            }
            return this.m_AudioSourceTemplateCreaturesNormal;
        }

        /// <summary>
        /// Same -1/0/1 selection, over the creature footstep presets.
        /// </summary>
        public AudioSource GetASTemplateCreatureFootsteps(int volIdx = 0)
        {
            switch (volIdx)
            {
                case -1:
                    return this.m_AudioSourceTemplateFootstepsCreaturesQuiet;

                case 1:
                    return this.m_AudioSourceTemplateFootstepsCreaturesLoud;
            }
            return this.m_AudioSourceTemplateFootstepsCreaturesNormal;
        }

        /// <summary>
        /// Same -1/0/1 selection, over the object presets.
        /// </summary>
        public AudioSource GetASTemplateObject(int volIdx = 0)
        {
            switch (volIdx)
            {
                case -1:
                    return this.m_AudioSourceTemplateObjectQuiet;

                case 1:
                    return this.m_AudioSourceTemplateObjectLoud;
            }
            return this.m_AudioSourceTemplateObjectNormal;
        }

        /// <summary>
        /// Logs only when running inside the Unity editor; kit.Name is read only in that case.
        /// </summary>
        public static void DebugLogKitUsed(ArtKit kit)
        {
            if (Application.isEditor)
            {
                Debug.Log("PLAYING ARTKIT " + kit.Name);
            }
        }

        // Properties
        public AudioSource ASTemplateCreatures
        {
            get
            {
                return this.m_AudioSourceTemplateCreaturesNormal;
            }
        }

        public AudioSource ASTemplateCreaturesQuiet
        {
            get
            {
                return this.m_AudioSourceTemplateCreaturesQuiet;
            }
        }

        public AudioSource ASTemplateCreaturesLoud
        {
            get
            {
                return this.m_AudioSourceTemplateCreaturesLoud;
            }
        }

        public AudioSource ASTemplateFootstepsCreatures
        {
            get
            {
                return this.m_AudioSourceTemplateFootstepsCreaturesNormal;
            }
        }

        public AudioSource ASTemplateFootstepsCreaturesQuiet
        {
            get
            {
                return this.m_AudioSourceTemplateFootstepsCreaturesQuiet;
            }
        }

        public AudioSource ASTemplateFootstepsCreaturesLoud
        {
            get
            {
                return this.m_AudioSourceTemplateFootstepsCreaturesLoud;
            }
        }

        public AudioSource ASTemplateFootstepsPlayer
        {
            get
            {
                return this.m_AudioSourceTemplateFootstepsPlr;
            }
        }

        public AudioSource ASTemplateImpact
        {
            get
            {
                return this.m_AudioSourceTemplateImpact;
            }
        }

        public AudioSource ASTemplateGenFX
        {
            get
            {
                return this.m_AudioSourceTemplateGenSFX;
            }
        }

        public AudioSource ASTemplatePlayerSFX
        {
            get
            {
                return this.m_AudioSourceTemplatePlayerSFX;
            }
        }

        public AudioSource ASTemplatePlayerVO
        {
            get
            {
                return this.m_AudioSourceTemplatePlayerVO;
            }
        }

        public AudioSource ASTemplateObject
        {
            get
            {
                return this.m_AudioSourceTemplateObjectNormal;
            }
        }

        public AudioSource ASTemplateObjectQuiet
        {
            get
            {
                return this.m_AudioSourceTemplateObjectQuiet;
            }
        }

        public AudioSource ASTemplateObjectLoud
        {
            get
            {
                return this.m_AudioSourceTemplateObjectLoud;
            }
        }

        public AudioSource ASTemplateAmbient
        {
            get
            {
                return this.m_AudioSourceTemplateAmbient;
            }
        }

        /// <summary>
        /// Setting this only changes the tracked value and starts no transition. A snapshot set
        /// here without a TransitionTo call will then be skipped by its SetSnapshot guard.
        /// </summary>
        public AudioMixerSnapshot ActiveSnapshot
        {
            get
            {
                return this.m_CurrentSnapShot;
            }
            set
            {
                this.m_CurrentSnapShot = value;
            }
        }

        /// <summary>
        /// Has one entry for each group property above except GroupObjectFall.
        /// </summary>
        public enum AudioGroup
        {
            SFX,
            GUI,
            Footsteps,
            FootstepsPlayer,
            FootstepsCreatures,
            Creatures,
            Ambient,
            Impact,
            Object,
            Player,
            PlayerVO,
            PlayerSFX,
            Music
        }
    }
}
