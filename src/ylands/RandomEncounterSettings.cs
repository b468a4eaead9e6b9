/*
 * Holds the limits on encounter counts per yland size and density. Each of five size tiers has
 * normal-density and high-density minimum and maximum counts for big and small encounters, and
 * GetConstraints picks the tier first and then the density. The settings also carry the radius for
 * under-water encounter marks.
 */
using System;
using UnityEngine;

namespace ylands
{
	[DataVersion(0)]
	public class YlandSizeDensityConstraints
	{
		public int MinBigEncounters = 0;
		public int MaxBigEncounters = 0;
		public int MinSmallEncounters = 0;
		public int MaxSmallEncounters = 0;
	}

	[DataVersion(0)]
	public class YlandSizeConstraints
	{
		public YlandSizeDensityConstraints NormalDensity;
		public YlandSizeDensityConstraints HighDensity;
	}

	[DataVersion(0)]
	public class RandomEncounterSettings : DataDefinition
	{
		public YlandSizeConstraints YlandSize1;
		public YlandSizeConstraints YlandSize2;
		public YlandSizeConstraints YlandSize3;
		public YlandSizeConstraints YlandSize4;
		public YlandSizeConstraints YlandSize5;

		public float UnderWaterEncounterMarksRadius = 10.0f;

		public YlandSizeDensityConstraints GetConstraints(int ylandSize, int density)
		{
			YlandSizeConstraints consts = YlandSize1;

			// Size 0 shares tier 1. Any size below 0 or above 5 logs an error and falls back to
			// YlandSize1 from the initial assignment.
			switch (ylandSize)
			{
				case 0:
				case 1:
					consts = YlandSize1;
					break;
				case 2:
					consts = YlandSize2;
					break;
				case 3:
					consts = YlandSize3;
					break;
				case 4:
					consts = YlandSize4;
					break;
				case 5:
					consts = YlandSize5;
					break;
				default:
					Debug.LogError("There are no constraints for " + ylandSize);
					break;
			}

			// Only density 1 selects normal; every other value, including 0, selects high. For
			// example, (3, 2) returns YlandSize3.HighDensity.
			if (density == 1)
			{
				return consts.NormalDensity;
			}
			else
			{
				return consts.HighDensity;
			}
		}

		public override DataDefinitionType Type { get { return DataDefinitionType.RANDOM_ENCOUNTER_SETTINGS; } }
	}
}
