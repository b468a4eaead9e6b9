/*
 * Removes terrain in a 3×3×3 cube around a target voxel, scaling removal strength down when the
 * voxel's hardness exceeds the digger's strength. YDigAction runs DoDig on the previewer's current
 * target and then applies wear to the held item. DoSmash does the same around a world position
 * inside the player's resident block, adds an extra 0.4 factor, and stops on clients after playing
 * its sound. Both methods use the neighbour table to find solid material when the target cell is
 * air. YDrinkEnvAction sets the player's thirst value to 100 when the drinking script reports
 * something to drink.
 */
using UnityEngine;
using ylands;
using ylands.persistence;

public class YDigAction : YAction, ITerraformingModeProvider {
	class Mode : TerraformingModeContext {
		public static readonly Mode INSTANCE = new Mode();

		public override float TerraformMinDistance { get { return 0f; } }
		public override float TerraformMaxDistance { get { return 5f; } }
		public override void Dispose() {}
		public override bool CanHitAir { get { return false; } }
	}

	TerraformingModeContext ITerraformingModeProvider.CreateTerraformingContext(Player a) {
		return Mode.INSTANCE;
	}
	
	private const float SmashStrengthModificator = 0.4f;
	/// <summary>
	/// Face neighbours in the order -x, +x, -z, +z, -y, +y. When the target cell is air, the first
	/// non-air neighbour in this order decides which voxel's hardness and art are used.
	/// </summary>
	private static VectorI3[] VoxelNeighbours = new VectorI3[6];

	static YDigAction() {
		YDigAction.VoxelNeighbours[0] = new VectorI3(-1, 0, 0);
		YDigAction.VoxelNeighbours[1] = new VectorI3(1, 0, 0);
		YDigAction.VoxelNeighbours[2] = new VectorI3(0, 0, -1);
		YDigAction.VoxelNeighbours[3] = new VectorI3(0, 0, 1);
		YDigAction.VoxelNeighbours[4] = new VectorI3(0, -1, 0);
		YDigAction.VoxelNeighbours[5] = new VectorI3(0, 1, 0);
	}

	public YDigAction() {
	}

    /// <summary>
    /// Only a held item is required here. Whether the terrain aim is valid is checked in
    /// ChangeWorldState, which does nothing when it is not.
    /// </summary>
    public override int CanPerform(Player player, ActionTarget target) {
        if (player.ActiveItem != null) {
            return ec.SUCCESS;
        }
		
        return ec.GENERIC_ERROR;
    }
    
	public override void ChangeWorldState(ActionExecution ae) {
		var previewer = ae.Player.Script.Digging;
		// Non-local players get no aim updates from input on this machine, so the previewer is
		// raycast here before its target is read.
		if (ae.Player.IsLocal == false) {
			previewer.RaycastTerrain();
		}

		if (previewer.DiggPosValid == true) {
			DoDig(ae.Player,
				ae.Player.ActiveItem.Prototype.DigStrength,
				false,
				ae.Player.ActiveItem.Prototype.ArtCategory);
			
			var activeItem = ae.Player.ActiveItem;
			if (activeItem != null) {
				g.DB.ItemWearAndTearInfo.Apply(activeItem);
			}
		}
	}

    /// <summary>
    /// Does not call the base version, so it also runs for interrupted executions and never starts
    /// the cooldown. It plays the effect sound through ArtKit instead of EffectUtility.
    /// </summary>
    public override void OnFinishedFB(ActionExecution ai) {
		if (ai.Player.IsProxy == false && ai.AnimationBased == false) {
			ai.Player.ToggleAnimation(AnimationLoop, false);
		}
		ai.Player.ToggleActiveItemAnimation(ItemAnimationLoop, false);
		ai.Player.ToggleActiveItemParticleSystem(ItemParticle, false);

        ArtKit.SoundLocal(ai.Art.AudioEffectPoint, ai.Player.Position, ai.Player);
    }

	public static bool DoSmash(Vector3 position, Player player, int strength, ArtCategory art) {
		VectorI3 playerPos = player.ResidentBlockIndex;
		TerrainEngine.TerrainBlock block = player.World.Engine.GetBlockFromCoordinates(playerPos);
		VectorI3 localPos = block.GetVoxelFromWorldPosition(position);

		int breakHoleSize = 1;

		byte voxelID = block.GetByte(localPos.x, localPos.y, localPos.z, true);
		if (voxelID == (byte)CommonVoxel.Air) {
			for (int i = 0; i < VoxelNeighbours.Length; ++i) {
				voxelID = block.GetByte(localPos.x + VoxelNeighbours[i].x, localPos.y + VoxelNeighbours[i].y, localPos.z + VoxelNeighbours[i].z, false);
				if (voxelID != (byte)CommonVoxel.Air) {
					break;
				}
			}
			if (voxelID == (byte)CommonVoxel.Air) {
				Debug.LogError("ERR17: Nothing to dig");
				return false;
			}
		}
		Voxel voxel = g.DB.GetVoxel(voxelID);
		int hardness = voxel.Hardness;
		
        ArtKitBundle digArt = g.DB.ArtPresets.IndividualDigArt;
        ArtKit kit = digArt.Get(art, voxel.ArtCategory);
        CMasterMixer.DebugLogKitUsed(kit);
        ArtKit.SoundLocal(kit.AudioEffectPoint, position, player);

        // Clients return here after the local sound, so only non-client instances change the
        // terrain or return true.
        if (g.IsClient) {
			return false;
		}

		// Worked example: hardness 5 against strength 2 with an attack multiplier of 1 gives sstH
		// = 5 - 2 + 1 = 4. That exceeds 3, so it doubles to 8 and damageM = 1/8. The smash factor
		// then makes damageM 0.05. The centre cell gets 0.4 × 0.05 = 0.02, and each other cell
		// gets 0.02 × 0.4 = 0.008.
		float damageN = SmashStrengthModificator;
		float damageM = 1f;
		float strengthSum = strength * player.GetAttributeValue(PlayerAttribute.ATTACK_MULTIPLIER);
		float strengthEx = damageN;
		if (hardness > strengthSum) {
			float sstH = hardness - strengthSum + 1.0f;
			if (sstH > 3.0f) {
				sstH *= 2.0f;
			}
			damageM = 1.0f / sstH;
		}
		damageM *= SmashStrengthModificator;
		
		// Scales down the 26 cells around the centre. A higher attack multiplier makes this cut
		// smaller; at multiplier 1 it is 0.6, leaving those cells at 40 percent of the centre
		// value.
		float proximityDecrease = 0.6f / player.GetAttributeValue(PlayerAttribute.ATTACK_MULTIPLIER);
		using (var vms = DirectTerrainModificationSource.New_RemoveVolume(block, player)) {
			for (int x = localPos.x - breakHoleSize; x <= localPos.x + breakHoleSize; ++x) {
				for (int y = localPos.y - breakHoleSize; y <= localPos.y + breakHoleSize; ++y) {
					for (int z = localPos.z - breakHoleSize; z <= localPos.z + breakHoleSize; ++z) {
						float dsriffedStrengthEx = strengthEx;
						if ((x != localPos.x) || (y != localPos.y) || (z != localPos.z)) {
							dsriffedStrengthEx *= (1.0f - proximityDecrease);
						}
						dsriffedStrengthEx *= damageM;
						vms.Add(x, y, z, dsriffedStrengthEx);
					}
				}
			}
		}

		// Returns false for this voxel ID even though terrain was removed.
		if (voxel.ID.m_Id == 13) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// isSmash only adds the 0.4 damage factor. The cube is always centred on the previewer's
	/// target, even when hardness came from a neighbour because the target cell was air.
	/// </summary>
	public static void DoDig(Player player, int digStrength, bool isSmash, ArtCategory smashArt = ArtCategory.DEFAULT) {
		var previewer = player.Script.Digging;
		if (previewer.DiggPosValid == false) {
			return;
		}

		TerrainEngine.TerrainBlock block = previewer.DigBlock;
		int radius = 1;
		VectorI3 digTarget = previewer.DigTarget;

		byte voxelID = block.GetByte(digTarget.x, digTarget.y, digTarget.z, true);
		if (voxelID == (byte)CommonVoxel.Air)
		{
			for (int i = 0; i < VoxelNeighbours.Length; ++i) {
				voxelID = block.GetByte(digTarget.x + VoxelNeighbours[i].x, digTarget.y + VoxelNeighbours[i].y, digTarget.z + VoxelNeighbours[i].z, false);
				if (voxelID != (byte)CommonVoxel.Air) {
					break;
				}
			}
			if (voxelID == (byte)CommonVoxel.Air) {
				Debug.LogError("ERR17: Nothing to dig");
				return;
			}
		}
		Voxel voxel = g.DB.GetVoxel(voxelID);
		int hardness = voxel.Hardness;
		float damageN = SmashStrengthModificator;
		var actualDigStrength = digStrength * player.GetAttributeValue(PlayerAttribute.ATTACK_MULTIPLIER);
		float strengthSum = actualDigStrength;
		float strengthEx = damageN;
		float damageM = 1f;
		if (hardness > strengthSum)
		{
			float sstH = hardness - strengthSum + 1.0f;
			if (sstH > 3.0f)
			{
				sstH *= 2.0f;
			}
			damageM = 1.0f / sstH;
		}
		
		if (isSmash) {
			damageM *= SmashStrengthModificator;
		}

        ArtKitBundle digArt = g.DB.ArtPresets.IndividualDigArt;
        ArtKit kit = digArt.Get(smashArt, voxel.ArtCategory);
        // Particles and sound play on every instance, before the removal, at the previewer's world
        // target.
        ArtKit.ParticlesAndSoundLocal(previewer.DigWorldTarget, kit.AudioEffectPoint, kit.ParticlesEffectPoint, player);
        float proximityDecrease = 0.6f / player.GetAttributeValue(PlayerAttribute.ATTACK_MULTIPLIER);
		
		using (var vms = DirectTerrainModificationSource.New_RemoveVolume(block, player))
		{
			for (int x = digTarget.x - radius; x <= digTarget.x + radius; x++)
			{
				for (int y = digTarget.y - radius; y <= digTarget.y + radius; y++)
				{
					for (int z = digTarget.z - radius; z <= digTarget.z + radius; z++)
					{
						float dsriffedStrengthEx = strengthEx;
						if (x != digTarget.x || y != digTarget.y || z != digTarget.z)
						{
							dsriffedStrengthEx *= (1.0f - proximityDecrease);
						}
						dsriffedStrengthEx *= damageM;
						vms.Add(x, y, z, dsriffedStrengthEx);
					}
				}
			}
		}
	}

	public override ActionTargetFlags AllowedTargets
	{
		get
		{
			return ActionTargetFlags.UNSPECIFIED;
		}
	}
}

public class YDrinkEnvAction : YAction
{
	
	public YDrinkEnvAction () {

	}

    public override void ChangeWorldState(ActionExecution ae) 
    {
        ae.Player.UModStateValue(YUnitState.THIRST, 100.0f);
        base.ChangeWorldState(ae);
    }

    public override ActionTargetFlags AllowedTargets
    {
        get
        {
            return ActionTargetFlags.UNSPECIFIED;
        }
    }
    
    public override int CanPerform(ylands.Player player, ylands.ActionTarget target) 
    {
        // A failed check also shows a warning on this machine.
        int retValue = player.Script.Drinking.CanDrink == true ? ec.SUCCESS : ec.GENERIC_ERROR;
        if (retValue == ec.GENERIC_ERROR)
        {
            ylands.gui.g.ShowWarning("NOTHING TO DRINK");
        }
        return retValue;
    }
}
