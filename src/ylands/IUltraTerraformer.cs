namespace ylands
{
    /// <summary>
    /// Terraforming tool settings: size, mode, shape and voxel types used when morphing.
    /// </summary>
    public interface IUltraTerraformer
    {
        /// <summary>
        /// Gets or sets the size of the morph.
        /// </summary>
        /// <value>
        /// The size of the morph.
        /// </value>
        float MorphSize { get; set; }

        /// <summary>
        /// Gets or sets the morph mode.
        /// </summary>
        /// <value>
        /// The morph mode.
        /// </value>
        UltraTerraformingContext.Mode MorphMode { get; set; }

        /// <summary>
        /// Gets or sets the morph shape.
        /// </summary>
        /// <value>
        /// The morph shape.
        /// </value>
        UltraTerraformingContext.Shape MorphShape { get; set; }

        /// <summary>
        /// Gets or sets the type of the morph voxel.
        /// </summary>
        /// <value>
        /// The type of the morph voxel.
        /// </value>
        AssetID MorphVoxelType { get; set; }

        /// <summary>
        /// Gets or sets the solid voxel type id.
        /// </summary>
        int SolidVoxelId { get; set; }

        /// <summary>
        /// Gets the last clipped voxel ids.
        /// </summary>
        int[] LastSolidVoxelId { get;}
    }
}
