/*
 * Describes one terrain test for choosing biomes or biotopes: a measured quantity (Type), a
 * comparison (Operator) and a Value that is either a number or a named band such as Highlands.
 * GetValidInterval turns these into a range [value1, value2]. It first resolves a named band
 * through the private helper that matches Type, then opens one side of the range to float.MinValue
 * or float.MaxValue according to the operator. A value that cannot be parsed logs an error and
 * yields [0, 0].
 */
using System;
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    public class BiomeCondition
    {
        /// <summary>
        /// Only the height, orientation/aspect, steepness and border-distance types have named
        /// bands; the cave types accept plain numbers only.
        /// </summary>
        public enum EType {
            HeightAverage,
            HeightMin,
            HeightMax,
            Steepness,
            Orientation,
            Aspect,
            AspectOrientation,
            DistanceToBiomeBorder,
            CaveSmallestRadius,
            CaveBiggestRadius,
            CaveEntranceDistance,
            CaveEndDistance,
            CaveRoomDistance,
            CaveDanger
        }

        public enum EHeight {
            Coastline,
            Lowlands,
            Highlands,
            Mountains
        }

        public enum ESteepness {
            Flat,
            Slope,
            Steep
        }

        public enum EOrientation {
            North,
            East,
            South,
            West
        }

        public enum EDistanceToBorder {
            Border,
            Inside
        }

        public enum EOperator {
            Equal,
            GreaterThan,
            LessThan,
            GreaterOrEqualThan,
            LessOrEqualThan
        }


        public BiomeCondition.EType Type;
        public BiomeCondition.EOperator Operator;
        /// <summary>
        /// Parsed first as a float, otherwise as a member name of the enum that matches Type.
        /// </summary>
        public string Value = string.Empty;


		/// <summary>
		/// Writes the range into the two ref arguments; an Operator outside the five handled
		/// members leaves them as they were passed in.
		/// </summary>
		public void GetValidInterval(ref float value1, ref float value2)
		{
			// float.TryParse writes 0 to value when it fails, so a failed parse with no matching
			// band leaves value equal to value3.
			float value = 0;
			float value3 = 0;

			//Check if it's a number
			if (float.TryParse(Value, out value))
			{
				value3 = value;
			}
			else
			{
				//Otherwise it should be an enum value with an interval pertaining to the type
				switch (Type)
				{
					case BiomeCondition.EType.HeightAverage:
					case BiomeCondition.EType.HeightMin:
					case BiomeCondition.EType.HeightMax:
						// Enum.Parse throws on an unknown name; the catch keeps both bounds at 0,
						// which the equality check below treats as no band found.
						try
						{
							BiomeCondition.EHeight height = (BiomeCondition.EHeight)Enum.Parse(typeof(BiomeCondition.EHeight), Value);
							GetHeightInterval(height, ref value, ref value3);
						}
						catch (Exception) { }
						break;

					case BiomeCondition.EType.Orientation:
					case BiomeCondition.EType.Aspect:
					case BiomeCondition.EType.AspectOrientation:
						try
						{
							BiomeCondition.EOrientation orientation = (BiomeCondition.EOrientation)Enum.Parse(typeof(BiomeCondition.EOrientation), Value);
							GetOrientationInterval(orientation, ref value, ref value3);
						}
						catch (Exception) { }
						break;

					case BiomeCondition.EType.Steepness:
						try
						{
							BiomeCondition.ESteepness steepness = (BiomeCondition.ESteepness)Enum.Parse(typeof(BiomeCondition.ESteepness), Value);
							GetSteepnessInterval(steepness, ref value, ref value3);
						}
						catch (Exception) { }
						break;
					case BiomeCondition.EType.DistanceToBiomeBorder:
						try
						{
							BiomeCondition.EDistanceToBorder distanceToBorder = (BiomeCondition.EDistanceToBorder)Enum.Parse(typeof(BiomeCondition.EDistanceToBorder), Value);
							GetDistanceToBorderInterval(distanceToBorder, ref value, ref value3);
						}
						catch (Exception) { }
						break;
				}
			}

			//If no interval was found, the value has to be a plain number
			if (value == value3)
			{
				// Reached both for plain numbers and for failed lookups, and the second parse
				// tells the two apart; every named band has distinct bounds, so a band never lands
				// here.
				if (!float.TryParse(Value, out value))
				{
					Debug.LogError("Not valid value for biome condition: " + Value);
					value1 = 0;
					value2 = 0;
					return;
				}
				value3 = value;
			}

			// Greater operators open upward from the band's upper or lower bound, and lesser ones
			// open downward to its lower or upper bound. Example: Highlands (18 to 33) with
			// GreaterThan gives [33, MaxValue], and with LessOrEqualThan gives [MinValue, 33]. For
			// a plain number both bounds are equal, so GreaterThan and GreaterOrEqualThan give the
			// same range.
			switch (Operator)
			{
				case EOperator.Equal:
					value1 = value;
					value2 = value3;
					break;
				case EOperator.GreaterThan:
					value1 = value3;
					value2 = float.MaxValue;
					break;
				case EOperator.GreaterOrEqualThan:
					value1 = value;
					value2 = float.MaxValue;
					break;
				case EOperator.LessThan:
					value1 = float.MinValue;
					value2 = value;
					break;
				case EOperator.LessOrEqualThan:
					value1 = float.MinValue;
					value2 = value3;
					break;
			}
		}

		/// <summary>
		/// North spans 315 to 45, so its first bound is larger than its second, and Equal keeps
		/// that order.
		/// </summary>
		private void GetOrientationInterval(BiomeCondition.EOrientation orientation, ref float value1, ref float value2)
		{
			switch (orientation)
			{
				case EOrientation.North:
					value1 = 315;
					value2 = 45;
					break;
				case EOrientation.East:
					value1 = 45;
					value2 = 135;
					break;
				case EOrientation.South:
					value1 = 135;
					value2 = 225;
					break;
				case EOrientation.West:
					value1 = 225;
					value2 = 315;
					break;
			}
		}
		/// <summary>
		/// Border and Inside meet at 1.5.
		/// </summary>
		private void GetDistanceToBorderInterval(BiomeCondition.EDistanceToBorder distanceToBorder, ref float value1, ref float value2)
		{
			switch (distanceToBorder)
			{
				case EDistanceToBorder.Border:
					value1 = float.MinValue;
					value2 = 1.5f;
					break;
				case EDistanceToBorder.Inside:
					value1 = 1.5f;
					value2 = float.MaxValue;
					break;
			}
		}

        /// <summary>
        /// Steepness bands meet at 10 and 20.
        /// </summary>
        private void GetSteepnessInterval(BiomeCondition.ESteepness steepness, ref float value1, ref float value2)
		{
			switch (steepness)
			{
				case ESteepness.Flat:
					value1 = float.MinValue;
					value2 = 10;
					break;
				case ESteepness.Slope:
					value1 = 10;
					value2 = 20;
					break;
				case ESteepness.Steep:
					value1 = 20;
					value2 = float.MaxValue;
					break;
			}
		}

		/// <summary>
		/// Height bands meet at 3, 18 and 33.
		/// </summary>
		private void GetHeightInterval(BiomeCondition.EHeight height, ref float value1, ref float value2)
		{
			switch (height)
			{
				case EHeight.Coastline:
					value1 = float.MinValue;
					value2 = 3;
					break;
				case EHeight.Lowlands:
					value1 = 3;
					value2 = 18;
					break;
				case EHeight.Highlands:
					value1 = 18;
					value2 = 33;
					break;
				case EHeight.Mountains:
					value1 = 33;
					value2 = float.MaxValue;
					break;
			}
		}
	}
}
