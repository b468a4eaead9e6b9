/*
 * Holds the serialized configuration for the old vein generator: a list of vein occurrences per
 * biotope, loaded from an XML text asset. Each VeinOldOccurence supplies noises, thresholds and
 * depths, which VeinOldGenerator.SetupYlandVeinGenerator copies into its runtime arrays.
 */
namespace ylands
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using ylands.persistence;

    public sealed class VeinOldGeneratorConfig
    {
        public const string ResourceFolder = "Definitions/VeinGenerators/";
        
        [ReferenceEditor(Target = RAT.ToContext)]
        [DictionaryEditor(CanEditValues = true, NoValueInAddField = true, InlineFields = true, ValueName = "[Veins in biotope]", SlimStyle = true)]
        [SerializeAsReference(Target = RAT.ToContext)]
        public Dictionary<Biotope, VeinOldOccurence[]> Occurances;

        public static VeinOldGeneratorConfig LoadByPath(DataSource db, string path) {
            // A path outside the vein folder keeps only its file name and is redirected to
            // ResourceFolder. For example, "a/b/veins" becomes "Definitions/VeinGenerators/veins".
            // A path without '/' is used whole.
            if (!path.Contains("VeinGenerators")) {
                path = ResourceFolder + path.Substring(path.LastIndexOf('/') + 1);
            }
            TextAsset asset = Base.Assets.AssetManager.Instance.Load<TextAsset>(path);
            return (VeinOldGeneratorConfig)XmlPersistence.ReadStringAsObject(asset.text, db._GetLoadContextChecked());
        }
    }

    public sealed class VeinOldOccurence
    {
        [ReferenceEditor]
        public Voxel VeinVoxel;

        public INoiseFactory OccurrenceNoise;
        public float VeinTreshold;
        public bool UseOccurenceNoiseForSurface;

        /// <summary>
        /// Only read when UseOccurenceNoiseForSurface is false. Its value is compared against
        /// VeinSurfaceTreshold.
        /// </summary>
        public INoiseFactory SurfaceNoise;
        public float VeinSurfaceTreshold;

        public INoiseFactory TopStructureNoise;
        public INoiseFactory BottomStructureNoise;

        /// <summary>
        /// With these defaults, a vein sits on the surface one voxel high and clears the voxels
        /// above it.
        /// </summary>
        public bool OnSurface = true;
        public bool ClearTopLayer = true;
        public bool TopStructureOnSurface = true;
        public int AboveSurface = 1;
        public int VeinDepth = 1;
        public int VeinStrength = 1;
        public float TopStructureScale = 1;
        public float BottomStructureScale = 1;
    }
}
