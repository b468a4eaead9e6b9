using ylands;
using UnityEngine;

[ActionPayloadType (typeof (DrillTunnelPayload))]
class ExcavateTunnelAction : YAction {
	
	public ExcavateTunnelAction () {}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}
	
	private DrillSoundEffects _visualContentScript;

	override public void OnStartFB (ActionExecution ai) {
		base.OnStartFB (ai);
		// Drill sound and visual feedback start only on the first iteration, so repeated
		// iterations of a held drill do not restart them.
		if (ai.CurrentIteration == 0) {
			CPlayerScript playerScript = ai.Player.Script;
			if(playerScript != null) {
				GameObject vGO = playerScript.Visuals.GetVisualSlotObject(VisualSlot._BEGIN);
				if(vGO) {
					VisualSlotContentScript content = vGO.GetComponentInChildren<VisualSlotContentScript>();
					_visualContentScript = content as DrillSoundEffects;
					if(_visualContentScript != null) {
					DrillTunnelPayload payload = (DrillTunnelPayload)ai.Action.Payload;
						_visualContentScript.OnActStart(ai, payload.StartingTime);
					}
				}
			}
		}
	}
	
	override public void OnInterruptFB (ActionExecution ai) {
		base.OnInterruptFB (ai);
		if(_visualContentScript != null) {
			_visualContentScript.OnActInterrupeted(ai);
		}
	}

	public override void ChangeWorldState (ActionExecution ae) {
		CActorDigging diggingComponent = ae.Player.Script.Digging;
		// Remote players' dig targets are not raycast locally, so the ray is recomputed here
		// before DiggPosValid and DigTarget are read.
		if (!ae.Player.IsLocal)
			diggingComponent.RaycastTerrain ();
		
		bool hardMaterialOnly = false;
		
		DrillTunnelPayload payload = (DrillTunnelPayload)ae.Action.Payload;
		// add small delay to give user possibility to change his mind about his target.
		if (diggingComponent.DiggPosValid && YTime.UnpausedReal >= ae.TStart + payload.StartingTime) 
		{
			// determine target voxel
			VectorI3 targetVoxel = diggingComponent.DigTarget;
			TerrainEngine.TerrainBlock targetBlock = diggingComponent.DigBlock;

			// modify voxel values
			float centerHeight = 0.5f;
			float outerHeight = 1.0f;
			// A higher attack multiplier lowers this value and so removes more from the
			// neighbours. For example, a multiplier of 1 gives 0.6, and each neighbour gets 0.5 *
			// 0.4 = 0.2 while the centre gets 0.5.
			float powerMultiplier = 0.6f / ae.Player.GetAttributeValue (PlayerAttribute.ATTACK_MULTIPLIER);
			using (DirectTerrainModificationSource batch = DirectTerrainModificationSource.New_RemoveVolume (targetBlock, ae.Player)) {

				// The loops cover a cube of (2 * Radius + 1) voxels per side around the target,
				// with inclusive bounds. A radius of 1 gives 27 voxels.
				for (int i = targetVoxel.x - payload.Radius; i <= targetVoxel.x + payload.Radius; i++) {
					for (int j = targetVoxel.y - payload.Radius; j <= targetVoxel.y + payload.Radius; j++) {
						for (int k = targetVoxel.z - payload.Radius; k <= targetVoxel.z + payload.Radius; k++) {

							// value for blocks far away from target is different 
							// from value for blocks surrounding target
							float v = centerHeight;
							if (i != targetVoxel.x || j != targetVoxel.y || k != targetVoxel.z) {
								v *= (1.0f - powerMultiplier);
							}

							// scale all values by DrillPower which
							// determines how thick is hole you can dig with drill
							// for now - value based on weapon used to dig
							v *= outerHeight;

							batch.Add (i, j, k, v);
							
							if(!hardMaterialOnly) {
								// The flag is set once any affected voxel already holds fill above
								// 0.2; it only switches the drill feedback.
								if(v > 0.0f && (float)targetBlock.GetFloat(i,j,k,false) > 0.2f) {
									hardMaterialOnly = true;
								}
							}
						}
					}
				}
			}
		}
		if(_visualContentScript != null) {
			if(hardMaterialOnly) {
				_visualContentScript.SetDrillingIntoTerrain(true);
			} else {
				_visualContentScript.SetDrillingIntoTerrain(false);
			}
		}
	}
}
