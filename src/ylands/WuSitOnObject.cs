/*
 * A world update that carries a sittable uid, a player uid and the chosen seat pose. Fire selects
 * the seat where it is fired, applies it at once through SittableModule.Enter and dispatches it.
 * On receipt, UpdateClientState resolves both uids and applies the stored pose only when both
 * resolve. The serialized order is offset before euler, the reverse of WuLieInBed, and both
 * methods must keep it.
 */
using UnityEngine;

namespace ylands
{
	class WuSitOnObject : WorldUpdate
	{
		private Yuid SittableId;
		private Yuid PlayerId;
		private Vector3 LocalOffset;
		private Vector3 LocalEuler;
		

		public WuSitOnObject()
		{}

		public static void Fire(SittableModule sittable, Player player)
		{
			var wu = new WuSitOnObject
			{
				SittableId = sittable.Entity.Uid,
				PlayerId = player.Uid
			};
			
			// The out arguments fill the update's own fields, so the receivers get the same seat
			// pose as the local Enter.
			sittable.SelectSeat(player, out wu.LocalOffset, out wu.LocalEuler);
			
			wu.Enter(player, sittable);
			Dispatch(wu);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(SittableId);
		    s.Write(PlayerId);
		    s.Write(LocalOffset);
		    s.Write(LocalEuler);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    SittableId = new Yuid(d.ReadUInt());
		    PlayerId = new Yuid(d.ReadUInt());
		    LocalOffset = d.ReadVector3();
		    LocalEuler = d.ReadVector3();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			var entity = g.World.GetEntity(SittableId)?.GetModule<SittableModule>();
			// Unlike WuLieInBed, the player id is only checked for presence before entering.
			var player = g.World.GetEntity(PlayerId) as Player;
			if (entity != null && player != null)
				Enter(player, entity);

			return base.UpdateClientState(state);
		}

		void Enter(Player player, SittableModule sittable)
		{
			sittable.Enter(player, LocalOffset, LocalEuler);
		}
	}
}
