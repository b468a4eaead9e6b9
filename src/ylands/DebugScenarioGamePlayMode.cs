/*
 * Play mode for quick-testing a scenario from the editor. It builds a temporary play save from the
 * scenario's exact yland and can move the local player to a given start position and rotation. It
 * can restart itself or hand back to the scenario editor. Both transitions store the next starter
 * in StartUp.Starter before exiting through an empty scene.
 */
using System;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class DebugScenarioGamePlayMode : HostGamePlayMode
    {
        private Vector3 _overridePosition;
        private Vector3 _overrideEuler;
        private bool _overrideStartTransform;

        public DebugScenarioGamePlayMode(ScenarioSettings settings, Suid roleId, bool overrideStartTransform, Vector3 overrideStart, Vector3 overrideEuler) 
            : base(CreateTemporayGame(settings), new ScenarioAvatarDescriptor { RoleId = roleId }) {
            _overrideStartTransform = overrideStartTransform;
            _overridePosition = overrideStart;
            _overrideEuler = overrideEuler;
        }

        public void RestartDebug() {
            // Rebuilds from the scenario settings in the current save, reusing the role and the
            // start override.
            StartUp.Starter = new DebugScenarioGamePlayMode(_saveData.LoadScenario().LoadScenarioSettings(), 
                _avatar.RoleId, _overrideStartTransform, _overridePosition, _overrideEuler);
            CScene.Instance.ExitThroughEmptyScene();
        }

        public void EndDebug() {
            StartUp.Starter = new GameScenarioEditMode(g.Saves.GetScenarioSaveData(g.GameState.Scenario));
            CScene.Instance.ExitThroughEmptyScene();
        }

        protected override Player Starter_GetLocalPlayer(GameState state) {
            var player = base.Starter_GetLocalPlayer(state);

            // Without the flag the base class placement stands.
            if(_overrideStartTransform) {
                player._SetGlobalPosition(_overridePosition);
                player._SetGlobalRotation(_overrideEuler);
            }

            return player;
        }

        public static YlandSaveData CreateTemporayGame(ScenarioSettings scenarioSettings) {
            var temporalSaveData = g.Saves.GetScenarioSaveData(scenarioSettings);
            var scenarioWorld = temporalSaveData.LoadScenarioWorld();
            // Only scenarios bound to an exact yland can be test-played; every other data type
            // throws.
            switch(scenarioWorld.YlandDataType) {
                case ScenarioWorld.DataType.EXACT_YLAND: {
                    break;
                }
                default: {
                    throw new Exception("There is no quick testing for scenarios without specific yland.");
                }
            }

            var settings = scenarioWorld.ExactYland.LoadSettings().Clone();
            // The debug flag is set on a clone of the yland's settings, and the play save is made
            // from that clone.
            settings.mDebugSession = true;
            var saveData = CStarterScene.CreatePlaySave(temporalSaveData.LoadScenarioSettings(), ref settings);
            return saveData;
        }
    }
}
