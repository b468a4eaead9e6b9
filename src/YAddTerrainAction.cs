/*
 * Places a small mound of a chosen voxel type at the terrain point the player's digging previewer
 * aims at, then takes one item off the active stack. The payload names the voxel to add. The
 * nested mode limits terraforming aim to between 1 and 10 units and cannot hit air. CanPerform and
 * ChangeWorldState read the same previewer, so it must hold a valid target when the action runs.
 * For non-local players, CanPerform refreshes the previewer with a raycast first.
 */
using System;
using UnityEngine;
using TerrainEngine;
using ylands;
using ylands.persistence;

[DataVersion(0)]
public class YAddTerrainActionPayload : IEquatable<YAddTerrainActionPayload> {
	[ReferenceEditor, SerializeAsReference]
	public Voxel VoxelToAdd;
	
	public YAddTerrainActionPayload() {
	}

	// object

	public override bool Equals(object obj) {
		if (obj is YAddTerrainActionPayload) {
			return Equals((YAddTerrainActionPayload)obj);
		}
		return false;
	}

	// IEquatable

	public bool Equals(YAddTerrainActionPayload other) {
		// Equality compares the voxel definition by reference, which matches GetHashCode below.
		// Two payloads are equal only when they point at the same Voxel object, and a null other
		// is never equal.
		return other != null && ReferenceEquals(VoxelToAdd, other.VoxelToAdd);
	}

	public override int GetHashCode() {
		return VoxelToAdd != null ? VoxelToAdd.GetHashCode() : 0;
	}
}

[ActionPayloadType(typeof(YAddTerrainActionPayload))]
public class YAddTerrainAction : YAction, ITerraformingModeProvider {

	class Mode : TerraformingModeContext {
		public static readonly Mode INSTANCE = new Mode();

		public override float TerraformMinDistance { get { return 1f; } }
		public override float TerraformMaxDistance { get { return 10f; } }
		public override void Dispose() {}
		public override bool CanHitAir { get { return false; } }
	}

	TerraformingModeContext ITerraformingModeProvider.CreateTerraformingContext(Player a) {
		return Mode.INSTANCE;
	}

	public override ActionTargetFlags AllowedTargets {
		get { return ActionTargetFlags.UNSPECIFIED; }
	}

	public override int CanPerform(Player player, ActionTarget target) {
		var previewer = player.Script.Digging;

		if (!player.IsLocal) {
			previewer.RaycastTerrain();
		}

		if (previewer.DiggPosValid == false) {
			return ec.GENERIC_ERROR;
		}

		return ec.SUCCESS;
	}

	public override void ChangeWorldState(ActionExecution ae) {
		var previewer = ae.Player.Script.Digging;

		YAddTerrainActionPayload payload = (YAddTerrainActionPayload)ae.Action.Payload;

		// Copy the parameters first, because allocating a new volume modification source will cause the previewer to
		// refresh its state after commiting the source and we will lose the information about the last block
		TerrainEngine.TerrainBlock block = previewer.DigBlock;
		VectorI3 localPos = previewer.DigTarget;
		Vector3 worldPosition = previewer.DigWorldTarget;

		// Fix digging up
		if (VectorUtil.FlatDistance(worldPosition, ae.Player.Transform.position) < 1.0f) {
			var worldTargetDelta = worldPosition - ae.Player.Transform.position;
			var digFront = worldTargetDelta * 1.5f + ae.Player.Transform.position;

            block = ae.Player.World.Engine.GetBlockFromWorldPosition((digFront));
			localPos = block.GetVoxelFromWorldPosition(digFront);
		}

		var addedVoxelID = (byte)payload.VoxelToAdd.ID;
		using (var vms = DirectTerrainModificationSource.New(block, VoxelModificationType.ADD_VOLUME, default(VoxelModificationPayload))) {
			const int PILLAR_COUNT = 2;
			const float pillarStrength_bottom = 0f;
			const float pillarStrength_top = 0.25f;
			// Two layers are written. Pass i = 0 writes at localPos.y + 1 with 0.5 in the centre
			// and 0.3 in the four side cells. Pass i = 1 writes at localPos.y with 0.75 in the
			// centre and 0.55 in the side cells.
			for (int i = 0; i < PILLAR_COUNT; ++i) {
				// Larger radius with lower part and vice versa
				float pillarStrength = (i == 1) ? pillarStrength_top : pillarStrength_bottom;

				// Central column
				vms.Add(localPos.x, localPos.y + 1 - i, localPos.z, addedVoxelID, 0.5f + pillarStrength);
				// plus shape around it
				vms.Add(localPos.x + 1, localPos.y + 1 - i, localPos.z, addedVoxelID, 0.3f + pillarStrength);
				vms.Add(localPos.x - 1, localPos.y + 1 - i, localPos.z, addedVoxelID, 0.3f + pillarStrength);
				vms.Add(localPos.x, localPos.y + 1 - i, localPos.z + 1, addedVoxelID, 0.3f + pillarStrength);
				vms.Add(localPos.x, localPos.y + 1 - i, localPos.z - 1, addedVoxelID, 0.3f + pillarStrength);
			}
		}

		// Runs after the modification source is disposed, removing one unit from the held stack
		// per placement.
		ae.Player.ActiveItem.Count--;
	}
}
