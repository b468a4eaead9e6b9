/*
 * Base for respawn strategies with a limit. It saves the limit as one int. GetRespawnPosition only
 * answers whether another respawn is allowed and leaves position and rotation at zero for
 * subclasses to fill.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts
{
	public abstract class EditCanRespawn : EditRespawnStrategy
	{
		[Script(Name="Maximum respawn times")]
		public int RespawnCount = -1; /* -1 = unlimited */

		protected EditCanRespawn()
		{
		}

		protected override void DoSerialize(BinarySerializer bs)
		{
			bs.Write(RespawnCount);
		}

		protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
		{
			RespawnCount = bd.ReadInt();
			return true;
		}

		internal override bool GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation)
		{
			position = Vector3.zero;
			rotation = Vector3.zero;
			if (RespawnCount < 0)
			{
				return true;
			}

			// With a limit of 3, a player who has respawned 2 times may respawn again and one at 3
			// may not; a limit of 0 forbids respawning.
			return player.RespawnCount < RespawnCount;
		}

		internal override int GetRespawnCount()
		{
			return RespawnCount;
		}
	}
}
