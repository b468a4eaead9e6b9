/*
 * A world update that releases a catapult: it carries the catapult's id and the release time. Fire
 * dispatches it and applies it at once on the sender, while receivers apply it in
 * UpdateClientState.
 */
using UnityEngine;
using System.Collections;

namespace ylands
{
	public class WuCatapultReleaseBucketStart : EntityScopedWorldUpdateBase {
		public Yuid Catapult;
		public float tEnd;

		public static void Fire (Catapult catapult, float tend)
		{
			WuCatapultReleaseBucketStart update = new WuCatapultReleaseBucketStart ();
			update.Catapult = catapult.Entity.Uid;
			update.tEnd = tend;
			WorldUpdate.Dispatch ( update);
			update.Apply ();
		}
		protected override void DoSerialize(ylands.persistence.BinarySerializer s) {
		    base.DoSerialize(s);
		    s.Write(Catapult);
		    s.Write(tEnd);
		}

		/// <summary>
		/// Fields must be read in the same order DoSerialize writes them: id first, then the end
		/// time.
		/// </summary>
		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d) {
		    base.DoDeserialize(d);
		    Catapult = new Yuid(d.ReadUInt());
		    tEnd = d.ReadFloat();
		}

		public override bool UpdateClientState(ClientGameState state) {
			Apply();
			return base.UpdateClientState( state);
		}
		/// <summary>
		/// Missing entities or catapult modules are skipped silently.
		/// </summary>
		public void Apply() {
  
  Entity entity = g.World.GetEntity(Catapult);
			if (entity != null) {
				Catapult catapult = entity.GetModule<Catapult>();
				if (catapult != null) {
					catapult.GetEntitiesInBucket();
					catapult.Entity.GO.GetComponent<CatapultHandler>().Shoot();
					// Held time is capped at MAX_STRENGTH and scaled by 10; if the catapult was
					// primed at 2.0 and released at 2.8, the strength is 8 as long as the cap is
					// at least 0.8.
					catapult.CalculatedStrength = Mathf.Min(tEnd - catapult.RangedPrepareStart, ylands.Catapult.MAX_STRENGTH) * 10f;
					// -1 marks the catapult as no longer being primed.
					catapult.RangedPrepareStart = -1f;
				}
			}
		}
	}
}
