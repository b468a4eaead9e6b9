/*
 * Mixes environmental ambient audio around the player by sampling terrain biotopes on a grid and
 * turning their counts into per-ambient volumes. Once the game is ready, RefreshLoop runs as a
 * coroutine: each pass picks an overriding biotope (diving, cave or height), chooses a mixer
 * snapshot, scans a 15 by 15 grid a few cells per frame, then hands the counts, most frequent
 * first, to CreateAndSetVolumes. That method reuses one CAmbientSoundSource per AmbientAudio from
 * a cache and fades out sources that were active on the previous call but not this one. The
 * override source is tracked apart and released by RefreshLoop when the override changes or ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class CEnvironmentAudioManager : CSingleton<CEnvironmentAudioManager>, IOrderlyInitialized
    {
        /// <summary>
        /// Text built by LogFoundBiotopesAndPlayedAmbs and placed at the start of the message in
        /// LogState.
        /// </summary>
        private string m_LogAmbientComposition;

        public const float GENERAL_AMB_VOLUME_FACTOR = 1f;

        // Time for transition between underwater ambient and above ground ambient
        private const float ENV_CHANGE_TRANS_TIME = 5f;

        /// <summary>
        /// Cache of one sound source per AmbientAudio, filled by GetOrCreateAudioSource; entries
        /// are added but not removed here, so biotopes sharing an ambient share one source.
        /// </summary>
        private Dictionary<AmbientAudio, CAmbientSoundSource> m_SoundSources = new Dictionary<AmbientAudio, CAmbientSoundSource>();

        /// <summary>
        /// Sources given a volume in the previous CreateAndSetVolumes call; compared against
        /// m_CurrentAmbSS to find which ones to silence.
        /// </summary>
        private List<CAmbientSoundSource> m_ActiveAmbSS = new List<CAmbientSoundSource>();
        /// <summary>
        /// Scratch list of sources set during the current call; copied into m_ActiveAmbSS at its
        /// end.
        /// </summary>
        private List<CAmbientSoundSource> m_CurrentAmbSS = new List<CAmbientSoundSource>();

        /// <summary>
        /// Source of the current overriding biotope, kept out of the two lists above so it is faded
        /// only by RefreshLoop when the override changes or ends.
        /// </summary>
        CAmbientSoundSource m_ActiveOverridingBiotopSS = null;

        /// <summary>
        /// Override from the previous pass, compared with the new one to decide whether the
        /// override source must be silenced.
        /// </summary>
        Biotope m_LastOverridingBiotope;
        // Biotope search radius from the player
        private const float BIOME_HEAR_DIST = 30f;

        // Max concurrent playing ambients, extra ambs will minimize their volume to zero even if they padd the min play vol threshold
        private const float MAX_CONCUR_PLAYING_AMBIENTS = 5;

        // Smaller value = finer collection of data
        private const float GRID_SIZE = 3f;
        // How much cols & rows data to collect (assuming square search)
        private const int GRID_CELLS_ROWS = 15;
        /// <summary>
        /// 15 cells at 3 units spacing span 42 units per side, i.e. 21 units either way from the
        /// player, 225 samples in all.
        /// </summary>
        private const int GRID_CELLS_COLS = 15;

        // Min volume to actually play an ambient
        private const float MIN_PLAY_VOLUME = 0.1f;

        // How much biome data to collect at once
        private const int ITERATIONS_PER_FRAME = 30;

        /// <summary>
        /// Runs for the whole session and ends only through StopAllCoroutines in HandleGameExit.
        /// One pass may span several frames because the grid scan yields every ITERATIONS_PER_FRAME
        /// cells.
        /// </summary>
        IEnumerator RefreshLoop()
        {
            // FindBiomeBiotopesInRadius
            Vector3 cornerPos = Vector3.zero;

            float overridePercent = 0;
            // Override biotopes are looked up once before the loop and reused on every pass.
            Biotope underWaterBio = g.DB.GetBiotope(new AssetID(34));
            Biotope cloudsBio = g.DB.GetBiotope(new AssetID(33));
            Biotope caveBio = g.DB.GetBiotope(new AssetID(40));
            Biotope overridingBiotope = null;

            // Get most prominent biotopes
            Dictionary<Biotope, int> foundBiotopes = new Dictionary<Biotope, int>();
            // Reused across passes instead of reallocating; cleared before each use.
            List<KeyValuePair<Biotope, int>> sortedBiotopes = new List<KeyValuePair<Biotope, int>>();

            while (true)
            {
                // Wait, without sampling, until a player object exists.
                if (g.Player == null || g.Player.GO.IsNull())
                {
                    yield return null;
                    continue;
                }
                Vector3 plrPos = g.Player.Transform.position;
                // Offset the corner so the player sits in the middle cell: (15 - 1) * 3 * 0.5 =
                // 21, so cells run from x - 21 to x + 21.
                cornerPos.x = plrPos.x - (GRID_CELLS_ROWS - 1) * GRID_SIZE * 0.5f;
                cornerPos.z = plrPos.z - (GRID_CELLS_COLS - 1) * GRID_SIZE * 0.5f;
                cornerPos.y = plrPos.y;
                foundBiotopes.Clear();

                int iterations = 0;

                //Override with biotype under water
                overridePercent = 0f;
                overridingBiotope = null;
                // Priority: diving overrides fully, then cave intensity, then height above
                // terrain; at most one overriding biotope is chosen per pass.
                if (g.Player.IsDiving)
                {
                    overridePercent = 1f;
                    overridingBiotope = underWaterBio;
                }
                else if (g.Player.Script.CaveDetector.PlayerCaveIntensity > 0)
                {
                    overridePercent = g.Player.Script.CaveDetector.PlayerCaveIntensity;
                    overridingBiotope = caveBio;
                }
                else
                {
                    overridePercent = GetHeightAmbOverrideFactor();
                    // A height factor of 0 means no override, so overridingBiotope stays null.
                    if (overridePercent > 0) { overridingBiotope = cloudsBio; }
                }

                // Editor modes win over the cave snapshot; the cave snapshot needs intensity above
                // 0.85, while the cave override needs only above 0.
                if (g.IsGameEditorMode || g.IsScenarioEditorMode)
                {
                    CMasterMixer.Instance.SetSnapshotGenesysEditing(0.5f);
                }
                else if (g.Player.Script.CaveDetector.PlayerCaveIntensity > 0.85f)
                {
                    CMasterMixer.Instance.SetSnapshotCave(2);
                }
                else
                {
                    CMasterMixer.Instance.SetSnapshotDefault(0.5f);
                }

                // At full override (for example diving) the grid scan is skipped and foundBiotopes
                // stays empty, so only the override ambient gets a volume.
                if (overridePercent < 1f)
                {
                    for (int row = 0; row < GRID_CELLS_ROWS; row++)
                    {
                        for (int col = 0; col < GRID_CELLS_COLS; col++)
                        {
                            Biotope b = GetCellBiotop(row, col, cornerPos);
                            // Cells whose block has no generated biome data return null and are
                            // not counted.
                            if (b != null)
                            {
                                if (foundBiotopes.ContainsKey(b))
                                {
                                    foundBiotopes[b]++;
                                }
                                else
                                {
                                    foundBiotopes.Add(b, 1);
                                }
                            }
                            iterations++;
                            // With 225 cells and 30 per frame this yields 7 times mid-scan, so
                            // together with the yield at the end of the pass the work spreads over
                            // 8 frames.
                            if (iterations % ITERATIONS_PER_FRAME == 0) { yield return null; } // next frame
                        }
                    }
                }


                sortedBiotopes.Clear();
                sortedBiotopes.AddRange(foundBiotopes);
                // Sorting by negated count puts the most frequent biotope first;
                // CreateAndSetVolumes uses the first count as the maximum.
                sortedBiotopes.SortBy(x => -x.Value);


                if (m_ActiveOverridingBiotopSS != null)
                {
                    // Silence the previous override source before CreateAndSetVolumes reassigns
                    // m_ActiveOverridingBiotopSS; otherwise the old source would keep its last
                    // volume with nothing left to reset it.
                    if (overridingBiotope != m_LastOverridingBiotope || overridingBiotope == null)
                    {
                        m_ActiveOverridingBiotopSS.SetDistVolumeFactor(0, 1f);
                        m_ActiveOverridingBiotopSS = null;
                    }
                }

                m_LastOverridingBiotope = overridingBiotope;
                // With no biotopes found and no override, the volumes set on the previous pass are
                // left as they are.
                if (foundBiotopes.Count > 0 || overridingBiotope != null)
                {
                    CreateAndSetVolumes(sortedBiotopes, overridingBiotope, overridePercent);
                }


                yield return null; //next frame
            }
        }

        private Biotope GetCellBiotop(int row, int col, Vector3 cornerPos)
        {
            // Rows step along x and columns along z; the height stays at the player's y.
            Vector3 pos = new Vector3(cornerPos.x + row * GRID_SIZE, cornerPos.y, cornerPos.z + col * GRID_SIZE);
            return GetBiotope(pos);
        }

        private Biotope GetBiotope(Vector3 position)
        {
            var tInfo = g.World.TerrainInfo;
            VectorI3 blockPos = tInfo.GetBlockFromWorldPosition(position);
            // Biome data is retrieved per terrain block; the voxel position then picks the x/z
            // column inside it for GetMainBiotope.
            PersistentBiomeData pd = PersistentBiomeData.Retrieve(blockPos, false, null);

            if (pd.IsGenerated)
            {
                VectorI3 voxelPos = tInfo.GetVoxelFromWorldPosition(position);
                int biomeID = pd.GetMainBiotope(voxelPos.x, voxelPos.z);
                return g.DB.GetBiotope(new AssetID(biomeID));
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Volumes are relative to the most frequent biotope: counts 120, 60, 10 give 1.0, 0.5 and
        /// 0.083. With overridePercent 0.4 these scale by 0.6 to 0.6, 0.3 and 0.05, and the last
        /// falls below MIN_PLAY_VOLUME and is not played.
        /// </summary>
        private void CreateAndSetVolumes(List<KeyValuePair<Biotope, int>> sortedBiotopes, Biotope overridingBiotope = null, float overridePercent = 0f)
        {
            int max = 1;
            m_CurrentAmbSS.Clear();
            // Rebuilt from scratch on each call.
            m_Ambients.Clear();
            // Get ambient sources that should be played after doing fade
            bool first = true;
            foreach (var pair in sortedBiotopes)
            {
                if (first)
                {
                    max = pair.Value;
                    first = false;
                }
                AmbientAudio ambientDef = pair.Key.AudioAmbientDef;
                int amount = pair.Value;
                float myVolume = amount / ((float)max);
                if (overridingBiotope != null) { myVolume *= 1f - overridePercent; }
                // Biotopes sharing an AudioAmbientDef add their volumes together, so the threshold
                // and clamp apply to the sum.
                if (m_Ambients.ContainsKey(ambientDef))
                {
                    m_Ambients[ambientDef] += myVolume;
                }
                else
                {
                    m_Ambients.Add(ambientDef, myVolume);
                }
                if (m_Ambients[ambientDef] >= MIN_PLAY_VOLUME)
                {
                    CAmbientSoundSource ss = GetOrCreateAudioSource(ambientDef);
                    // A summed volume can exceed 1 (for example 1.0 + 0.5), hence the clamp.
                    ss.SetDistVolumeFactor(Mathf.Clamp(m_Ambients[ambientDef], 0, 1), 1.0f);
                    m_CurrentAmbSS.Add(ss);
                }
            }
            // The override source gets overridePercent directly; it is not added to
            // m_CurrentAmbSS, so the fade-out loop below does not silence it.
            if (overridingBiotope != null)
            {
                AmbientAudio overAmbDef = overridingBiotope.AudioAmbientDef;
                m_ActiveOverridingBiotopSS = GetOrCreateAudioSource(overAmbDef);
                m_ActiveOverridingBiotopSS.SetDistVolumeFactor(overridePercent, 1.0f);
                // If a grid biotope already uses the same ambient, its summed volume stays in
                // m_Ambients and the override value is not added.
                if (!m_Ambients.ContainsKey(overAmbDef))
                {
                    m_Ambients.Add(overAmbDef, overridePercent);
                }
            }

            // Any source set on the previous call but not chosen on this call is faded to zero.
            for (int i = m_ActiveAmbSS.Count - 1; i >= 0; i--)
            {
                bool foundInH = m_CurrentAmbSS.Contains(m_ActiveAmbSS[i]);
                if (!foundInH)
                {
                    m_ActiveAmbSS[i].SetDistVolumeFactor(0, 1.0f);
                }
            }

            m_ActiveAmbSS.Clear();
            m_ActiveAmbSS.AddRange(m_CurrentAmbSS);
        }

        private Dictionary<AmbientAudio, float> m_Ambients = new Dictionary<AmbientAudio, float>();
        /// <summary>
        /// Creates a GameObject holding a CAmbientSoundSource the first time an AmbientAudio is
        /// requested, then returns the cached one.
        /// </summary>
        private CAmbientSoundSource GetOrCreateAudioSource(AmbientAudio ambAudio)
        {
            if (m_SoundSources.Count > 0 && m_SoundSources.ContainsKey(ambAudio))
            {
                return m_SoundSources[ambAudio];
            }
            var go = new GameObject();
            var ss = go.AddComponent<CAmbientSoundSource>();
            ss.Init(ambAudio);
            m_SoundSources.Add(ambAudio, ss);

            return ss;
        }

        void LogState()
        {
            // Builds the message only when the debug panel asks for ambient logging.
            if (!CDebugPanelsManager.Instance.ShouldLogAmbients) { return; }

            string logMessage = string.Empty;
            logMessage += m_LogAmbientComposition;
            foreach (var pair in m_SoundSources)
            {
                string sourceInfo = pair.Value.GetInfo();
                if (!string.IsNullOrEmpty(sourceInfo))
                {
                    logMessage += sourceInfo;
                    logMessage += "\n\n";
                }
            }
            CDebugPanelsManager.Instance.LogAmbients(logMessage);
        }

        private void LogFoundBiotopesAndPlayedAmbs(KeyValuePair<Biotope, int>[] foundBiotopes, Dictionary<AmbientAudio, float> finalizedAmbsWVolumes)
        {
            int total = 0;
            foreach (var pair in foundBiotopes)
            {
                total += pair.Value;
            }
            m_LogAmbientComposition = "BIOTOPES FOUND\n\n";
            foreach (var pair in foundBiotopes)
            {
                // Integer percent of all counted cells, truncated: 60 of 225 gives 26.
                int p = (int)((float)pair.Value / total * 100);
                m_LogAmbientComposition += pair.Key.Name + "(ambient def: " + pair.Key.AudioAmbientDef.Name + " )  " + pair.Value + "x (" + p + "%)\n";
            }

            m_LogAmbientComposition += "\n";
            m_LogAmbientComposition += "AMBIENTS PLAYING : VOLUMES \n\n";
            foreach (var pair in finalizedAmbsWVolumes)
            {
                m_LogAmbientComposition += pair.Key.Name + " vol: " + pair.Value.ToString("F2") + "\n";
            }
            m_LogAmbientComposition += "\n\n";

        }

        /// <summary>
        /// Counts cached sources whose AnySoundSourcePlays is true.
        /// </summary>
        private int GetPlayingAmbientsSounds
        {
            get
            {
                int counter = 0;
                foreach (var pair in m_SoundSources)
                {
                    if (pair.Value.AnySoundSourcePlays)
                    {
                        counter++;
                    }
                }
                return counter;
            }
        }

        /// <summary>
        /// Linear ramp between 5 and 35 units above terrain: a height of 20 gives (20 - 5) / 30 =
        /// 0.5.
        /// </summary>
        private float GetHeightAmbOverrideFactor()
        {
            float minHeight = 5f;
            float maxHeight = 35f;
            float height = GetHeightAboveTerrain(g.Player);

            if (height < minHeight) { return 0; }
            if (height >= maxHeight) { return 1; }

            return ((height - minHeight) / (maxHeight - minHeight));
        }

        public float AmbientVolumeFactor
        {
            get { return GENERAL_AMB_VOLUME_FACTOR; }
        }

        /// <summary>
        /// Averages five terrain height samples: one at the player and one 5 units away in each of
        /// the four horizontal directions.
        /// </summary>
        private static float GetHeightAboveTerrain(Player player)
        {
            var wEng = player.World.Engine;
            var plPos = player.Position;
            float raySpace = 5; // dist between 4 posisitions
            float fourRaysSpace = raySpace;
            float h = TerrainUtil.GetCurrentHeight(wEng, plPos, fourRaysSpace);
            h += TerrainUtil.GetCurrentHeight(wEng, plPos + Vector3.right * raySpace, fourRaysSpace);
            h += TerrainUtil.GetCurrentHeight(wEng, plPos + Vector3.left * raySpace, fourRaysSpace);
            h += TerrainUtil.GetCurrentHeight(wEng, plPos + Vector3.back * raySpace, fourRaysSpace);
            h += TerrainUtil.GetCurrentHeight(wEng, plPos + Vector3.forward * raySpace, fourRaysSpace);
            return h / 5f;
        }

        /// <summary>
        /// Registers the singleton and subscribes to game lifecycle events; OIDestroy undoes both.
        /// </summary>
        void IOrderlyInitialized.OIAwake()
        {
            SingletonInit(this, true);

            GameObject goAudio = GameObject.Find("Audio");
            if (goAudio == null)
            {
                goAudio = new GameObject("Audio");
            }

            foreach (var amb in g.DB.AmbientAudios)
            {
                var clips = amb.AudioLoopDay.Clips;
                clips = amb.AudioLoopEvening.Clips;
                clips = amb.AudioLoopMorning.Clips;
                clips = amb.AudioLoopNight.Clips;
            }

            g.OnGameReady += HandleOnGameReady;
            g.OnCleanupStart += HandleGameExit;
        }

        void IOrderlyInitialized.OIDestroy()
        {
            g.OnGameReady -= HandleOnGameReady;
            g.OnCleanupStart -= HandleGameExit;

            SingletonDestroy();
        }

        /// <summary>
        /// The refresh loop starts only after the game-ready event, not at awake.
        /// </summary>
        private void HandleOnGameReady()
        {
            StartCoroutine(RefreshLoop());
        }

        /// <summary>
        /// Stops RefreshLoop along with any other coroutine running on this component.
        /// </summary>
        void HandleGameExit()
        {
            StopAllCoroutines();
        }
    }
}
