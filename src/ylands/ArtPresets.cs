/*
 * Holds named references to the ArtKit bundles used for gameplay events: destroying,
 * disintegrating, attacking, contact on drop or throw, placing items, digging, terrain
 * modification, and a tree falling and landing. Each is serialized as a reference to another
 * definition.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public class ArtPresets : DataDefinition
    {
        #region fields
        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle DestroyArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle DisintegrateArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle AttackArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle DropContactArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle ThrowContactArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle ItemPlaceArt;

        [SerializeAsReference, ReferenceEditor(Description = "When you LMB at terrain in an attempt to dig")]
        public ArtKitBundle IndividualDigArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle TerrainModificationArt;

        /// <summary>
        /// This is a single ArtKit rather than a bundle, so breaking an item always gets the same
        /// kit, with no per item or per entity lookup.
        /// </summary>
        [SerializeAsReference, ReferenceEditor]
        public ArtKit ItemBreakArt;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle FallingTree;

        [SerializeAsReference, ReferenceEditor]
        public ArtKitBundle TreeFallImpact;

        #endregion

        public override DataDefinitionType Type
        {
            get { return DataDefinitionType.ART_PRESETS; }
        }
    }
}
