/*
 * A world update that carries one catapult volley. Fire has the catapult fill four lists indexed
 * alike, one entry per projectile, and dispatches them as arrays with the shot strength. Receivers
 * launch one projectile per index in UpdateClientState; Fire itself launches nothing.
 */
using UnityEngine;
using System.Collections;


using System.Collections.Generic;

namespace ylands
{
	public class WuCatapultShot : EntityScopedWorldUpdateBase {
		public Yuid Catapult;
		public int[] PrefabIDs;
		public EntityVariantDescriptor[] Descriptors;
		public Ray[] Rays;
		public int[] EntitiesPrototypeIDs;
		public float ShotStrength;

		public static void Fire (Catapult catapult, float strength)
		{
			List<int> prefabIDs = new List<int>();
			List<EntityVariantDescriptor> descriptors = new List<EntityVariantDescriptor>();
			List<Ray> rays = new List<Ray>();
			List<int> entityPrototypeIDs = new List<int>();
			catapult.Fire(prefabIDs, descriptors, rays, entityPrototypeIDs, strength);

			// instantiate multiple projectiles for multiple rays
			WorldUpdate.Dispatch (
				new WuCatapultShot (){
				_entityId = catapult.Entity.Uid,
				Catapult = catapult.Entity.Uid,
				PrefabIDs = prefabIDs.ToArray (),
				Descriptors = descriptors.ToArray(),
				Rays = rays.ToArray(),
				EntitiesPrototypeIDs = entityPrototypeIDs.ToArray(),
				ShotStrength = strength
			});
		}
		/// <summary>
		/// The count comes from EntitiesPrototypeIDs, and each index writes all four per-projectile
		/// values together, so the other three arrays need at least that many entries.
		/// </summary>
		protected override void DoSerialize(ylands.persistence.BinarySerializer s) {
		    base.DoSerialize(s);
		    s.Write(Catapult);
		    s.Write(ShotStrength);
		    s.Write(EntitiesPrototypeIDs.Length);
		    for (int i = 0; i < EntitiesPrototypeIDs.Length; i++) {
		        s.Write(PrefabIDs[i]);
		        s.Write(Descriptors[i]);
		        s.Write(Rays[i].origin);
		        s.Write(Rays[i].direction);
		        s.Write(EntitiesPrototypeIDs[i]);
		    }
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d) {
		    base.DoDeserialize(d);
		    Catapult = new Yuid(d.ReadUInt());
		    ShotStrength = d.ReadFloat();
		    // The count read here sizes all four arrays before the interleaved entries are read
		    // back in DoSerialize's order.
		    int count = d.ReadInt();
		    PrefabIDs = new int[count];
		    Descriptors = new EntityVariantDescriptor[count];
		    Rays = new Ray[count];
		    EntitiesPrototypeIDs = new int[count];
		    for (int i = 0; i < count; i++) {
		        PrefabIDs[i] = d.ReadInt();
		        Descriptors[i] = d.ReadEntityVariantDescriptor();
		        // Unity's Ray constructor normalizes the direction it is given.
		        Rays[i] = new Ray(d.ReadVector3(), d.ReadVector3());
		        EntitiesPrototypeIDs[i] = d.ReadInt();
		    }
		}

		/// <summary>
		/// All projectiles in the volley share ShotStrength; when the entity has no Catapult
		/// module, none are launched.
		/// </summary>
		public override bool UpdateClientState(ClientGameState state) {
			Catapult catapult = g.World.GetEntity(Catapult).GetModule<Catapult>();
			for(int i = 0; i < EntitiesPrototypeIDs.Length; i++) {
				if(catapult != null) {
					// instantiate projectile for each ray
					ProjectileHandler.Launch(Rays[i], catapult.Entity, PrefabIDs[i], Descriptors[i], EntitiesPrototypeIDs[i], ShotStrength);
				}
			}
			return base.UpdateClientState( state);
		}
	}
}
