/*
 * Sets volume 0.5 on a vertical column of four voxels at the point two units in front of the
 * player.
 */
using UnityEngine;
using TerrainEngine;
using ylands;

public class YFillHoleAction : YAction {
	
	public YFillHoleAction () {}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}

	public override void ChangeWorldState (ActionExecution ae) {
		TerrainEngine.WorldEngine engine = ae.Player.World.Engine;
		Transform vTr = ae.Player.Transform;
		Vector3 target = vTr.position + vTr.forward * 2f;
		var block = engine.GetBlockFromWorldPosition(target);
		VectorI3 voxel = block.GetVoxelFromWorldPosition(target);
		
		using (DirectTerrainModificationSource batch = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_VOLUME, default(VoxelModificationPayload)))
		{
			// With i from 0 to 3, the y offsets are +2, +1, 0 and -1 from the target voxel.
			for (int i = 0 ; i < 4 ; i++)
				batch.Add (voxel.x, voxel.y+2-i, voxel.z, .5f);
		}
	}
}
