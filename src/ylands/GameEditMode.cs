/*
 * Runs the game while a game or scenario is being edited. It answers the engine's start lifecycle,
 * provides an editor player, and switches that player between a free-flying editor form and a
 * walking character form. The flag _playerControlMovement holds the active form, where true means
 * character form. SetEditorMode and SetCharacterMode each flip that flag, stash what the other
 * restores (hotbar slot, selection widget) and reconfigure the camera, GUI and player. At start,
 * the local-player step switches to editor form, waits for the free camera and then calls OnStart;
 * only after that does Update keep the player on the camera. Play-testing, re-editing and clearing
 * the world all assign the next StartUp.Starter and then leave through the empty scene.
 */
using System.Linq;
using UnityEngine;
using ylands.mp;
using ylands.persistence;
using System;
using System.Collections;
using Base.Assets;
using ylands.gui;
using ylands.scripts;

namespace ylands
{
    public abstract class GameEditMode : IGameMode
    {
        /// <summary>
        /// Remembers the last edited file as text: "G;" plus the Guid for a game, or "S;" plus the
        /// Guid for a scenario.
        /// </summary>
        public class CvarLastEditedFileGUID : CvarBase<string, CvarLastEditedFileGUID>
        {
            static CvarLastEditedFileGUID()
            {
                // Registers under the name "lastEditedFile" with an empty default.
                Setup("lastEditedFile", string.Empty, true);
            }
            
            public static void Set(bool isGame, Guid guid)
            {
                Value = ( isGame ? "G" : "S" ) + ";" + guid;
            }

            /// <summary>
            /// Reads back what Set stored; false when nothing valid is stored.
            /// </summary>
            public static bool Get(out bool isGame, out Guid guid)
            {
                // For example, "S;" followed by a valid Guid gives isGame false, that Guid, and
                // true.
                string[] parts = (Value ?? string.Empty).Split(';');
                isGame = parts[0] == "G";
                guid = Guid.Empty;
                // A value without exactly one ';', with a prefix other than G or S, or with an
                // unparsable second part yields false. In that case guid stays Guid.Empty unless
                // parsing succeeded.
                return parts.Length == 2 && (isGame || parts[0] == "S") && Guid.TryParse(parts[1], out guid);
            }
        }

        private const float MaxDistCommonObject = float.MaxValue;
        private const float MaxDistSnappingObject = float.MaxValue;

        public const float EDITOR_REACH = 1000f;
        private const float ATTRIBUTE_SET_CONSTANT = 100;

        protected ylands.scripts.GenesysEditor _editor;

        /// <summary>
        /// True while the player walks in character form and false in editor form. It starts true
        /// so that the first SetEditorMode call gets past its early return.
        /// </summary>
        private bool _playerControlMovement = true;
        /// <summary>
        /// The value -2 marks that no slot was ever saved. SetCharacterMode restores only values of
        /// -1 or more, so a saved -1 is still restored but this initial value is not.
        /// </summary>
        private int  _playerActiveHotbarSlotIndex = -1 - 1;
        /// <summary>
        /// Debounces ToogleMode to one accepted switch per 0.2 seconds.
        /// </summary>
        private UnstoppablePassiveTimer _lastTimeModeChanged;

        /// <summary>
        /// Selection widget stashed by SetCharacterMode and put back by SetEditorMode.
        /// </summary>
        private ylands.scripts.SelectionPivotWidget _lastSelectionWidget;
        /// <summary>
        /// Keeps ManualSave from running twice at once.
        /// </summary>
        private bool _manualSaveInProgress;
        /// <summary>
        /// Set at the end of OnStart; Update moves the player with the camera only after that.
        /// </summary>
        private bool _InitReady = false;

        /// <summary>
        /// Called with true on a switch to character form and false on a switch to editor form. It
        /// defaults to a no-op, so it can be invoked without a null check.
        /// </summary>
        public Action<bool> OnFormChange = isCharacterForm => { };

        protected abstract GameState Starter_GetGameState();

        public GameEditMode(ylands.scripts.GenesysEditor editor)
        {
            _editor = editor;
            _lastTimeModeChanged = new UnstoppablePassiveTimer();
        }

        /// <summary>
        /// The retrieve events fill the Box passed as data; the other events ignore data. Only
        /// Start_OnLocalPlayerAssigned returns a coroutine to wait on; every other case acts at
        /// once and returns null.
        /// </summary>
        public IEnumerator ProcessLifecycleEventCoro(GameModeLifecycleEvent evt, object data)
        {
            switch (evt)
            {
                case GameModeLifecycleEvent.Start_RetrieveGameState:
                    ((Box<GameState>)data).value = Starter_GetGameState();
                    break;

                case GameModeLifecycleEvent.Start_OnWorldEngineStarted:
                    // Editing starts with time frozen, and SetEditorMode freezes it again on each
                    // switch.
                    FreezeTimeHelper.FreezeTime(true);
                    g.CurrentScripts.Init(g.GameState.World);
                    break;

                case GameModeLifecycleEvent.Start_RetrieveLocalPlayer:
                    ((Box<Player>)data).value = GetEditorPlayer(g.GameState);
                    break;

                case GameModeLifecycleEvent.Start_OnLocalPlayerAssigned:
                    return OnLocalPlayerAssignedCoro();
                
                case GameModeLifecycleEvent.Start_BeginSimulation:
                    // Runs one energy-network pass with side effects skipped before the scripts
                    // start.
                    g.World._energySimulation.Simulate(new EnergyNetworkFlowContext(null, skipSideEffects: true));
                    g.CurrentScripts.Start();
                    break;
            }

            return null;
        }
        
        private static void MasterAcquirePlayerControl(Player player)
        {
            var server = mp.Server.Instance;
            var conn = server.GetLocalConnection();
            server.AssignPlayerCharacter(conn, player);
            conn.AssumeControl(player.BoltScript);
        }

        /// <summary>
        /// SetEditorMode asks the camera manager to toggle to the free camera. The loop then waits
        /// frame by frame until that camera is active, and only then runs OnStart.
        /// </summary>
        private IEnumerator OnLocalPlayerAssignedCoro()
        {
            SetEditorMode();

            while (!(CCameraManager.Instance.activeCamera is CCameraFree))
            {
                yield return null;
            }

            OnStart();
        }

        /// <summary>
        /// Finds the player tagged with the "GenesysPlayerCredentials" marker. If none exists, it
        /// creates one with a random avatar, an empty loadout and a valid start position raised by
        /// StartUp.spawnSlackSpace, then tags it and adds it to the world. Later calls on the same
        /// state therefore find this player instead of making another.
        /// </summary>
        protected static Player GetEditorPlayer(GameState state)
        {
            var godPlayer = state.Players.Values.FirstOrDefault(x => x.SelrovelID == "GenesysPlayerCredentials");

            if (godPlayer == null)
            {
                var player = new ScenarioAvatarDescriptor();
                PlayerSetupUtility.GenerateRandomAvatarData(out player.Character, out player.Name);

                var playerLoadout = new PlayerLoadoutPreset(EmptyArray<EntityVariantId>.Instance, 0, EmptyArray<PlayerLoadoutInventoryEntry>.Instance);

                Vector3 spawnPosition;
                Vector3 spawnRotation;
                PlayerSetupUtility.GetValidStartingPosition(state.World, player.RoleId, out spawnPosition, out spawnRotation);
                
                godPlayer = PlayerSetupUtility.CreateNewPlayer(spawnPosition + StartUp.spawnSlackSpace, spawnRotation, player.Name, state.Settings, state.Scenario, player.RoleId, player.Character, playerLoadout);
                godPlayer.SelrovelID = "GenesysPlayerCredentials";
                godPlayer.AddToWorld(g.World, null);
            }
            return godPlayer;
        }

        public GenesysEditor Editor
        {
            get { return _editor; }
        }

        public bool IsCharacterMode()
        {
            return false;
        }

        public bool IsEditorMode()
        {
            return true;
        }

        /// <summary>
        /// A call within 0.2 seconds of the last accepted one is ignored. Otherwise the form flips;
        /// for example, character form (flag true) goes to editor form.
        /// </summary>
        public void ToogleMode()
        {
            if (_lastTimeModeChanged.IsRunning() && _lastTimeModeChanged.HasExpired() == false)
            {
                return;
            }

            _lastTimeModeChanged.Start(0.2f);

            if (_playerControlMovement)
            {
                SetEditorMode();
            }
            else
            {
                SetCharacterMode();
            }
        }

        public void OnPlayerDeath(Player player)
        {          
			// Lets the player respawn at the position and facing it had at death, with no penalty
			// applied.
			player._canRespawn = true;
            player._respawnPoint = player.Position;
            player._respawnRotation = player.EulerAngles;
        }

        private void OnStart()
        {
            YGUICanvas.Instance.EditModeControlsPanel.Init();
            YGUICanvas.Instance.EditModeControlsPanel.Enable(true);
            var scenario = g.GameState.Scenario;
            // In scenario-editor mode, records the file when editing a game, or when editing a
            // scenario whose Guid differs from the empty-world base Guid.
            if (g.IsScenarioEditorMode && (g.IsGameEditorMode || scenario.Guid != ScenarioSettings.EmptyWorldBaseGuid))
            {
                var guid = g.IsGameEditorMode ? g.GameState.Settings.mGuid : scenario.Guid;
                CvarLastEditedFileGUID.Set(g.IsGameEditorMode, guid);
                CvarLastPlayedGame.Set(g.IsGameEditorMode ? RecentPlayType.EditGame : RecentPlayType.EditScenario, guid);
            }

            _editor.Start();
            _editor.SetActive(true);

            YGUIEditor.Instance.MenuBar.UpdateCurrentState();
            YGUIEditor.Instance.CatalogPanel.UpdateCurrentState();

            // From here on, Update syncs the player to the camera.
            _InitReady = true;
        }

        public void OnEnd()
        {
            // Deactivates the editor before ending it, the reverse of the Start-then-SetActive
            // order in OnStart.
            _editor.SetActive(false);
            _editor.End();
        }

        public void SetEditorMode()
        {
            // Already in editor form, so nothing runs; repeated calls leave the stashed hotbar
            // slot and widget untouched.
            if (!_playerControlMovement)
            {
                return;
            }

            _playerControlMovement = false;
            FreezeTimeHelper.FreezeTime(true);
            CMasterMixer.Instance.SetSnapshotGenesysEditing(0.5f);
            var player = g.Player;


            // The character is freed from ragdoll, machine control, mount and seat before its
            // controller is disabled further down.
            if (player.IsRagdolled)
            {
                player.RagdollToPlayer();
            }

            if (g.MachineOperatingMode.IsActive)
            {
                g.MachineOperatingMode.ReturnControlsToPlayer();
            }

            var playerMount = player.GetMount();
            if (playerMount != null)
            {
                playerMount._ForceDismountRiderLocal(player);
            }

            if (player.IsSittingOrLying())
            {
                CmdStandUp.Fire();
            }

            player._ClearAllStatusEffects();
            player.TravelSpeed = 0.0f;
            player.FacingRelativeTravelVelocity = Vector2.zero;

            // Stores the active slot for SetCharacterMode, then clears it with -1.
            _playerActiveHotbarSlotIndex = player.GetActiveHotbarSlotIndex();
            WuHotbarActiveIndexChange.Fire(player, -1);

            HideInGameGUI();
            // Restores the widget that SetCharacterMode stashed; on the first switch this is the
            // field's default.
            _editor.SelectionWidget = _lastSelectionWidget;

            CSingleton<YGUICanvas>.Instance.Editor.gameObject.SetActive(true);
            if (YGUIEditor.Instance != null)
            {
                YGUIEditor.Instance.SetCharacterMode(false);
            }

            // If the HUD was fully hidden, makes it visible so the editor panels show.
            if (CSingleton<YGUICanvas>.Instance.HUDVisState == YGUICanvas.EHUDState.NothingVisible)
            {
                CSingleton<YGUICanvas>.Instance.SetVisibility(YGUICanvas.EHUDState.HUDVisible);
            }

            if (g.CameraMgr.activeCameraType != CCameraManager.ECameraType.Free)
            {
                g.CameraMgr.ToggleFreeCamera();
            }

            CSingleton<CCameraParameters>.Instance.freeCameraOnString = false;
            player.CharacterController.enabled = false;
            CSingleton<YGUICanvas>.Instance.PlacerBaseHint.Refresh();
            CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
            CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
            CSingleton<YGUICanvas>.Instance.EditModeControlsPanel.Enable(false);

            gui.g.Tooltip.Hide();

            // Hides every child object of the player's script transform; SetCharacterMode shows
            // them again.
            foreach (Transform nextChild in g.Player.Script.transform)
            {
                nextChild.gameObject.SetActive(false);
            }

            OnFormChange(false);

            // FLYING serves as the check. The five attributes are modified by 100 only while
            // FLYING's base value is below 100 (for example 0), and are skipped whenever it is
            // already 100 or more.
            if (player.GetBaseAttributeValue(PlayerAttribute.FLYING) < ATTRIBUTE_SET_CONSTANT)
            {
                player.ModBaseAttribute(PlayerAttribute.CATALOGUE, ATTRIBUTE_SET_CONSTANT);
                player.ModBaseAttribute(PlayerAttribute.INVINCIBLE, ATTRIBUTE_SET_CONSTANT);
                player.ModBaseAttribute(PlayerAttribute.SEE_GAME_LOGIC, ATTRIBUTE_SET_CONSTANT);
                player.ModBaseAttribute(PlayerAttribute.IGNORED_BY_ANIMALS, ATTRIBUTE_SET_CONSTANT);
                player.ModBaseAttribute(PlayerAttribute.FLYING, ATTRIBUTE_SET_CONSTANT);
            }

            // Removes the handler that SetCharacterMode added, so it is attached only in character
            // form.
            g.Player.Callbacks.OnAliveStateChange -= OnAliveStateChange;

            // Turns the free camera to face the way the character faced.
            g.CameraMgr.activeCamera.SetCameraFacingAngle(g.Player.EulerAngles.y);
        }

        public void InitCameraPositionAndRotation()
        {
        }

        /// <summary>
        /// Turns off the placement, copy-paste and wiring tools, and leaves the character panel if
        /// it is open.
        /// </summary>
        private void HideInGameGUI()
        {
            g.Placer.Disable(false, true);
            g.CopyPaster.Disable();
            g.WirePutter.Disable();

            if (gui.g.CharPanel.IsActive)
            {
                gui.g.PanelManager.GoBackInPanelSuccession();
            }
        }

        private void OnAliveStateChange(bool alive)
        {
            if (!alive)
            {
            }
        }

        public void SetCharacterMode()
        {
            // Already in character form, so nothing runs.
            if (_playerControlMovement)
            {
                return;
            }
            
            // Read before the camera toggles back further down, because the active camera changes.
            // Its yaw is applied to the new camera at the end.
            Vector3 currCamEulerAngles = g.CameraMgr.activeCameraTr.eulerAngles;

            CMasterMixer.Instance.SetSnapshotDefault(0.5f);
            Player player = g.Player;

            _playerControlMovement = true;
            

            if (g.Player.IsRagdolled)
            {
                g.Player.RagdollToPlayer();
            }

            MountModule playerMount = g.Player.GetMount();
            if (playerMount != null)
            {
                playerMount._ForceDismountRiderLocal(g.Player);
            }

            // A player who is not flying but has the FLYING passive skill is put back into fly
            // mode with the flying animation.
            if (!player.IsFlying)
            {
                if(player.HasPassiveSkill( PlayerAttribute.FLYING) )
                {
                    PlayerMotor.EnterFlyModeIfRequestedAndAble(player, MovementFlag.FLY_TOGGLE);
					player.Script.Animations.UpdateFlyingAnimation( true);
                }
            }

            //fix for legs
        	player.Script.Animations.UpdateMountAnim();

            g.Placer.Disable(false, false);
            g.CopyPaster.Disable();
            g.WirePutter.Disable();

            YGUIEditor.Instance.SetCharacterMode(true);

            // Restores the slot saved by SetEditorMode; the initial -2 means none was saved, so
            // the step is skipped.
            if (_playerActiveHotbarSlotIndex >= -1)
            {
                WuHotbarActiveIndexChange.Fire(g.Player, _playerActiveHotbarSlotIndex);
            }
            if( g.CameraMgr.activeCameraType == CCameraManager.ECameraType.Free )
            {
                g.CameraMgr.ToggleFreeCamera();
            }
            CSingleton<CCameraParameters>.Instance.freeCameraOnString = true;
            gui.g.Tooltip.Hide();
            player.CharacterController.enabled = true;
            CSingleton<YGUICanvas>.Instance.EditModeControlsPanel.Enable(true);
            CSingleton<YGUICanvas>.Instance.PlacerBaseHint.Refresh();
            CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();

            foreach (Transform nextChild in g.Player.Script.transform)
            {
                nextChild.gameObject.SetActive(true);
            }
            // Stashes the current widget and hides it while walking; SetEditorMode puts it back.
            _lastSelectionWidget = _editor.SelectionWidget;
            _editor.SelectionWidget = SelectionPivotWidget.None;

            OnFormChange(true);

            g.Player.Callbacks.OnAliveStateChange += OnAliveStateChange;

            Cursor.visible = false;

            _editor.Update();
            g.CameraMgr.activeCamera.SetCameraFacingAngle(currCamEulerAngles.y);
        }

        public void Update()
        {
            // In editor form, after OnStart and outside cleanup, the player is moved to the free
            // camera's position and rotation every frame. A switch to character form therefore
            // starts where the camera was.
            if (!HasPlayerControlMovement() && !g.IsCleaningUp && _InitReady && g.Player != null)
            {
                Transform freeCamTransform = g.CameraMgr.FreeCam.m_Transform;
                g.Player._SetGlobalPosition(freeCamTransform.position, true);
                g.Player._SetGlobalRotation(freeCamTransform.eulerAngles, true);
            }

            // The editor updates every frame in both forms.
            _editor.Update();
        }

        public void OnGUIRender()
        {
            if (IsEditorMode() && !g.IsCleaningUp)
            {
                _editor.OnGUIRender();
            }
        }

        public bool NeedsOnGUIRender
        {
            get { return IsEditorMode() && !g.IsCleaningUp && _editor.NeedsOnGUIRender; }
        }

        public bool IsValidFreeCameraRaycast()
        {
            return IsEditorMode();
        }

        public float GetPlayerReachRadius()
        {
            // IsEditorMode returns true in this class, so the reach is always 1000.
            return IsEditorMode() ? EDITOR_REACH : 2.5f;
        }

        public bool HasPlayerCharacterForm()
        {
            return IsCharacterMode();
        }

        public bool IsPlayerFlying(Player player)
        {
            return player.IsFlying || IsEditorMode();
        }

        public float GetPlacingMaxDistSnappingObject()
        {
            // IsCharacterMode returns false in this class, so both placing distances are
            // float.MaxValue in either form.
            return HasPlayerCharacterForm() ? 5.5f : float.MaxValue;
        }

        public float GetPlacingMaxDistCommonObject()
        {
            return HasPlayerCharacterForm() ? 5.5f : float.MaxValue;
        }

        public int GetPlacingSnappingLayerMask()
        {
            var mask = g.Constant.LayerTerrainOrBuildingMask;
            // Terrain and building layers are always included. Static interactive objects are
            // added when object snapping is on, because HasPlayerCharacterForm is false here.
            if (!HasPlayerCharacterForm() && _editor.ObjectSnappingEnabled)
            {
                mask |= g.Constant.MaskAllStaticInteractive;
            }
            return mask;
        }

        void UpdateScenarioGuidIfNecessary()
        {
            g.GameState.Scenario.UpdateEmptyGuidIfNecessary();
        }

        public IEnumerator StartQuickDebug(Suid playerRoleId, bool fromCameraPosition, Vector3 cameraPosition=default(Vector3), Vector3 cameraOrientation=default(Vector3))
        {
            UpdateScenarioGuidIfNecessary();

            if (g.IsGameEditorMode)
            {
                PlayGame();
                yield break;
            }

            // If playerRoleId matches no role (for example Suid.Empty from StartDebug), the
            // scenario's first role is used. This reads PlayerRoles[0], so at least one role must
            // exist.
            int playerRoleIndex = Array.FindIndex(g.GameState.Scenario.PlayerRoles, x => x.Uid == playerRoleId);
            if (playerRoleIndex < 0)
            {
                playerRoleId = g.GameState.Scenario.PlayerRoles[0].Uid;
            }

            // The save is waited on before the debug mode is assigned and the scene is exited.
            yield return CSingleton<GameSaver>.Instance.Save(true, SaveGameCause.AutoOnExit, true);

            StartUp.Starter = new DebugScenarioGamePlayMode(g.GameState.Scenario, playerRoleId, fromCameraPosition, cameraPosition, cameraOrientation);
            CScene.Instance.ExitThroughEmptyScene();
        }

        public void StartDebug(bool fromCameraPosition, Vector3 cameraPosition = default(Vector3), Vector3 cameraOrientation = default(Vector3))
        {
            UpdateScenarioGuidIfNecessary();

            if (g.IsGameEditorMode)
            {
                PlayGame();
                return;
            }

            // This class is not a MonoBehaviour, so the coroutine is run on the ApplicationQuit
            // singleton.
            CSingleton<ApplicationQuit>.Instance.StartCoroutine(StartQuickDebug(Suid.Empty, fromCameraPosition, cameraPosition, cameraOrientation));
        }

        /// <summary>
        /// Hands the game's save data to a play mode and leaves through the empty scene, the same
        /// pattern the Edit overloads use.
        /// </summary>
        void PlayGame()
        {
            StartUp.Starter = new PlayEditedGameGamePlayMode(g.Saves.GetSaveData(g.GameState.Settings));
            CScene.Instance.ExitThroughEmptyScene();
        }

        public bool IsCursorForced()
        {
            return !_playerControlMovement;
        }

        public bool IsCameraMovementBlocked()
        {
            return !Keybindings.Get(ActionTrigger.EDITOR_TOGGLE_CAMERA_ROTATION).State && !_playerControlMovement;
        }

        public Vector3 GetScreenReticlePosition()
        {
            var pos = _editor.LastValidMousePosition;
            if (HasPlayerCharacterForm() || _playerControlMovement)
            {
                pos = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
            }

            float x = pos.x / Screen.width;
            float y = pos.y / Screen.height;
            return new Vector3(x, y);
        }

        public void Simulate()
        {
        }

        public bool ShowInCatalog(Item item)
        {
            return true;
        }

        public bool IsHangingInTheAirAlwaysPossible()
        {
            return true;
        }

        public bool HasPlayerControlMovement()
        {
            return _playerControlMovement;
        }

        /// <summary>
        /// Assigns a fresh game edit mode built from the game's save data, then leaves the scene.
        /// </summary>
        internal void Edit(YlandSettings ylandSettings)
        {
            StartUp.Starter = new GameEditGameMode(g.Saves.GetSaveData(ylandSettings));
            CScene.Instance.ExitThroughEmptyScene();
        }

        internal void Edit(ScenarioSettings scenarioSettings, bool newGame = false)
        {           
            // Assigns a fresh scenario edit mode built from the scenario's save data, then leaves
            // the scene; newGame is not read here.
            StartUp.Starter = new GameScenarioEditMode(g.Saves.GetScenarioSaveData(scenarioSettings));
            CScene.Instance.ExitThroughEmptyScene();
        }

        /// <summary>
        /// Coroutine; a second call made while one is running ends at once.
        /// </summary>
        internal IEnumerator ManualSave()
        {
            if (_manualSaveInProgress)
            {
                yield break;
            }

            _manualSaveInProgress = true;

            if (g.GameState.Scenario.Guid == ScenarioSettings.EmptyWorldBaseGuid) // if scenario is fresh new and not saved yet
            {
                gui.g.ShowWarning(g.LangManager.GetTextValue("editor.noNameSaveWarning", false));
                gui.g.EditorGUI.ScenarioEditPanel.Init(g.GameState.Scenario);
                gui.g.PanelManager.ShowPanel(gui.g.EditorGUI.ScenarioEditPanel);
                // Polls at each frame end until the edit panel closes, then calls
                // UpdateEmptyGuidIfNecessary on the scenario before saving.
                while (gui.g.EditorGUI.ScenarioEditPanel.IsOpen)
                {
                    yield return YieldersUtil.EndOfFrame;
                }

                g.GameState.Scenario.UpdateEmptyGuidIfNecessary();
            }
            CSingleton<GameSaver>.Instance.Save(true, SaveGameCause.Manual, false);

            // Records the edited game or scenario as the last played entry.
            if (g.IsGameEditorMode)
            {
                CvarLastPlayedGame.Set(RecentPlayType.EditGame, g.GameState.Settings.mGuid);
            }
            else
            {
                CvarLastPlayedGame.Set(RecentPlayType.EditScenario, g.GameState.Scenario.Guid);
            }

            // Cleared at the end so that a later save can run.
            _manualSaveInProgress = false;
        }

        /// <summary>
        /// Replaces the current scenario's stored world with the world from the bundled empty base
        /// asset and saves it. It then reopens the scenario in a new edit mode, which leaves the
        /// scene and loads from that save.
        /// </summary>
        internal void RemoveYland()
        {
            // Cancels any active editor tool first.
            g.Editor.ToolManager.CancelCurrentTool();

            var yandSave = SegmentedFile.FromBytes(AssetManager.Instance.Load<TextAsset>("ScenarioBases/EMPTYWORLDBASE.yland").bytes, 0);

            ScenarioSaveData scenarioSave = YSaveManager.Instance.GetScenarioSaveData(g.GameState.Scenario);

            ScenarioSaveData emptyWorldSave = new ScenarioSaveData();
            emptyWorldSave.FromImage(yandSave);
            
            scenarioSave.StoreScenarioWorld(emptyWorldSave.LoadScenarioWorld());
            YSaveManager.Instance.Save(scenarioSave);

            Edit(g.GameState.Scenario);
        }
    }
}
