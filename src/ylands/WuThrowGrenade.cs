/*
 * World update for one grenade throw. Fire dispatches the grenade Uid, throw ray, thrower Uid and
 * strength, then applies the throw locally, and receiving clients resolve the Uids and apply the
 * same. Apply adds a GrenadeHandler, makes the thrower the owner and starts the flight with
 * strength as the speed and gravity on. Only the master registers the grenade in the explosive
 * simulation, so the fuse runs there alone.
 */
using UnityEngine;

namespace ylands
{
	public class WuThrowGrenade : EntityScopedWorldUpdateBase
	{
		private Ray Ray;
		private Yuid PlayerID;
		private float Strength;

		public static void Fire(Entity grenade, Player player, Ray ray, float strength)
		{
			WorldUpdate.Dispatch(new WuThrowGrenade()
			{
				_entityId = grenade.Uid,
				Ray = ray,
				PlayerID = player.Uid,
				Strength = strength
			});

			Apply(grenade, player, ray, strength);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    base.DoSerialize(s);
		    // DoDeserialize reads back in this same order: origin, direction, player, strength.
		    s.Write(Ray.origin);
		    s.Write(Ray.direction);
		    s.Write(PlayerID);
		    s.Write(Strength);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    base.DoDeserialize(d);
		    Ray = new Ray(d.ReadVector3(), d.ReadVector3());
		    PlayerID = new Yuid(d.ReadUInt());
		    Strength = d.ReadFloat();
		}

		public override bool UpdateClientState(ClientGameState state)
		{

			Entity grenade = g.World.GetEntity(_entityId);
			Player player = g.World.GetEntity(PlayerID) as Player;

			Apply(grenade,player, Ray, Strength);
			return base.UpdateClientState(state);
		}

		public static void Apply(Entity grenade,Player player, Ray ray, float strength)
		{
			// If either Uid does not resolve on this peer, the throw is skipped there.
			if( grenade != null && player != null)
			{
				var grenadeHandler = grenade.GO.AddMissingComponent<GrenadeHandler>();

				TimedExplosive exp = grenade.GetModule<TimedExplosive>();
				exp.Owner = player;
				if (g.IsMaster)
				{
					// Dictionary.Add throws if this grenade Uid is already registered.
					grenade.World._explosiveSimulation.SimulatedExplosives.Add( grenade.Uid, exp );
				}

				grenadeHandler.Fire(ray, player, grenade, exp, 10, strength, true, 0.25f);
			}
		}
	}
}
