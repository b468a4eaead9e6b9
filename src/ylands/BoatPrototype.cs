/*
 * Holds the design data for a boat prototype: its type, movement speeds, mandatory and suggested
 * parts, paddle and ladder settings. It creates Boat entities through New. Only SHIP boats use
 * per-movement-type speeds, and only they get a table of default parts. That table is built in
 * OnBeginPlay from the first world prefab's marker transforms and ladder positions.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class BoatPrototype : VehiclePrototype
	{
		public enum Boat_Part
		{
			/// <summary>
			/// IsUnique in BoatPartExtensions reads these attributes, so STEERING_WHEEL and
			/// ANCHOR_LEVER are the unique kinds.
			/// </summary>
			[UniquePart]
			STEERING_WHEEL,
			MAST,
			WIND_INDICATOR,
			[UniquePart]
			ANCHOR_LEVER
		}

		public enum Boat_Type
		{
			BASIC,
			RAFT,
			SHIP
		}

		public ShipMovementTypeValues MovementSpeeds;

		public Boat_Type BoatType;

		public bool RotateWithMouse = true;

		public bool ShouldUsePaddle;

		[OptionalEditor(Name = "Paddle Prefab")]
		public PrefabReference PaddlePrefab;

		[Editor(Name = "Mandatory Parts")]
		public Boat_Part[] MandatoryParts;

		public Boat_Part[] SuggestedParts;

		public float RotationCoefficient = 1f;

		/// <summary>
		/// Limits how many masts count toward speed.
		/// </summary>
		public int MaxMastCountAffectingSpeed = 1;

		[SerializeAsReference]
		[ReferenceEditor(Optional = true, Name = "DefaultLadder")]
		public EntityPrototype DefaultLadder;

		public override Entity New()
		{
			return new Boat();
		}

		/// <summary>
		/// Non-ship boats always get 1, so MovementSpeeds only matters when BoatType is SHIP.
		/// </summary>
		public float GetMoveSpeed(ShipMovementType mt)
		{
			if (BoatType == Boat_Type.SHIP)
			{
				return MovementSpeeds.GetSpeedValue(mt);
			}
			return 1f;
		}

		public string GetAnimatorParams(ShipMovementType mt)
		{
			return MovementSpeeds.GetAnimatorParamsValue(mt);
		}

		private static XmlCodec GetCustomXmlCodec()
		{
			return BuildEntityXmlCodec(typeof(BoatPrototype));
		}

		/// <summary>
		/// A raft leaves the player partly in water; every other type, unknown values included,
		/// counts as out of water.
		/// </summary>
		public HeatSimulation.PlayerWaterPosition PlayerWaterPosition
		{
			get
			{
				switch (BoatType)
				{
				case Boat_Type.BASIC:
				case Boat_Type.SHIP:
					return HeatSimulation.PlayerWaterPosition.OutOfWater;
				case Boat_Type.RAFT:
					return HeatSimulation.PlayerWaterPosition.InWaterPartially;
				default:
					return HeatSimulation.PlayerWaterPosition.OutOfWater;
				}
			}
		}

		public override void OnBeginPlay()
		{
			// Expects the first world prefab to have a ShipScriptData component and children named
			// Char_spot and AnchorLever_spot.
			if (BoatType == Boat_Type.SHIP)
			{
				GameObject prefab = base.WorldPrefabs[0].Prefab;
				ShipScriptData shipScriptData = prefab.GetComponentInChildren<ShipScriptData>();
				// Slot 0 is the helm, slot 1 the anchor lever, and each ladder position follows
				// from slot 2. For example, 3 ladder positions give 5 entries, with ladders in
				// slots 2 to 4.
				_defaultParts = new CachedPartData[2 + shipScriptData.LadderPositions.Length];
				Transform charSpot = prefab.transform.FindChild("Char_spot");
				_defaultParts[0].Entity = DefaultHelm;
				_defaultParts[0].LocalOrientation = Quaternion.identity;
				_defaultParts[0].LocalPosition = charSpot.localPosition;
				Transform anchorLeverSpot = prefab.transform.FindChild("AnchorLever_spot");
				_defaultParts[1].Entity = DefaultAnchorLever;
				_defaultParts[1].LocalOrientation = Quaternion.identity;
				_defaultParts[1].LocalPosition = anchorLeverSpot.localPosition;
				for (int i = 0; i < shipScriptData.LadderPositions.Length; i++)
				{
					_defaultParts[i + 2].Entity = DefaultLadder;
					_defaultParts[i + 2].LocalOrientation = shipScriptData.LadderPositions[i].localRotation;
					_defaultParts[i + 2].LocalPosition = shipScriptData.LadderPositions[i].localPosition;
				}
			}
		}
	}
}
