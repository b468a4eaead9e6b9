/*
 * Runtime forms of biome conditions and rules. Each condition class reads one measurement from a
 * BiomePiece, or from a CaveBiomePiece for the cave ones, and reports whether it equals the stored
 * m_value1 exactly. BiomeRuleImpl and BiotopeRuleImpl hold an array of such conditions and accept
 * a piece only when every one of them holds. Each rule also carries the biomes or biotopes, with
 * their percentages, that belong to it.
 */
namespace ylands
{
    internal class BiomeAspectConditionEqual : BiomeConditionImpl
    {
		public BiomeAspectConditionEqual(float value1) : base(value1, value1)
		{
		}
        public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// Exact float comparison: a stored 90 matches an aspect of 90 but not 89.99.
			return biomePiece.aspect == m_value1;
		}
	}

	internal class BiomeAspectOrientationConditionEqual : BiomeConditionImpl
	{
		public BiomeAspectOrientationConditionEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.aspectOrientation == m_value1;
		}
	}

    /// <summary>
    /// Keeps the two bounds of a condition; every subclass shown passes the same value for both and
    /// reads only m_value1.
    /// </summary>
    internal abstract class BiomeConditionImpl : IBiomeConditionImpl
	{
		protected float m_value1;
		protected float m_value2;

		/// <summary>
		/// Called by the rule classes once per condition while checking a piece.
		/// </summary>
		public abstract bool IsFulfilled(BiomePiece biomePiece);

		public BiomeConditionImpl(float value1, float value2)
		{
			m_value1 = value1;
			m_value2 = value2;
		}
	}

	internal class BiomeHeightAvgConditionEqual : BiomeConditionImpl
    {
		public BiomeHeightAvgConditionEqual(float value1) : base(value1, value1)
		{
		}
        public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.heightAvg == m_value1;
		}
	}

	internal class BiomeHeightMaxConditionEqual : BiomeConditionImpl
	{
		public BiomeHeightMaxConditionEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.heightMax == m_value1;
		}
	}

	internal class BiomeHeightMinConditionEqual : BiomeConditionImpl
	{
		public BiomeHeightMinConditionEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.heightMin == m_value1;
		}
	}

	internal class BiomeOrientationConditionEqual : BiomeConditionImpl
	{
		public BiomeOrientationConditionEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// Orientation is compared as a single value, with no wrap-around between 315 and 45
			// done here.
			return biomePiece.orientation == m_value1;
		}
	}


    public class BiomeRuleImpl
    {
        public IBiomeConditionImpl[] Conditions;
        public BiomePercentagePair[] Biomes;
        /// <summary>
        /// Checks conditions in array order and stops at the first false, so later conditions are
        /// not evaluated. An empty array gives true, and a null array throws NullReferenceException
        /// on Conditions.Length.
        /// </summary>
        public bool RuleCondition(BiomePiece biomePiece)
		{
			bool condition = true;
			for (int j = 0; j < Conditions.Length && condition; j++)
			{
				condition = condition && Conditions[j].IsFulfilled(biomePiece);
			}

			return condition;
		}
	}

	internal class BiomeSteepnessConditionEqual : BiomeConditionImpl
    {
		public BiomeSteepnessConditionEqual(float value1) : base(value1, value1)
		{
		}
        public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.steepness == m_value1;
		}
	}

    internal class BiotopeDistanceToBiomeBorderEqual : BiomeConditionImpl
    {
		public BiotopeDistanceToBiomeBorderEqual(float value1) : base(value1, value1)
		{
		}
        public override bool IsFulfilled(BiomePiece biomePiece)
		{
			return biomePiece.distanceToBiomeBorder == m_value1;
		}
	}


    public class BiotopeRuleImpl
    {
        public IBiomeConditionImpl[] Conditions;
        public BiotopePercentagePair[] Biotopes;
        /// <summary>
        /// Same all-of test as BiomeRuleImpl.RuleCondition, with the same empty and null behaviour.
        /// </summary>
        public bool RuleCondition(BiomePiece biomePiece)
		{
			bool condition = true;
			for (int j = 0; j < Conditions.Length && condition; j++)
			{
				condition = condition && Conditions[j].IsFulfilled(biomePiece);
			}

			return condition;
		}
	}

	internal class CaveBiotopeBiggestRadiusEqual : BiomeConditionImpl
    {
		public CaveBiotopeBiggestRadiusEqual(float value1) : base(value1, value1)
		{
		}
        public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// The as cast yields null for a piece that is not a CaveBiomePiece, and reading the
			// field then throws NullReferenceException, so the cave conditions need cave pieces.
			CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
			return caveBiomePiece.biggestRadius == m_value1;
		}
	}

	internal class CaveBiotopeDangerEqual : BiomeConditionImpl
	{
		public CaveBiotopeDangerEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// Like the other cave conditions, this needs a CaveBiomePiece.
			CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
			return caveBiomePiece.danger == m_value1;
		}
	}

	internal class CaveBiotopeEndDistanceEqual : BiomeConditionImpl
	{
		public CaveBiotopeEndDistanceEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			// Like the other cave conditions, this needs a CaveBiomePiece.
			CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
			return caveBiomePiece.distanceToCaveEnd == m_value1;
		}
	}

	internal class CaveBiotopeEntranceDistanceEqual : BiomeConditionImpl
	{
		public CaveBiotopeEntranceDistanceEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
			return caveBiomePiece.distanceToCaveEntrance == m_value1;
		}
	}

	internal class CaveBiotopeRoomDistanceEqual : BiomeConditionImpl
	{
		public CaveBiotopeRoomDistanceEqual(float value1) : base(value1, value1)
		{
		}
		public override bool IsFulfilled(BiomePiece biomePiece)
		{
			CaveBiomePiece caveBiomePiece = biomePiece as CaveBiomePiece;
			return caveBiomePiece.distanceToCaveRoom == m_value1;
		}
	}
}
