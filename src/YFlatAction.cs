using System;
using ylands;
using ylands.gui;
using TerrainEngine;
using UnityEngine;


/// <summary>
/// Flattening cuts the targeted ground down to the level where the player stands. The modification
/// is queued as a generator instead of being applied directly.
/// </summary>
public class YFlatAction : YAction, ITerraformingModeProvider {
	public YFlatAction () {}

	TerraformingModeContext ITerraformingModeProvider.CreateTerraformingContext (Player player) {
		return Mode.INSTANCE;
	}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}

	class Mode : TerraformingModeContext {
		/// <summary>
		/// The mode holds no state, so a single shared instance serves every player.
		/// </summary>
		public static readonly Mode INSTANCE = new Mode();
		
		public override float TerraformMinDistance {
			get {
				return 0f;
			}
		}

		public override float TerraformMaxDistance {
			get {
				return 5f;
			}
		}

		public override void Dispose() {}
		public override bool CanHitAir {
			get {
				return false;
			}
		}
	}

	/// <summary>
	/// This touches a 3x3 horizontal ring centred on pivotVoxel at one height offset. ModifyVoxel
	/// resolves coordinates that fall across block borders.
	/// </summary>
	private static void ChangeVoxel (TerrainModification queue, VectorI3 pivotVoxel, int yOffset, TerrainBlock block, float volume, VoxelModificationType mod, uint payload) {
		int y = yOffset;
		ModifyVoxel (queue, block, pivotVoxel.x, pivotVoxel.y + y, pivotVoxel.z, volume, mod, payload);
		y = yOffset;
		ModifyVoxel (queue, block, pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z-1, volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x , pivotVoxel.y + y, pivotVoxel.z-1, volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z-1, volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z , volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z , volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x-1, pivotVoxel.y + y, pivotVoxel.z+1, volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x , pivotVoxel.y + y, pivotVoxel.z+1, volume, mod, payload);
		ModifyVoxel (queue, block, pivotVoxel.x+1, pivotVoxel.y + y, pivotVoxel.z+1, volume, mod, payload);
	}

	private static void ModifyVoxel (TerrainModification queue, TerrainBlock block, int x, int y, int z, float volume, VoxelModificationType modType, uint payload) {
		// GetAroundBlock may switch to a neighbouring block and rewrite x, y and z to local
		// coordinates there.
		block = block.GetAroundBlock(ref x, ref y, ref z);
		Byte oldType = 0;
		float oldVolume = 0f;
		block.GetByteAndFloat (x, y, z, ref oldType, ref oldVolume, false);
		// Voxels of types 3, 4 and 6 are left unchanged by flattening.
		if(oldType != 3 & oldType != 4 & oldType != 6) {
			queue.Add (new VoxelPoint(block, x, y, z, oldType, volume, modType, (ushort)payload));
		}
	}

	/// <summary>
	/// Gets the voxel the player is currently digging or would be digging if he shot now.
	/// Note well: There's interpolation involved and the player's shot may actually land on the voxel above or below.
	/// </summary>
	/// <returns>The dig target voxel.</returns>
	/// <param name="player">Player the local player</param>
	private VectorI3 GetDigTargetVoxel(Player player) {
		// Plan A
		VectorI3 planA = player.ResidentTerrainBlock.GetVoxelFromWorldPosition(player.Transform.position - Vector3.up * .4f);

		// Plan B
		VectorI3 planB = player.Script.Digging.DigTarget;

		// Fetch the current height of the player
		planB.y = planA.y;

		return planB;
	}
	
	public override void ChangeWorldState (ActionExecution ae) 
	{
		CActorDigging diggingComponent = ae.Player.Script.Digging;
		if (!ae.Player.IsLocal)
			diggingComponent.RaycastTerrain ();
		
		// Wear is applied only when a flatten is queued. Whether the generator later skips the
		// change is not taken into account.
		if(diggingComponent.DiggPosValid) 
		{
			// determine target voxel
			VectorI3 targetVoxel = GetDigTargetVoxel(ae.Player);
			FlattenBatchGenerator modification = FlattenBatchGenerator.Acquire(diggingComponent.DigBlock, targetVoxel, ae.Player);
			ITerrainModificationInterface modIface = ae.Player.World.Engine.GetModificationInterface();
			modIface.EnqueueModificationGenerator(modification);

			Item item = ae.Player.ActiveItem;
			if (item != null)
				ae.Player.World.DB.ItemWearAndTearInfo.Apply(item);
		}
	}

	class FlattenBatchGenerator : ITerrainModificationSource {
		TerrainBlock block;

		/// <summary>
		/// The voxel the player is targeting/hitting with the flatten tool at the moment.
		/// </summary>
		VectorI3 targetVoxel;

		/// <summary>
		/// The block the player is standing in the moment
		/// </summary>
		TerrainBlock pivotBlock;
		/// <summary>
		/// The voxel the player is standing in the moment
		/// </summary>
		VectorI3 pivotVoxel;
		uint _payload;

		public static FlattenBatchGenerator Acquire(TerrainBlock block, VectorI3 voxel, Player instigator) {
			// Instances come from a thread-safe pool, and every GenerateBatch path releases them.
			// A generator must not be used after it produces one batch.
			FlattenBatchGenerator res = GlobalThreadSafePool<FlattenBatchGenerator>.Acquire();
			res.block = block;
			res.targetVoxel = voxel;
			res.pivotBlock = instigator.ResidentTerrainBlock;
			// The player's block and voxel are captured now, because the batch may be generated
			// later while the player moves.
			res.pivotVoxel = instigator.ResidentBlockVoxel;
			VoxelModificationPayload payload = new VoxelModificationPayload();
			payload.Initialize(true, true, instigator);
			res._payload = payload._rawView;
			return res;
		}

		public void Release () {
			block = pivotBlock = null; // the pool keeps no block of an ended world
			GlobalThreadSafePool<FlattenBatchGenerator>.Release(this);
		}
		
		void ITerrainModificationSource.OnProcessedBatch(TerrainModification m) {}
		
		TerrainModification ITerrainModificationSource.GenerateBatch (TerrainModification queue) {
			// Relying on the interpolation of Player.ResidentBlockVoxel results in a too low flattening, because the
			// interpolation makes the y of the target voxel equal to the higher one of inside rel. to the player's origin. (so, not at the player's feet)
			// Therefore we set the target's y to the pivot's (player's) y.
			targetVoxel.y = pivotVoxel.y;

			float headCeilingFill = block.GetFloat(targetVoxel.x, targetVoxel.y + 3, targetVoxel.z);

			//  |\ <- Can't hit upper hills
			//  | \ <- This ensures that the upper hill stays at least 2 voxels away
			// -/ö\
			// /   \ <- Can hit lower hills, they will then only be 1 voxel high
			float rightFill = block.GetFloat(targetVoxel.x + 2, targetVoxel.y, targetVoxel.z);
			float leftFill = block.GetFloat(targetVoxel.x - 2, targetVoxel.y, targetVoxel.z);
			float frontFill = block.GetFloat(targetVoxel.x, targetVoxel.y, targetVoxel.z + 2);
			float backFill = block.GetFloat(targetVoxel.x, targetVoxel.y, targetVoxel.z - 2);

			// The flatten is skipped when there is fill 3 voxels above the target, or when any
			// voxel 2 steps away on the x or z axis is empty. This stops the flatten from cutting
			// into a ledge.
			if (headCeilingFill != 0f || rightFill == 0f || leftFill == 0f || frontFill == 0f || backFill == 0f) {
				Release();
				return queue;
			}

			const bool volumeIsWaterLevel = false;

			// Get the fill of the two voxels the player is currently standing in.
			float playerHeadFill = pivotBlock.GetFloat(pivotVoxel.x, pivotVoxel.y, pivotVoxel.z, true);
			float playerFootFill = pivotBlock.GetFloat(pivotVoxel.x, pivotVoxel.y - 1, pivotVoxel.z, true);

			// The target layer and the layer below are set to the fill the player's head and foot
			// voxels already have, so the ground under the player keeps its shape.
			for (int yOffset = 0; yOffset < 2; yOffset++) {
				// This fill will ensure the area inside the player's feet aren't filled but deformed!
				// E.g. initially a hill is much higher than the player's feet, he then hits it once, but the hill remains at the
				// same height as initially, we deform it then ONLY if we don't include the first if here.
				float volume = 2f;
				if (yOffset == 0)
					volume = playerHeadFill;
				else if (yOffset == 1)
					volume = playerFootFill;

				ChangeVoxel(queue, targetVoxel, -yOffset, block, volume,
						volumeIsWaterLevel ? VoxelModificationType.SET_WATER_LEVEL : VoxelModificationType._DOES_NOT_REQUIRE_LOAD_FIRST,
						_payload);
			}

			// The two layers above the target are emptied, clearing a 3x3 column two voxels high.
			for (int yOffset = 1; yOffset < 3; yOffset++) {
				ChangeVoxel(queue, targetVoxel, yOffset, block, 0.0f,
						volumeIsWaterLevel ? VoxelModificationType.SET_WATER_LEVEL : VoxelModificationType.SET_VOLUME,
						_payload);
			}
			Release();
			return queue;
		}
	}
}
