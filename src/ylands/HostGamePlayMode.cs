using System.Collections;
using System.Linq;
using ylands.gui;
using ylands.mp;
using ylands.persistence;
using ylands.scripts;

namespace ylands
{
	/// <summary>
	/// Runs a locally hosted game from a save, with an optional preselected avatar.
	/// </summary>
	public class HostGamePlayMode : GamePlayMode
	{
		/// <summary>
		/// region the game is loaded from. Null if the game is not loaded from server
		/// </summary>
        protected YlandSaveData _saveData;
		protected ScenarioAvatarDescriptor _avatar;

		protected Server _server; 

		#region GameplayMode implementation

		public HostGamePlayMode( YlandSaveData saveData, ScenarioAvatarDescriptor avatar )
        {
            _saveData = saveData;
			_avatar = avatar;
        }

        public YlandSaveData GetSaveData()
        {
            return _saveData;
        }

		protected override IEnumerator Starter_PrepareGameStateCoro( Box<GameState> outState )
		{
			// QaUtility is told of the game start before the save is loaded.
			QaUtility.GameStart( _saveData );

			outState.value = InitializeGameState();

			// Check if we should show character selection under the loading screen
			string selrovelId = Credentials.Id;
			Player player = outState.value.World._players.Values.FirstOrDefault( x => x.SelrovelID == selrovelId );
			// Selection is only shown to a new player without a preselected avatar, where there is a
			// UI (a dedicated server has no local player); the loop waits until the callback sets one.
			if (player == null && _avatar == null && g.WithUi)
			{
				// After the change in YGUILoadingScreen I needed to wait one frame before opening the YGUICharacterSelection here. Not sure why, but if I tried to show it
				// immediately, it got closed immediately. No idea why...
				yield return null;

				ylands.mp.CharacterSelectionMessage.ShowYlandSceneLoadingCharacterSelection(
					CmdDeathReaction.GetAvailableRoles( outState.value, Suid.Empty ),
					delegate ( ScenarioAvatarDescriptor avatar )
					{
						_avatar = avatar;
					},
					null );

				// This blocks loading until the player picks a character.
				while (_avatar == null)
					yield return null;
			}
		}

		protected GameState InitializeGameState()
		{
			var state = new GameState();

			WorldData.DeserializationInfo deserInfo = new WorldData.DeserializationInfo();
			var worldData = _saveData.LoadWorld( ObjectSerializationFlags.SaveLoad, true, deserInfo );
			// A save that loaded with errors is backed up before play can change it.
			if (deserInfo.nErrors > 0)
			{
				ylands.persistence.YSaveManager.Instance.BackupGameSave(_saveData.LoadSettings());
			}

			// Don't override the last played game in mp mode
			if (GetType() == typeof(HostGamePlayMode))
			{
				CvarLastPlayedGame.Set(RecentPlayType.Play, worldData.Settings.mGuid);
			}

			// Avatars under the fixed id "GenesysPlayerCredentials" are removed before play.
			var avatars = worldData._players.Values.Where(x => x.SelrovelID == "GenesysPlayerCredentials").ToArray();
			foreach (var avatar in avatars)
				avatar.RemoveFromWorld();

			var scenarioSaveData = _saveData.LoadScenario();
			var scenarioSettings = scenarioSaveData.LoadScenarioSettings();
			var scenarioScripts = scenarioSaveData.LoadScenarioScripts();

			state.Initialize( scenarioSettings, scenarioScripts, worldData );

			// HAX: If we are hosting a server, create one.
			_server = ylands.mp.Server.Instance;

			return state;
		}

		protected override IEnumerator Starter_OnWorldEngineStartedCoro()
		{
			g.CurrentScripts.Init( g.World );
			
			// Random encounters are generated only when the world still needs them; progress shows
			// on the loading screen.
			if (RandomEncounterLoader.MustGenerateRandomEncounters(g.World))
			{
				Box<float> progress = new Box<float>( 0.0f );
				YGUILoadingScreen.SetLoadingProgressStage("loadingScreen.hidingSecrets".LocalizeBase(), () => progress.value);
				return RandomEncounterLoader.EnsureRandomEncountersGeneratedCoro( g.World, g.World.Engine, p => progress.value = p );
			}

			// Returning null means there is no extra startup work.
			return null;
		}

		protected override IEnumerator Starter_BeginSimumationCoro()
		{
			ylands.mp.GameVisibility.Instance.CurrentVisibility = g.GameState.Settings.mNetworkVisibility;

			// Time is unfrozen before the scripts start, so they run with time moving.
			FreezeTimeHelper.FreezeTime( false );

			g.CurrentScripts.Start();

			return null;
		}

		/// <summary>
		/// Reuses this account's player when one exists, otherwise creates and adds a new one.
		/// </summary>
		protected override  Player Starter_GetLocalPlayer( GameState state )
		{
			// See if we've played in this world before
			string selrovelId = Credentials.Id;
			Player player = state.World._players.Values.FirstOrDefault( x => x.SelrovelID == selrovelId );
			if (player == null)
			{
				player = PlayerSetupUtility.CreateNewPlayer( g.GameState, selrovelId, _avatar );
				player.AddToWorld( state.World, null );					
			}
			else
			{
				// Make sure the player is in a valid state
				player.IsRagdolled = false;

				UnityEngine.Vector3 position = player.GetRootEntity().Position;
				// A position or angle that is not valid is replaced by a valid start position for
				// the player's role.
				if (!position.IsValid() || !player.EulerAngles.IsValid())
				{
					UnityEngine.Vector3 orientationEuler;
					PlayerSetupUtility.GetValidStartingPosition( state.World, player.ScenarioRoleID, out position, out orientationEuler );
					player.Relocate( position + StartUp.spawnSlackSpace );
					
					player.Orientate( UnityEngine.Quaternion.Euler( orientationEuler ) );
				}

				// If player doesnt have at least movement or fixed movement effect, relocate them do not spawned on corner.
				// It will be removed when player starts moving, or actually moves (selects) another avatar
				if (!StartUp.HasStickyPosition(player))
				{
					player.Relocate( position + StartUp.spawnSlackSpace );
				}
			}

			return player;
		}

		#endregion GameplayMode implementation

	}
}
