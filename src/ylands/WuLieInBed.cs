/*
 * A world update that carries a bed uid, a player uid and the chosen lie pose. FireEnter computes
 * the pose where it is fired, applies it at once through BedModule.Enter and dispatches it. On
 * receipt, UpdateClientState resolves both uids and applies the same stored pose, skipping when
 * PlayerId is invalid or either entity is missing. DoSerialize and DoDeserialize must keep the
 * same field order: bed, player, euler, offset, mirrored.
 */
using UnityEngine;

namespace ylands
{
	class WuLieInBed : WorldUpdate
	{
		private Yuid BedId;
		private Yuid PlayerId;
		private Vector3 LocalEuler;
		private Vector3 LocalOffset;
		private bool Mirrored;
		

		public WuLieInBed()
		{}

		public static void FireEnter(BedModule bed, Player player)
		{
			var wu = new WuLieInBed
			{
				BedId = bed.Entity.Uid,
				PlayerId = player.Uid
			};
			
			// The out arguments write straight into the update's fields, so the dispatched pose is
			// exactly the one applied locally.
			bed.SelectLiePosition(player, out wu.LocalOffset, out wu.LocalEuler, out wu.Mirrored);
			
			wu.Enter(player, bed);
			Dispatch(wu);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(BedId);
		    s.Write(PlayerId);
		    s.Write(LocalEuler);
		    s.Write(LocalOffset);
		    s.Write(Mirrored);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    BedId = new Yuid(d.ReadUInt());
		    PlayerId = new Yuid(d.ReadUInt());
		    LocalEuler = d.ReadVector3();
		    LocalOffset = d.ReadVector3();
		    Mirrored = d.ReadBool();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			var entity = g.World.GetEntity(BedId)?.GetModule<BedModule>();

			if (PlayerId.IsValid) {
				var player = g.World.GetEntity(PlayerId) as Player;
				if (entity != null && player != null)
					Enter(player, entity);
			}

			return base.UpdateClientState(state);
		}

		void Enter(Player player, BedModule bed)
		{
			bed.Enter(player, LocalOffset, LocalEuler, Mirrored);
		}
	}
}
