using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public class Biotope : DataDefinition
	{
		// Layers that shapes the look of the Biotope
		[SerializeAsReference]
		[ReferenceEditor]
		public Voxel TopLayer;
		/// <summary>
		/// Depth of the top layer before BottomLayer takes over.
		/// </summary>
		public int TopLayerDepth;
		[SerializeAsReference]
		[ReferenceEditor]
		public Voxel BottomLayer;

		[SerializeAsReference]
		[ReferenceEditor]
		public AmbientAudio AudioAmbientDef;

		// If iti's snowed the top layer should change to snow
		public bool SnowCover;

		// Other Biomes
		[SerializeAsReference]
		[ReferenceEditor]
		public Biotope BiotopeRock;
		[SerializeAsReference]
		[ReferenceEditor]
		public Biotope WetBeach;

		// Voxels in the biome and their respective colors in the minimap and the minitemple
		[DictionaryEditor(CanEditValues = true, NoValueInAddField = true)]
		[SerializeAsReference(Target = RAT.Keys)]
		[ReferenceEditor(Target = RAT.Keys)]
		public System.Collections.Generic.Dictionary<Voxel, BiomeColors> VoxelColors;

		// Animals that inhabit the Biome
		public BiotopeAnimalOccurence[] AnimalOccurences;

		// Entities that inhabit or decorate the Biome
		public VectorI2 EntitySpawnChance;
		/// <summary>
		/// Only the values are serialized as references here, whereas VoxelColors serializes its
		/// keys as references.
		/// </summary>
		[SerializeAsReference(Target = RAT.Values)]
		[ReferenceEditor(Target = RAT.Values)]
		public SpawnDefinition[] EntityOccurences;


		/// <summary>
		/// Returns the raw Name with no translation lookup.
		/// </summary>
		public string GetTranslatableName()
		{
			return Name;
		}

		/// <summary>
		/// Only reference bindings are supported. Any other binding type throws.
		/// </summary>
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
				return MakeReferenceXmlCodec(DataDefinitionType.BIOTOPE);

			throw new System.Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}

		public sealed override DataDefinitionType Type => DataDefinitionType.BIOTOPE;

		public override string ToString()
		{
			return "Biotope: " + Name;
		}
	}

	// Lets the designer choose a biotope in the editor
	public class BiotopeIDAttribute : ReferenceEditorAttribute
	{
	}
}
