/*
 * Holds the editor's current terraforming brush settings (size, mode, shape and voxel type) and
 * invokes a matching Action from every setter, so listeners can react to each change.
 */
using System;

namespace ylands.scripts
{
    public class EditorUltraTerraformer : IUltraTerraformer
    {
        private float m_MorhpSize;
        private UltraTerraformingContext.Mode m_Mode;
        private UltraTerraformingContext.Shape m_Shape;
        private AssetID m_VoxelType;

        /// <summary>
        /// Each callback starts as an empty delegate, so setters can invoke it without a null
        /// check. Setters fire even when the assigned value equals the old one.
        /// </summary>
        public Action OnShapeChanged = delegate() { };
        public Action OnShapeSizeChanged = delegate() { };
        public Action OnVoxedlTypeChanged = delegate() { };
        public Action OnOperationTypeChanged = delegate() { };

        /// <summary>
        /// Defaults are size 1, AddVolume mode, a sphere shape and an invalid voxel type until one
        /// is chosen.
        /// </summary>
        public EditorUltraTerraformer()
        {
            this.m_MorhpSize = 1F;
            this.m_Mode = UltraTerraformingContext.Mode.AddVolume;
            this.m_Shape = UltraTerraformingContext.Shape.Sphere;
            this.m_VoxelType = AssetID.INVALID;
        }

        public float MorphSize
        {
            get { return this.m_MorhpSize; }
            set
            {
                this.m_MorhpSize = value;
                this.OnShapeSizeChanged();
            }
        }

        public UltraTerraformingContext.Mode MorphMode
        {
            get { return this.m_Mode; }
            set
            {
                this.m_Mode = value;
                this.OnOperationTypeChanged();
            }
        }

        public UltraTerraformingContext.Shape MorphShape
        {
            get { return this.m_Shape; }
            set
            {
                this.m_Shape = value;
                this.OnShapeChanged();
            }
        }

        public AssetID MorphVoxelType
        {
            get { return this.m_VoxelType; }
            set
            {
                this.m_VoxelType = value;
                this.OnVoxedlTypeChanged();
            }
        }

        /// <summary>
        /// Fixed at five slots; the getter returns this same instance rather than a copy.
        /// </summary>
        private readonly int[] _lastSolidVoxelId = new int[5];


        private int _solidVoxelId;

        public int SolidVoxelId { get { return this._solidVoxelId; } set { this._solidVoxelId = value; } }

        public int[] LastSolidVoxelId { get { return this._lastSolidVoxelId; } }
    }
}
