/*
 * Places one copy of the player's active item prototype, either at a precise target with its
 * orientation or, for an unspecified target, on the terrain ahead of the player with a random yaw.
 * YIgniteActionPayload holds radii, time and damage values.
 */
using System;
using ylands;
using ylands.gui;
using TerrainEngine;
using UnityEngine;

[DataVersion (0)]
public class YIgniteActionPayload {
	public float TerrainRadius;
	public float LivingRadius;
	public float Time;
	public float TerrainDamage;
	public float LivingDamage;

	public YIgniteActionPayload () {
	}
	
	public override int GetHashCode () {
		// Each float hash is weighted by a growing power of 13; the int products wrap in C#'s
		// default unchecked context.
		return TerrainRadius.GetHashCode () + 
			LivingRadius.GetHashCode () * 13 + 
			Time.GetHashCode () * 13 * 13 + 
			TerrainDamage.GetHashCode () * 13 * 13 * 13 + 
			LivingDamage.GetHashCode () * 13 * 13 * 13 * 13;
	}
}

[ActionPayloadType (typeof (YIgniteActionPayload))]
public class YIgniteAction : YAction {
	
	public YIgniteAction () {}
	
	public static bool GetForwardPosition (Transform transform, out Vector3 pos) {
		pos = Vector3.zero;
		
		// Casts straight down from two units above the point one unit ahead, over 10 units, so
		// ground about 8 units below the player's level is still found.
		Vector3 start = transform.position + transform.forward + Vector3.up * 2f;
		RaycastHit info;
		
		if (UnityEngine.Physics.Raycast (start, -Vector3.up, out info, 10f, ylands.g.Constant.LayerTerrainMask)) {
			pos = info.point;
			return true;
		}
		
		return false;
	}
	
	public static Quaternion RandomYOrientation () {
		// Yaw is uniform over 0 to 360 degrees; pitch and roll stay zero.
		return Quaternion.Euler (new Vector3 (0f, UnityEngine.Random.Range (0f, 360f), 0f));
	}
	
	public override void ChangeWorldState (ActionExecution ae) {
		Vector3 pos;
		Quaternion orient;
		
		// An unspecified target with no terrain hit, or a target that is neither unspecified nor
		// precise, places nothing.
		if (ae.Target.IsUnspecified) {
			if (GetForwardPosition (ae.Player.Transform, out pos))
				orient = RandomYOrientation ();
			else
				return;
		}
		else if (ae.Target.IsPrecise) {
			pos = ae.Target.PrecisePosition;
			orient = ae.Target.PreciseOrientation;
		}
		else
			return;
		
		ItemUtils.PlaceItemEntity (ae.Player.ActiveItem.Prototype, default (EntityVariantDescriptor), 1, orient, pos);
	}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.PRECISE | ActionTargetFlags.UNSPECIFIED;
		}
	}
}
