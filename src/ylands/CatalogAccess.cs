/*
 * Decides whether a player may use a catalogue entry. The CATALOGUE passive skill is required, and
 * unlisted prototypes must also pass the replaceable CanAccessUnlistedEnity check, which denies by
 * default.
 */
namespace ylands
{
	using System;

	public static class CatalogAccess
	{
		// will be tested for entries with Entity.Unlisted flag set to true
		public static Func<Player, EntityPrototype, bool> CanAccessUnlistedEnity = 
			(Player player, EntityPrototype entity) => 
				false;

		/// <summary>
		/// Only the entity's prototype is checked.
		/// </summary>
		public static bool HasAccessTo(Player player, Entity entity)
		{
			return HasAccessTo(player, entity.Prototype);
		}

		public static bool HasAccessTo(Player player, EntityPrototype entity)
		{
			if(!player.HasPassiveSkill( PlayerAttribute.CATALOGUE ))
				return false;

			if (entity.Unlisted)
				return CanAccessUnlistedEnity(player, entity);

			return true;
		}

	}
}
