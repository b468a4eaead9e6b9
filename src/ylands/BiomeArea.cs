/*
 * Defines a biome area: the landscapes it may use, biotope rules for land and sea, caves, ore
 * veins, heat, globe colour, height multipliers and graphics settings. Each referenced definition
 * is serialized as a reference. It also supplies its single translatable string, the name, to the
 * language manager.
 */
using System;
using System.Collections.Generic;
using ylands.persistence;
using UnityEngine;

namespace ylands
{
	[DataVersion(0)]
    public class VeinOccurrence
    {
        [SerializeAsReference, ReferenceEditor]
        public Vein Vein;
		public float VeinsDensity;
		public int MinVeinCount;
		public int MaxVeinCount;

        /// <summary>
        /// Defaults for a new occurrence: density 15 and a vein count range of 1 to 99.
        /// </summary>
        public VeinOccurrence()
        {
            VeinsDensity = 15;
            MinVeinCount = 1;
            MaxVeinCount = 99;
        }
    }

    [DataVersion(0)]
    public class BiomeArea : DataDefinition, ITranslatableDataDefinition
    {
        #region public members

        public enum TranslatableStringID
        {
            Name = 0
        }

        public bool StartingBiomeInExplore;

        public bool MandatoryInExplore;

		[SerializeAsReference, ReferenceEditor]
		public LandscapeDefinition DefaultLandscape;

		public float DefaultLongitude;

		public float DefaultLatitude;

        [SerializeAsReference(Target = RAT.Value), ReferenceEditor(Target = RAT.Value)]
        public LandscapeDefinition[] ValidLandscapes;

        [SerializeAsReference, ReferenceEditor(Group = "Biotope rules")]
        public Biotope SeaBiotope;

		[Editor(Group = "Biotope rules")]
		public BiomeRule[] Rules;

        /// <summary>
        /// Both the Biome keys and the BiotopeArea values are serialized as references.
        /// </summary>
        [SerializeAsReference(Target = RAT.Both), ReferenceEditor(Target = RAT.Both), DictionaryEditor(CanEditValues = true, NoValueInAddField = true, Group = "Biotope rules")]
        public Dictionary<Biome, BiotopeArea> BiomeRule;

		[Editor(Group = "Biotope rules")]
		public BiomeRule[] SeaRules;

        [SerializeAsReference(Target = RAT.Both), ReferenceEditor(Target = RAT.Both), DictionaryEditor(CanEditValues = true, NoValueInAddField = true, Group = "Biotope rules")]
        public Dictionary<Biome, BiotopeArea> SeaBiomeRule;

        [Editor(Group = "Biotope rules")]
		public VectorI2 EntityGlobalSpawnChance;


        [SerializeAsReference(Target = RAT.Value), ReferenceEditor(Target = RAT.Value)]
        public CaveDefinition[] Caves;

		/// <summary>
		/// Unless data sets them, the globe colour starts black, both height multipliers start at 1
		/// and sea generation is on.
		/// </summary>
		public Color GlobeColor = Color.black;

		public float HeightMinMultiplier = 1.0f;

		public float HeightMaxMultiplier = 1.0f;

		public VeinOccurrence[] Veins;
		public BiomeHeat Heat;

        [Editor(Group = "Graphics")]
        public string EffectCameraName;

        [SerializeAsReference(Target = RAT.Key), ReferenceEditor(Target = RAT.Key)]
        [SerializeAsReference(Target = RAT.Both), ReferenceEditor(Target = RAT.Both), DictionaryEditor(CanEditValues = true, NoValueInAddField = true, Group = "Graphics")]
        public Dictionary<Voxel, Biotope> DefaultVoxelColors;

        public ItemCountPair[] SpecificInitalItems;

		public bool GenerateSea = true;		
		#endregion

        /// <summary>
        /// Fields bound with SerializeAsReference are written as references to BIOME_AREA
        /// definitions, and any other binding throws.
        /// </summary>
        protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
            {
                return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.BIOME_AREA);
            }
            else
            {
                throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
            }
        }

        public sealed override DataDefinitionType Type
        {
            get { return DataDefinitionType.BIOME_AREA; }
        }

        #region internal members
        /// <summary>
        /// Looks up the translated name by the ID built in GetTranslatableID and falls back to the
        /// untranslated Name when the language manager reports no translation.
        /// </summary>
        public string NameTr
        {
            get
            {
                {
                    bool translationExists;
                    var name = g.LangManager.GetBiomeTr(GetTranslatableID((int)TranslatableStringID.Name), out translationExists);
                    return translationExists ? name : Name;
                }
            }
        }

        /// <summary>
        /// Exactly one translatable string exists. The two methods below ignore stringID and always
        /// describe the name.
        /// </summary>
        public int GetTranslatableStringCount()
        {
            return 1;
        }

        public string GetTranslatableString(int stringID)
        {
            return Name;
        }

        /// <summary>
        /// Builds the key from the definition ID, so an area whose ID is 7 gets "BiomeArea=7.Name".
        /// </summary>
        public string GetTranslatableID(int stringID)
        {
            return $"BiomeArea={ID}.Name";
        }

        #endregion
    }
}
