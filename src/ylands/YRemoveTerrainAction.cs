/*
 * Removes terrain in a sphere of radius 4 around the dig target's world point, but only while the
 * dig position is valid. No terrain raycast is made here for remote players.
 */
using TerrainEngine;
using ylands;
using UnityEngine;

namespace ylands {
class YRemoveTerrainAction : YAction {
	public YRemoveTerrainAction () {}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}

	public override void ChangeWorldState (ActionExecution ae) {
		CActorDigging diggingComponent = ae.Player.Script.Digging;
		// determine target voxel
		if (diggingComponent.DiggPosValid) {
			int radius = 4;
			
			Vector3 shooterPosition = ae.Player.Transform.position;
			Vector3 target = diggingComponent.DigWorldTarget;
			Vector3 direction = shooterPosition - target;
			direction.Normalize ();
			Vector3 spawnPosition = diggingComponent.DigWorldTarget;
		
			TerrainEngine.WorldEngine engine = ae.Player.World.Engine;
			var block = engine.GetBlockFromWorldPosition(spawnPosition);
			var voxel = block.GetVoxelFromWorldPosition(spawnPosition);
			ModifySphere (block, voxel.x, voxel.y, voxel.z, radius, ae.Player, spawnPosition);
		}
	}
	
	/// <summary>
	/// Loops from origin - radius inclusive to origin + radius exclusive on each axis, so the
	/// positive end layer is never visited.
	/// </summary>
	public virtual void ModifySphere
	(TerrainEngine.TerrainBlock Block, int x, int y, int z, int radius, Player player, Vector3 spawnPosition)
	{
		VectorI3 origin = new VectorI3 (x, y, z);
		
		int xbeg = origin.x - radius;
		int ybeg = origin.y - radius;
		int zbeg = origin.z - radius;
		
		int xend = origin.x + radius;
		int yend = origin.y + radius;
		int zend = origin.z + radius;
		
		using(DirectTerrainModificationSource batch = DirectTerrainModificationSource.New_RemoveVolume (Block, player) ) {

			for (int i = xbeg; i < xend; i++)
			{
				for (int j = ybeg; j < yend; j++)
				{
					for (int k = zbeg; k < zend; k++)
					{
						Vector3 spawnPos = new Vector3(i - origin.x, j - origin.y, k - origin.z);
						
						// Only offsets strictly closer than radius qualify: offset (3,2,0) has
						// length about 3.61 and is cut, while (-4,0,0) gives dist 0 and is
						// skipped.
						float dist = radius - spawnPos.magnitude;
						// Each voxel inside the sphere has the fixed amount 0.25 removed through
						// the batch, whatever its distance from the origin.
						if (dist > 0)
							batch.Add (i, j, k, 0.25f);
					}
				}
			}
		}
	}
}
}
