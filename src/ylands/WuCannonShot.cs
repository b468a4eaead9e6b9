/*
 * World update for one cannon shot. Fire dispatches the cannon's Uid and launches the projectile
 * locally. It then spends one loaded ammo, flushes the property change and refreshes interaction
 * hints. Receivers look the cannon up by Uid and only launch the projectile, doing nothing if the
 * entity or its Cannon module is gone.
 */
using UnityEngine;
namespace ylands
{
	public class WuCannonShot : EntityScopedWorldUpdateBase
	{
		public Yuid Cannon;

		public static void Fire(Cannon cannon)
		{
			WorldUpdate.Dispatch(new WuCannonShot()
			{
				Cannon = cannon.Entity.Uid
			} );
			Apply(cannon);
			cannon.LoadedAmmoCount--;
			Entity.FlushPropertyChanges(cannon.Entity);
			CSingleton<ylands.gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
		}

		static void Apply( Cannon cannon )
		{
			// The projectile starts at the barrel end and travels along its forward axis.
			Ray ray = new Ray( cannon.BarrelEnd.position, cannon.BarrelEnd.forward );
			ProjectileHandler.Launch( ray, cannon.Entity, cannon );
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    base.DoSerialize(s);
		    s.Write(Cannon);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    base.DoDeserialize(d);
		    Cannon = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			var cannon = g.World.GetEntity(Cannon)?.GetModule<Cannon>();
			if (cannon != null)
				Apply( cannon );
			return base.UpdateClientState(state);
		}
	}
}
