/*
 * Replicates a player learning a recipe. Fire adds it locally through Apply, then dispatches the
 * player and recipe ids. On the receiving client, UpdateClientState resolves both ids, repeats the
 * add and notifies local listeners.
 */
using UnityEngine;

namespace ylands
{
	public class WuLearnRecipe : WorldUpdate
	{
		Yuid _playerId;
		AssetID _recipeId;
		
		public Recipe Recipe {get; private set;}
		public Player Character {get; private set;}

		public static void Fire(Player player, Recipe recipe) {
			// Dispatched only when the local add succeeds. A recipe the player already knows is
			// not resent.
			if(Apply(player, recipe))
				Dispatch(new WuLearnRecipe() {
					Character = player,
					Recipe = recipe,
					_playerId = player.Uid,
					_recipeId = recipe.ID
				});
		}
		
		/// <summary>
		/// Writes the player id, then the recipe id. DoDeserialize reads them back in this same
		/// order.
		/// </summary>
		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(_playerId);
		    s.Write(_recipeId);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    _playerId = new Yuid(d.ReadUInt());
		    _recipeId = new AssetID(d.ReadInt());
		}

		public override bool Filter(mp.ServerToClientConnection connection)
		{
			// Sent only to the learning player's own connection.
			return connection.Player == Character;
		}
		
		public override bool UpdateClientState(ClientGameState state)
		{
			// Only the ids travel, so both references are looked up again here. If either lookup
			// fails, nothing is applied or notified.
			Character = state.World.GetEntity(_playerId) as Player;
			Recipe = g.DB.GetRecipe(_recipeId);
			if(Character != null && Recipe != null) {
				Apply(Character, Recipe);
				NotifyLocalListeners(state);
			}
			return false;
		}
		
		public static bool Apply(Player character, Recipe recipe)
		{
			return character.KnowHow.InternalAddRecipe(recipe);
		}
	}
}
