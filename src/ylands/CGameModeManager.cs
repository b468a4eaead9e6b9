/*
 * Holds the one active game mode in a static field, reached through Proxy members that forward to
 * it, and sets flags from the mode's runtime type. SetMode installs a mode and creates a host
 * GameObject whose MonoBehaviour runs the mode's Update every frame. SetMode(null) tears all of
 * this down. A second host component carries OnGUI and is added, enabled or disabled each frame to
 * match the mode's NeedsOnGUIRender. PlayGame checks the edited scenario scripts for errors and
 * either shows them or switches between editing and debug play.
 */
using System;
using UnityEngine;
using ylands.gui;
using ylands.scripts;

namespace ylands
{
    public static class CGameModeManager
    {
        private static IGameMode m_currentGameMode = null;
        /// <summary>
        /// Null while no mode is set; SetMode is the only code here that writes it.
        /// </summary>
        public static IGameMode Mode { get { return m_currentGameMode; } }

        /// <summary>
        /// Has no state of its own: every member reads the static mode at call time, so one
        /// instance follows mode changes, but the forwarding methods dereference a null mode once
        /// it is cleared.
        /// </summary>
        public class Proxy
        {
            /// <summary>
            /// Lets callers write if (CGameModeManager.Instance), since Instance is null exactly
            /// while no mode is set.
            /// </summary>
            public static implicit operator bool(Proxy p) { return p != null; }
            /// <summary>
            /// Null when the current mode is not a GamePlayMode, so callers must check it; EditMode
            /// works the same way for GameEditMode.
            /// </summary>
            public GamePlayMode PlayMode { get { return m_currentGameMode as GamePlayMode; } }
            public GameEditMode EditMode { get { return m_currentGameMode as GameEditMode; } }
            public bool IsValidFreeCameraRaycast() => m_currentGameMode.IsValidFreeCameraRaycast();
            public float GetPlayerReachRadius() => m_currentGameMode.GetPlayerReachRadius();
            public bool HasPlayerCharacterForm() => m_currentGameMode.HasPlayerCharacterForm();
            public void OnPlayerDeath(Player player) {
                m_currentGameMode.OnPlayerDeath(player);
                // The autosave is requested only after the mode has handled the death.
                CSingleton<GameSaver>.Instance.SaveAgainAsapAsync(SaveGameCause.AutoOnDeath);
            }

            public bool IsPlayerFlying(Player player) => m_currentGameMode.IsPlayerFlying(player);
            public bool IsHangingInTheAirAlwaysPossible() => m_currentGameMode.IsHangingInTheAirAlwaysPossible();
            public float GetPlacingMaxDistSnappingObject() => m_currentGameMode.GetPlacingMaxDistSnappingObject();
            public float GetPlacingMaxDistCommonObject() => m_currentGameMode.GetPlacingMaxDistCommonObject();
            public int GetPlacingSnappingLayerMask() => m_currentGameMode.GetPlacingSnappingLayerMask();
            public bool IsCursorForced() => m_currentGameMode.IsCursorForced();
            public bool IsCameraMovementBlocked() => m_currentGameMode.IsCameraMovementBlocked();
            public Vector3 GetScreenReticlePosition() => m_currentGameMode.GetScreenReticlePosition();
            /// <summary>
            /// The reticle position is used as a viewport point, where (0.5, 0.5) is the screen
            /// centre, to build a ray from the active camera.
            /// </summary>
            public Ray GetScreenRayFromReticle() => g.CameraMgr.activeCamera.cameraComp.ViewportPointToRay(GetScreenReticlePosition());
            public void Simulate() => m_currentGameMode.Simulate();
            public bool ShowInCatalog(Item item) => m_currentGameMode.ShowInCatalog(item);
            public bool NeedsOnGUIRender => m_currentGameMode.NeedsOnGUIRender;
            public void OnEnd() => m_currentGameMode.OnEnd();
            public bool HasPlayerControlMovement() => m_currentGameMode.HasPlayerControlMovement();
        }

        static GameObject _gameModeHostObject = null;

        public static Proxy Instance { get; private set; }
        public static bool IsGameEditorMode { get; private set; }
        public static bool IsScenarioEditorMode { get; private set; }
        public static bool IsClient { get; private set; }
        /// <summary>
        /// Derived only from IsClient, so it is also true while no mode is set.
        /// </summary>
        public static bool IsMaster { get => !IsClient; }

        class GameModeUpdateHost : MonoBehaviour
        {
            public void Update()
            {
                if(m_currentGameMode == null) return;
                m_currentGameMode.Update();
                // Checked again after every update, so a change in NeedsOnGUIRender takes effect
                // from this frame on.
                ToggleOnGuiInvoke(m_currentGameMode.NeedsOnGUIRender);
            }
        }

        /// <summary>
        /// Enabling adds the OnGUI host the first time and re-enables it later. Disabling keeps the
        /// component but switches it off, so Unity stops calling its OnGUI without destroying it.
        /// </summary>
        static void ToggleOnGuiInvoke(bool enable)
        {
            if(enable)
            {
                var comp = _gameModeHostObject.AddMissingComponent<GameModeOnGUIHost>();
                comp.enabled = true;
            }
            else
            {
                var comp = _gameModeHostObject.GetComponent<GameModeOnGUIHost>();
                if(comp)
                {
                    comp.enabled = false;
                }
            }
        }

        class GameModeOnGUIHost : MonoBehaviour
        {
            private void OnGUI()
            {
                if(m_currentGameMode != null) {
                    m_currentGameMode.OnGUIRender();
                }
            }
        }

        /// <summary>
        /// Null clears the mode, destroys the host object and resets every flag. Any other mode
        /// gets a new Proxy and a new host object, and each flag comes from an independent type
        /// test on the mode.
        /// </summary>
        public static void SetMode(IGameMode mode)
        {
            if(mode == null)
            {
                m_currentGameMode = null;
                UnityEngine.Object.Destroy(_gameModeHostObject);
                _gameModeHostObject = null;
                Instance = null;
                IsClient = false;
                IsScenarioEditorMode = false;
                IsGameEditorMode = false;
                return;
            }

            Instance = new Proxy();
            m_currentGameMode = mode;
            _gameModeHostObject = new GameObject("GameModeHost");
            _gameModeHostObject.AddComponent<GameModeUpdateHost>();

            IsClient = mode is ClientGamePlayMode;
            IsScenarioEditorMode = mode is GameEditMode;
            IsGameEditorMode = mode is GameEditGameMode;
        }

        /// <summary>
        /// Common script errors win: while any exist, game-logic errors are not shown. Only with
        /// neither kind present does it switch, either starting a debug run from scenario editing
        /// or ending the current debug play session.
        /// </summary>
        public static void PlayGame()
        {
            var commonErrors = g.GameState.EditScenarioScripts.GetCommonErrors();
            var gamLogicErrors = g.GameState.EditScenarioScripts.GetGameLogicErrors();
            if (commonErrors.Length > 0)
            {
                ylands.gui.g.ShowWarning(string.Join("\n", commonErrors));
            }
            else if (gamLogicErrors.Length > 0)
            {
                ylands.gui.g.ShowWarning(
                    LanguageManager.Instance.GetTextValue("general.message.cantRunGameDueToGameLogicObjProblems")
                        + "\n" + string.Join("\n", gamLogicErrors));
            }
            else
            {
                if (g.IsScenarioEditorMode)
                {
                    Instance.EditMode.StartDebug(false, Vector3.zero, Vector3.zero);
                }
                else
                {
                    (Instance.PlayMode as DebugScenarioGamePlayMode).EndDebug();
                }

            }
        }
    }
}
