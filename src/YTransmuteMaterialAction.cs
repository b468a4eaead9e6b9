/*
 * Turns dirt into grass around the point one unit in front of the player, provided the player's
 * dig position is valid. It looks up the dirt and grass voxel ids by name. It then queues
 * conditional type changes for five columns in a plus shape, each three voxels tall, in one
 * terrain modification batch, and finally runs the base action.
 */
using System.Linq;
using TerrainEngine;
using UnityEngine;
using ylands;

public class YTransmuteMaterialAction : YAction
{
	private static void Transmute(DirectTerrainModificationSource batch, byte from, byte to, int x, int z, int centerY, int radius)
	{
		// Covers centerY - radius through centerY + radius inclusive, so radius 1 gives three
		// voxels.
		for (int i = centerY - radius; i <= centerY + radius; i++)
		{
			// The from type goes in the type argument and the new type is passed as a float in the
			// value argument.
			batch.Add(x, i, z, from, (float)to);
		}
	}

	public override void ChangeWorldState(ActionExecution ae)
	{
		if (!ae.Player.Script.Digging.DiggPosValid)
		{
			return;
		}
		Vector3 position = ae.Player.Transform.position + ae.Player.Transform.forward;
		TerrainBlock block = ae.Player.World.Engine.GetBlockFromWorldPosition(position);
		VectorI3 center = block.GetVoxelFromWorldPosition(position);
		DataSource dB = ae.Player.World.DB;
		Voxel dirt = dB.Voxels.FirstOrDefault((Voxel x) => x.Name == "Dirt");
		Voxel grass = dB.Voxels.FirstOrDefault((Voxel x) => x.Name == "Grass");
		// If either voxel type is missing, the action stops before any change and also skips the
		// base ChangeWorldState.
		if (dirt == null || grass == null)
		{
			return;
		}
		byte dirtId = (byte)dirt.ID.m_Id;
		byte grassId = (byte)grass.ID.m_Id;
		// All five columns, the center and its four horizontal neighbours, go into this single
		// batch.
		using (DirectTerrainModificationSource directTerrainModificationSource = DirectTerrainModificationSource.New(block, VoxelModificationType.SET_TYPE_IF_TYPE, default(VoxelModificationPayload)))
		{
			YTransmuteMaterialAction.Transmute(directTerrainModificationSource, dirtId, grassId, center.x, center.z, center.y, 1);
			YTransmuteMaterialAction.Transmute(directTerrainModificationSource, dirtId, grassId, center.x + 1, center.z, center.y, 1);
			YTransmuteMaterialAction.Transmute(directTerrainModificationSource, dirtId, grassId, center.x - 1, center.z, center.y, 1);
			YTransmuteMaterialAction.Transmute(directTerrainModificationSource, dirtId, grassId, center.x, center.z + 1, center.y, 1);
			YTransmuteMaterialAction.Transmute(directTerrainModificationSource, dirtId, grassId, center.x, center.z - 1, center.y, 1);
		}
		base.ChangeWorldState(ae);
	}

	public override ActionTargetFlags AllowedTargets
	{
		get
		{
			return ActionTargetFlags.UNSPECIFIED;
		}
	}
}
