using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Starts game saves. Data is captured on the main thread and written on a pool thread when
    /// asked. Quicksave and periodic autosave also start here.
    /// </summary>
    internal class GameSaver : CSystemComponentBase<GameSaver>
    {
        bool _bSilentSave;
        float _lastCaptureTime;

        Coroutine _asapSaveCoro;
        Coroutine _currentSaveCoro;
        MonoBehaviour _coroHost;


        public GameSaver()
        {
        }

        /**
         * Starts a game save and returns its coroutine, or returns NULL if no save was started
         */
        public Coroutine Save(bool bCompressAndWriteOffThread, SaveGameCause cause, bool silentMode = false)
        {
            // Saves are refused on clients, in non-editor debug sessions, for the empty base world
            // in the editor, when NoSaving is set outside the editor, and while another save is
            // running.
            _bSilentSave = silentMode;
            if (g.IsClient)
            {
                return null;
            }
            if (!g.IsScenarioEditorMode && g.GameState.Settings.mDebugSession)
            {
                return null;
            }
            if (g.IsScenarioEditorMode && g.GameState.Scenario.Guid == ScenarioSettings.EmptyWorldBaseGuid)
            {
                return null;
            }
            if (!g.IsScenarioEditorMode && GameConfig.GetBool("NoSaving", false))
            {
                return null;
            }
            if (IsSaving)
            {
                return null;
            }
            // Coroutines run on the ApplicationQuit singleton set in Initialize.
            _currentSaveCoro = (_coroHost.StartCoroutine(SaveCoro(bCompressAndWriteOffThread, cause)));
            return _currentSaveCoro;
        }

        /// <summary>
        /// If the game is currently saving, this is the reference to the current saving coroutine
        /// </summary>
        public Coroutine CurrentSaveCoro => _currentSaveCoro;

        /// <summary>
        /// True if the game is currently being saved
        /// </summary>
        public bool IsSaving => _currentSaveCoro != null;

        public bool SilentSaveActive => _bSilentSave;

        private void LateUpdate()
        {
            if (!g.IsCleaningUp)
            {
                if (g.Player != null && CSingleton<CFrameInputCollector>.Instance != null &&
                    CSingleton<CFrameInputCollector>.Instance.ThisFrame.EvtDown(ActionTrigger.QUICKSAVE))
                {
                    if (IsSaving)
                    {
                        ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.warning.saveInProgress"));
                    }
                    else
                    {
                        CSingleton<GameSaver>.Instance.Save(true, SaveGameCause.Manual);
                    }
                }
            }
        }

        void Update()
        {
            // Autosave only runs when no save is running, autosave is enabled, the game is ready,
            // and the scenario editor is not open.
            if (IsSaving || !CvarbAutoSaveEnabled.Value || !g.IsGameReady || g.IsScenarioEditorMode)
            {
                return;
            }

            // The timer counts from the last capture. With the 180 second default and a capture at
            // 100 s, the next autosave starts after 280 s.
            if (_lastCaptureTime + CvarAutoSavePeriodSeconds.Value < Time.realtimeSinceStartup)
            {
                this.Save(true, SaveGameCause.PeriodicAutosave);
            }
        }

        /// <summary>
        /// Saves now, or once the current save has finished
        /// </summary>
        public void SaveAgainAsapAsync(SaveGameCause cause)
        {
            if (!IsSaving)
            {
                Save(true, cause);
                return;
            }

            // Don't restart save if pending
            if (_asapSaveCoro != null)
                return;

            _asapSaveCoro = _coroHost.StartCoroutine(SaveAgainAsapCoro(cause));
        }

        IEnumerator SaveAgainAsapCoro(SaveGameCause cause)
        {
            // Polls once per frame until the running save clears _currentSaveCoro.
            while (IsSaving)
                yield return null;

            Save(true, cause);
            _asapSaveCoro = null;
        }

        IEnumerator SaveCoro(bool bCompressAndWriteOffThread, SaveGameCause cause)
        {
            LanguageManager lng = LanguageManager.Instance;
            float saveInitTime = Time.realtimeSinceStartup;

            LocalCallbacks.OnSaveStart.Invoke(cause);
            // Capture begins only after OnSaveStart listeners have run and the frame has ended.
            yield return YieldersUtil.EndOfFrame;



            // Get the data in a thread-safe manner:
            Box<bool> bDone = Box.Create(false);
            Stopwatch sv = new Stopwatch();
            sv.Start();

            YlandSaveData saveData = null;
            ScenarioSaveData scenarioSaveData = null;
            var gamestate = g.GameState;

            ObjectWriteContext context = new ObjectWriteContext(ObjectSerializationFlags.SaveLoad, null);

            // This is game mode that doesnt need specific grab of scenario data, since they are stored in YLands data already
            // And we only need to save game settings
            if (!g.IsScenarioEditorMode || g.IsGameEditorMode)
            {
                var ylandSettings = gamestate.Settings;
                
                saveData = g.Saves.GetSaveData(ylandSettings);

                ylandSettings.mModifiedDateTime = DateTime.Now;

                // This writes gameState data to SaveData. It will not be written to disk at this point
                saveData.SerializeGameState(gamestate, context);
            }
            // Save is in scenario mode
            else if(g.IsScenarioEditorMode)
            {
                var scenario = gamestate.Scenario;
                scenarioSaveData = g.Saves.GetScenarioSaveData(scenario);

                gamestate.Settings.mModifiedDateTime = DateTime.Now;
                scenario.mModifiedDateTime = DateTime.Now;

                scenario.HasErrors = gamestate.EditScenarioScripts.HasErrors();

                // Save world state to the scenario save data
                scenarioSaveData.SerializeWorldState(gamestate, context);

                // Save scenario settings
                gamestate.EditScenarioScripts.ApplyToScenarioSettings(scenario);
                scenarioSaveData.SerializeScenarioSettings(scenario);
                
                // Save scenario scripts data
                scenarioSaveData.SerializeScenarioScripts(g.GameState.EditScenarioScripts);

                // Save genesys editor data
                scenarioSaveData.SerializeGenesysEditor(g.Editor);
            }

            // Set when capture ends, not when the write finishes, so the autosave period counts
            // from the capture.
            _lastCaptureTime = Time.realtimeSinceStartup;

            TimeSpan spanCaptureTime = sv.Elapsed;
            // Uses only the captured save data, so it can run on a pool thread while the game goes
            // on.
            System.Threading.WaitCallback f = (object dummy) =>
            {
                try
                {
                    TimeSpan compressStartTime = sv.Elapsed;

                    // Now do the writing as a separate thread, with the saved data:
                    if (!g.IsScenarioEditorMode || g.IsGameEditorMode)
                    {
                        YSaveManager.Instance.Save(saveData);
                    }
                    else
                    {
                        YSaveManager.Instance.Save(scenarioSaveData);
                    }
                    TimeSpan compressEndTime = sv.Elapsed;

                    var span1 = spanCaptureTime.TotalMilliseconds;
                    var span2 = (compressEndTime - compressStartTime).TotalMilliseconds;
                    var span3 = compressEndTime.TotalMilliseconds;
                }
                catch (Exception e)
                {
                    // I'm not sure whether exceptions here are being silently swallowed somewhere. As there's little indication that we couldn't save,
                    // make sure we printed this to the console here.
                    UnityEngine.Debug.LogError(e);
                }
                finally
                {
                    // Set even when the write throws. Otherwise the coroutine would wait forever
                    // and IsSaving would block every later save.
                    bDone.value = true;
                }
            };
            if (bCompressAndWriteOffThread)
            {
                ThreadPool.QueueUserWorkItem(f);
            }
            else
            {
                f(null);
            }

            // Waits without blocking the main thread. With the inline write, the flag is already
            // set here.
            while (!bDone.value)
            {
                yield return null;
            }

            if (g.IsScenarioEditorMode && !g.IsGameEditorMode)
            {
                var scenario = g.GameState.Scenario;

                // The save is renamed only after its data is written, and only on a manual save.
                if (cause == SaveGameCause.Manual && g.Editor.ScenarioNameHasChanged)
                {
                    g.Editor.ScenarioNameHasChanged = false;
                    YSaveManager.Instance.ModifySaveName(scenario, scenario.Name );
                }
            }

            if (!g.IsScenarioEditorMode && cause == SaveGameCause.Manual && saveData != null)
            {
                QaUtility.QuickSave(saveData);
            }

            // A throwing listener must not stop the reference being cleared below, or IsSaving
            // would stay true.
            try
            {
                LocalCallbacks.OnSaveComplete.Invoke(cause);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }

            // We are done here, clear the reference
            _currentSaveCoro = null;
        }

        protected override void Initialize()
        {
            // The first autosave waits a full period after startup.
            _lastCaptureTime = Time.realtimeSinceStartup;
            _coroHost = CSingleton<ApplicationQuit>.Instance;
        }
    }
}
