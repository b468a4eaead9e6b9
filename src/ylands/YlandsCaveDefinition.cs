/*
 * Declares the serialized data that configures cave generation. A cave definition lists weighted
 * structure rule sets, a default biotope and optional entrance-area biotopes, biotope area rules,
 * and per-biotope count limits. Biotope and structure fields are stored as references to other
 * definitions rather than inline.
 */
using System;
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public class BiotopeCountLimit
	{
		[SerializeAsReference]
		[ReferenceEditor]
		public Biotope BiotopeToLimit;
		public VectorI2 MaxBiotopesPerYland;
		[SerializeAsReference]
		[ReferenceEditor]
		public Biotope OverridingBiotope;
	}

	[DataVersion(0)]
	public class StructureWithProbability : IRouletteWheelPair
	{
		[SerializeAsReference]
		[ReferenceEditor]
		public CaveStructure StructureRules;
		/// <summary>
		/// Read through IRouletteWheelPair as the selection weight for StructureRules; it defaults
		/// to 1.
		/// </summary>
		public float Probability = 1.0f;

		float IRouletteWheelPair.Probability
		{
			get { return Probability; }
		}

		object IRouletteWheelPair.TargetObject
		{
			get { return StructureRules; }
		}
	}

	[DataVersion(0)]
	public class CaveDefinition : DataDefinition
	{
		public bool DoNotChangeVoxelTypeNearCaveEntrance;
		public StructureWithProbability[] Structures;

		[SerializeAsReference]
		[ReferenceEditor]
		public Biotope DefaultBiotope;
		public float AtLeastOneEntranceOnSurfaceProbability;
		[SerializeAsReference]
		[ReferenceEditor(Optional = true)]
		public Biotope EntranceSurroundingBiotope;
		[SerializeAsReference]
		[ReferenceEditor(Optional = true)]
		public Biotope EntranceBiggerSurroundingBiotope;
		public BiotopeArea BiotopeRules;
		public BiotopeCountLimit[] BiotopeLimits;
		
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			// Reference-bound fields get a reference codec for cave definitions, and any other
			// binding throws an exception that names the attribute type.
			if (pa is SerializeAsReferenceAttribute)
				return MakeReferenceXmlCodec(DataDefinitionType.CAVE_DEFINITION);
			else
				throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}

		public sealed override DataDefinitionType Type { get { return DataDefinitionType.CAVE_DEFINITION; } }
	}
}
