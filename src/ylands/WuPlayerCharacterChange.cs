using UnityEngine;
using System.Collections;

using ylands.gui;

namespace ylands
{
	// Assign a new character blue print  to a given player. This fires on the server side, and makes the client load up a new character automatically.
	public class WuPlayerCharacterChange : WorldUpdate
	{
		public Player Character;
		public Yuid _characterId;

		mp.ServerToClientConnection _target;

		public static void Fire(mp.ServerToClientConnection connection, Player newCharacter)
		{
			// The server assigns the character at once. Control and the client message wait until
			// the load state sync finishes.
			mp.Server.Instance.AssignPlayerCharacter(connection, newCharacter);

			System.Action onSyncComplete = ()=>{
				var wu = new WuPlayerCharacterChange() {
					Character = newCharacter,
					_target = connection,
					_characterId = newCharacter.Uid
				};
				mp.Server.AssignCharacterControl(connection);
				Dispatch(wu);
			};
			WuSynchronizeLoadState.Fire(connection, onSyncComplete, null);
		}

		private static void Apply(ClientGameState localState, Player newCharacter)
		{
			YlandSceneCoroutineHost h = CSingleton<YlandSceneCoroutineHost>.Instance;
			h.StartCoroutine(WaitForLocalCharacterChangeCoro(h, localState, newCharacter));
		}

		private static IEnumerator WaitForLocalCharacterChangeCoro(MonoBehaviour coroHost, ClientGameState localState, Player newCharacter)
		{
			var YGUILoadingScreenInst = CSingleton<YGUILoadingScreen>.Instance;

			// ensure loading screen is up in case it was faded out (when spawning at a new anchor)
			YGUILoadingScreenInst.OnLoadingStateChange(true); //we're supposed to subscribe to this somewhere, but we didn't. So we just call on demand here.
			// The local player switches only after the avatar has spawned. The loading screen
			// stays up until then.
			yield return coroHost.StartCoroutine(mp.AvatarSpawnRequest.AwaitLocalCharacterSpawnCoro(newCharacter));
			localState.ChangeLocalPlayer(newCharacter);

			YGUILoadingScreenInst.OnLoadingStateChange(false);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(_characterId);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    _characterId = new Yuid(d.ReadUInt());
		}

		public override void NotifyLocalListeners(ClientGameState state) {
			base.NotifyLocalListeners(state);

			// update character reference
			if(Character == null)
				Character = g.World.GetEntity(_characterId) as Player;

			Apply(g.LocalState, Character);
		}
		
		public override bool Filter(mp.ServerToClientConnection connection)
		{
			// Sent only to the connection that receives the new character.
			return connection == this._target;
		}
	}
}
