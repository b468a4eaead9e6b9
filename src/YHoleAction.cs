/*
 * Digs a hole at the player's dig target by removing volume from four stacked 3x3 layers, then
 * wears the active item. For non-local players the terrain is raycast here before DiggPosValid is
 * read.
 */
using ylands;
using UnityEngine;

[ActionPayloadType (typeof (YHoleActionPayload))]
class YHoleAction : YAction {
	
	public YHoleAction () {
		
	}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}

	/// <summary>
	/// Adds the same volume to all nine voxels of a 3x3 square centred on pivotVoxel at height
	/// pivotVoxel.y + yOffset.
	/// </summary>
	public static void ChangeVoxel (DirectTerrainModificationSource batch, VectorI3 pivotVoxel, int yOffset, float volume) {
		int y = yOffset;
		batch.Add (pivotVoxel.x, pivotVoxel.y + y, pivotVoxel.z, volume);
		y = yOffset;
		batch.Add (pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z-1, volume);
		batch.Add (pivotVoxel.x , pivotVoxel.y + y, pivotVoxel.z-1, volume);
		batch.Add (pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z-1, volume);
		batch.Add (pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z , volume);
		batch.Add (pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z , volume);
		batch.Add (pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z+1, volume);
		batch.Add (pivotVoxel.x , pivotVoxel.y + y, pivotVoxel.z+1, volume);
		batch.Add (pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z+1, volume);
	}

	public override void ChangeWorldState (ActionExecution ae) {
		CActorDigging diggingComponent = ae.Player.Script.Digging;
		if (!ae.Player.IsLocal)
			diggingComponent.RaycastTerrain ();
		
		if (diggingComponent.DiggPosValid) {
			YHoleActionPayload payload = (YHoleActionPayload)ae.Action.Payload;
			
			// determine target voxel
			VectorI3 targetVoxel = diggingComponent.DigTarget;
		
			using (DirectTerrainModificationSource batch = DirectTerrainModificationSource.New_RemoveVolume (diggingComponent.DigBlock, ae.Player)) {
				// yOffset runs from -2 to 1 and is negated, so the layers are +2, +1, 0 and -1
				// relative to the target; each gets payload.Speed * 2, for example Speed 0.5 gives
				// 1.0.
				for (int yOffset = -2 ; yOffset < 2 ; yOffset++) 
					ChangeVoxel (batch, targetVoxel, -yOffset, payload.Speed * 2f);
			}
			
			// Wear is applied only after a valid dig position led to a removal.
			Item item = ae.Player.ActiveItem;
			if (item != null)
				g.DB.ItemWearAndTearInfo.Apply (item);
		}
	}
}
