/*
 * Handles a player's death in two stages. Apply takes the penalty and respawn data from the
 * player's role, or a drop-everything penalty when there is no role. It writes the respawn point,
 * rotation, permission and time onto the player. Only when g.IsMaster holds does it pass the
 * penalty to ResolveDeathPenalty. That method turns the enum into four flags and treats equipment
 * and inventory separately, either removing items from the world or dropping them through
 * DropItem.
 */
using UnityEngine;

namespace ylands.scripts
{

	public static class DeathPenalty
	{

		public static void Apply(Player player)
		{
			DeathPenaltyType deathPenalty = DeathPenaltyType.None;
			float respawnDelay = 0;

			PlayPlayerRole playerRole = player.PlayerRole;
			if (playerRole == null) // without role default is this
			{
				deathPenalty = DeathPenaltyType.DropEquipAndInventory;
				// Same call as the role branch but with a null role; its result alone decides
				// whether the player may respawn.
				player._canRespawn = TerrainUtil.GetRespawnPosition(null, player, out player._respawnPoint, out player._respawnRotation, out respawnDelay);
			}
			else
			{
				deathPenalty = playerRole.GetDeathPenalty();
				player._canRespawn = TerrainUtil.GetRespawnPosition(playerRole, player, out player._respawnPoint, out player._respawnRotation, out respawnDelay);
			}

			// respawn
			if (player._canRespawn)
			{
				// Stored as an absolute time: YTime.Real at 120 with a delay of 5 gives 125. When
				// respawn is refused, the old _timeOfRespawn stays as it was.
				player._timeOfRespawn = YTime.Real + respawnDelay;
			}

			if (g.IsMaster)
			{
				ResolveDeathPenalty(player, deathPenalty);
			}
		}

		private static void ResolveDeathPenalty(Player player, DeathPenaltyType deathPenalty)
		{
			if (!g.IsMaster)
			{
				UnityEngine.Debug.LogError("death penalty should only be resolved on master");
			}

			bool dropEquipment = false;
			bool dropInventory = false;
			bool destroyEquipment = false;
			bool destroyInventory = false;

			// Each group gets at most one action, because the destroy branch is checked before the
			// drop branch. For example, DropEquipDestroyInventory drops equipment and destroys the
			// inventory.
			switch (deathPenalty)
			{
				case DeathPenaltyType.DropEquip:
					dropEquipment = true;
					break;
				case DeathPenaltyType.DestroyEquip:
					destroyEquipment = true;
					break;
				case DeathPenaltyType.DestroyInventory:
					destroyInventory = true;
					break;
				case DeathPenaltyType.DestroyInventoryAndEquip:
					destroyInventory = destroyEquipment = true;
					break;
				case DeathPenaltyType.DropEquipAndInventory:
					dropEquipment = dropInventory = true;
					break;
				case DeathPenaltyType.DropEquipDestroyInventory:
					dropEquipment = true;
					destroyInventory = true;
					break;
				case DeathPenaltyType.DropInventory:
					dropInventory = true;
					break;
				case DeathPenaltyType.DropInventoryDestroyEquip:
					dropInventory = true;
					destroyEquipment = true;
					break;
				case DeathPenaltyType.None:
					// None returns before any item is touched, and an enum value not listed here
					// throws.
					return;
				default:
					throw new System.NotImplementedException();
			}


			if (destroyEquipment)
			{
				for (int i = 0; i < player._equipment.Length; i++)
				{
					if (player._equipment[i] != null)
					{
						player._equipment[i].Object.RemoveFromWorld();
					}
				}
			}
			else if (dropEquipment)
			{
				for (int i = 0; i < player._equipment.Length; i++)
				{
					if (player._equipment[i] != null)
					{
						DropItem(player, player._equipment[i]);
					}
				}
			}

			if (destroyInventory)
			{
				for (int d = 0; d < player._inventory.Slots.Length; d++)
				{
					if (player._inventory.Slots[d] != null)
					{
						player._inventory.Slots[d].Object.RemoveFromWorld();
					}
				}
			}
			else if (dropInventory)
			{
				for (int i = 0; i < player._inventory.Slots.Length; i++)
				{
					if (player._inventory.Slots[i] != null)
					{
						DropItem(player, player._inventory.Slots[i]);
					}
				}
			}
		}

		private static void DropItem(Player player, Item item)
		{
			Vector3 pos;
			Quaternion rot;
			ItemUtils.GetSnappedDropPosition(player, item.Prototype, out pos, out rot);

			// The item is taken out of the player's storage before its entity is placed in the
			// world, falling, at the snapped position and rotation.
			player.RemoveStoredObject(item.Object);
			ItemUtils.DropItemEntity(item, rot, pos, true, EntityActivationFlags.Fall);
		}
	}

}
