/*
 * Starts a game on the client: it waits for the server's game data message, waits for every
 * initial game state chunk, rebuilds world, scenario and settings from them, and gives the
 * resulting GameState to the Client. The local player is then found by the id carried in that
 * message.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ylands.gui;
using ylands.mp;
using ylands.scripts;

namespace ylands
{
    public class ClientGamePlayMode : GamePlayMode
    {
        private Client _client;
        private Yuid _initialPlayerId;

        protected override IEnumerator Starter_PrepareGameStateCoro(Box<GameState> outState) {
            _client = UnityEngine.Object.FindObjectOfType<Client>();

            SendingGameDataMessage gameDataNotification = null;
            // Wait for the game data message
            bool wait = true;
            while(wait)
            {
                yield return null;
                // Drains queued messages and processes each one, but stops right after the game
                // data message, so any later messages stay queued.
                while (wait && _client.Messages.Count > 0)
                {
                    var message = _client.Messages.Dequeue();
                    message.ProcessOnClient(null);
                    gameDataNotification = message as SendingGameDataMessage;
                    wait = gameDataNotification == null;
                }
            }

            CSingleton<UiLoadingOverlay>.Instance.IsLoadingSignEnabled = true;
            YlandSession.SetClientSession(gameDataNotification.SessionGuid);
            _initialPlayerId = gameDataNotification.LocalPlayerId;

            // Fraction of chunks received so far, polled by the loading screen; 3 of 12 chunks
            // gives 0.25.
            System.Func<float> GetProgress = () => (float)_client.InitialGameStateBits.Count / gameDataNotification.GameStateChunkCount;
            YGUILoadingScreen.SetLoadingProgressStage(LocalizeExt.LocalizeBase("general.message.downloadingServerData"), GetProgress);

            // collect response data
            while(_client.InitialGameStateBits.Count < gameDataNotification.GameStateChunkCount)
            {
                yield return null;
            }

            List<GameStateChunk> bits = _client.InitialGameStateBits;
            // Chunks can arrive in any order; sorting by Sequence makes the joined bytes follow
            // the sequence numbers.
            CollectionExts.SortBy(bits, (x) => x.Sequence);
            var complete = ArrayUtility.JoinArray(System.Linq.Enumerable.Select(bits, (x) => x.Data.Array));
            YlandSaveData saveData = Server.UnpackReplicatedSaveData(complete);

            // The state is published through outState before it is initialized.
            GameState gamestate = outState.value = new GameState();
            var world = saveData.LoadWorld(ObjectSerializationFlags.MpReplicate, true, null);
            var scenario = saveData.LoadScenario();
            var scenarioSettings = scenario.LoadScenarioSettings();
            var scenarioScripts = scenario.LoadScenarioScripts();
            
            gamestate.Initialize(scenarioSettings, scenarioScripts, world);

            // The Client gets the state only after Initialize has filled it.
            _client.SetGameState(gamestate);

            // Load Settings
            saveData.LoadSettings();

            g.Saves.RegisterNewSaveData(saveData);
            QaUtility.GameStart(saveData);

            ClientAwaitEntityArrival.Initialize(gamestate.World);
        }

        protected override Player Starter_GetLocalPlayer(GameState state) {
            // _initialPlayerId is set by the prepare coroutine, so this relies on that having run
            // first.
            return state.World._players[_initialPlayerId];
        }

        protected override IEnumerator Starter_OnLocalPlayerAssignedCoro() {
            CSingleton<CCameraManager>.Instance.activeCamera.ResetPos();
            // Returning null gives no coroutine work; the camera reset has already happened.
            return null;
        }
    }
}
