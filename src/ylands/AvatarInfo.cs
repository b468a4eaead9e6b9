/*
 * Snapshot of a player's avatar for one state. The Player constructor captures identity, body,
 * equipped visuals and flags, and Write and Read move the same fields through a binary packet in
 * one fixed order, with exactly six visual slots.
 */
using UnityEngine;
using ylands;
using ylands.persistence;

namespace ylands
{
	/// <summary>
	/// Avatar specification for a single player state (e.g. alive/dead)
	/// </summary>
	public class AvatarInfo
	{
		public string SelrovelId;
		public string Name;
		public Suid RoleId;
		public CharacterBodyDescriptor BodyDescriptor;
		public EntityVariantId[] VisualSlotContent;
		public Player.DieCause LastDieCause;

		private AvatarInfoFlags Flags;

		/// <summary>
		/// Flags hold the Dead, CanRespawn and PlayerConnected bits; the player constructor sets
		/// CanRespawn only together with Dead.
		/// </summary>
		public bool IsAlive => (this.Flags & AvatarInfoFlags.Dead) == 0;

		public bool CanRespawn => (this.Flags & AvatarInfoFlags.CanRespawn) != 0;

		public AvatarInfo()
		{
			this.VisualSlotContent = EmptyArray<EntityVariantId>.Instance;
		}

		public AvatarInfo(Player player)
		{
			this.SelrovelId = player.SelrovelID;
			this.Name = player.Name;
			this.RoleId = player.ScenarioRoleID;
			this.BodyDescriptor = player.BodyDescriptor;
			this.Flags = (player.IsDead ? AvatarInfoFlags.Dead : 0);
			if (player.IsDead && player.CanRespawn())
			{
				this.Flags |= AvatarInfoFlags.CanRespawn;
			}
			if (player.ControllingConnection != null)
			{
				this.Flags |= AvatarInfoFlags.PlayerConnected;
			}

			// Slot 0 takes the active item, and the other entries come from equipment slots that
			// map to a visual slot; entries that no slot maps to stay default.
			this.VisualSlotContent = new EntityVariantId[6];
			this.VisualSlotContent[0] = GetVariantId(player.ActiveItem);

			for (var slot = EquipmentSlot.BODY; slot < EquipmentSlot._END; ++slot)
			{
				var visualSlot = EquipmentSlotUtility.ToVisualSlot(slot);
				if (visualSlot != VisualSlot.INVALID)
				{
					this.VisualSlotContent[(int)visualSlot] = GetVariantId(player.GetEquippedItem(slot));
				}
			}

			this.LastDieCause = player.LastDieCause;
		}

		private static EntityVariantId GetVariantId(Item item)
		{
			// An empty hand or slot is recorded as a default variant id.
			if (item == null)
			{
				return new EntityVariantId();
			}

			return item.Entity.GetVariantId();
		}

		public void Read(BinaryDeserializer packet, int version)
		{
			this.SelrovelId = packet.ReadString();
			this.Name = packet.ReadString();
			this.RoleId = new Suid((uint)packet.ReadInt());
			this.BodyDescriptor = CharacterBodyDescriptor.Read(packet, 0);

			this.VisualSlotContent = new EntityVariantId[6];

			// Reads must follow the same order as Write, so a change on one side needs the same
			// change on the other.
			for (var i = 0; i < 6; ++i)
			{
				this.VisualSlotContent[i] = packet.ReadEntityVariantId();
			}

			this.Flags = (AvatarInfoFlags)packet.ReadInt();
			this.LastDieCause.causeType = (DamageCause)packet.ReadInt();
		}

		public void Write(BinarySerializer packet)
		{
			packet.Write(this.SelrovelId);
			packet.Write(this.Name);
			packet.Write(this.RoleId);
			this.BodyDescriptor.Write(packet);

			// Writes exactly six entries, so the array must hold at least six, as the player
			// constructor and Read give; the parameterless constructor leaves it empty.
			for (var i = 0; i < 6; ++i)
			{
				packet.Write(this.VisualSlotContent[i]);
			}

			packet.Write((int)this.Flags);
			packet.Write((int)this.LastDieCause.causeType);
		}
	}
}
