using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

using ylands.persistence;

using PDebug           = System.Diagnostics.Debug;
using PDebuggableAttr  = System.Diagnostics.DebuggableAttribute;
using PConditional     = System.Diagnostics.ConditionalAttribute;

namespace ylands
{
    #region struct: GeneratedEntitySpawnData

    /// <summary>
    /// Represents an entity in the world. 
    /// Id is a type that references the actual stuff that this spawns. 
    /// Position is made optional because it can be deduced from the array position.
    /// Scale and rotation are stored in limited space as byte instead of float to save memory. Get/Set to get the full float.
    /// </summary>
    public struct GeneratedEntitySpawnData
    {
        public SpawnDefinition Definition;
        public byte QuantizedRotationY;
        public byte QuantizedScale;

        const float MaxScale = 10.0f;
        const float MaxAngle = 359.0f;

        public float Scale
        {
            get
            {
                // 0..255 maps linearly to 0..10. Each step is about 0.039, so for example a stored
                // 128 reads back as about 5.02.
                return (float)QuantizedScale * MaxScale / 255.0f;
            }

            set
            {
                // Values outside 0..10 are clamped. The cast truncates, so the value read back can
                // be up to one step lower.
                QuantizedScale = (byte)(Mathf.Clamp(value, 0.0f, MaxScale) * 255.0f / MaxScale);
            }
        }

        public Vector3 GetScaleVector()
        {
            var s = Scale;
            return new Vector3(s, s, s);
        }

        public float RotationY
        {
            get
            {
                // 0..255 maps to 0..359 degrees, at about 1.41 degrees per step.
                return (float)QuantizedRotationY / 255.0f * MaxAngle;
            }

            set
            {
                QuantizedRotationY = (byte)(Mathf.Clamp(value, 0.0f, MaxAngle) / MaxAngle * 255.0f);
            }
        }

        public void Write (BinarySerializer bs)
        {
            AssetID id = Definition.ID;
            uint assetid = (uint)id.m_Id;
            // IDs below 128 take a single byte. Larger IDs are written as marker byte 128 followed
            // by a 4-byte int, so 128 itself never denotes an ID directly.
            if (assetid < 128)
                bs.Write((byte) id);
            else
            {
                // hack - to be able to write ULONGS that to be backwards reading compat would be 24bits at least we use marker byte 128 to indicate following int
                bs.Write((byte)128);
                bs.Write((int)id);
            }
            // The read order must match this write order: ID, rotation, then scale.
            bs.Write(QuantizedRotationY);
            bs.Write(QuantizedScale);
            // Position itself is no longer written
        }

        /// <summary>
        /// Reads what Write wrote: a one-byte id, or marker 128 and an int id, then rotation and
        /// scale. An id with no spawn definition leaves Definition null.
        /// </summary>
        public static GeneratedEntitySpawnData Read(BinaryDeserializer bs)
        {
            var data = new GeneratedEntitySpawnData();
            int id = bs.ReadByte();
            if (id == 128)
                id = bs.ReadInt();
            data.Definition = g.DB.GetSpawnDefinition(new AssetID(id));
            data.QuantizedRotationY = bs.ReadByte();
            data.QuantizedScale = bs.ReadByte();
            return data;
        }

    }

    #endregion // struct GeneratedEntitySpawnData

    /// <summary>
    /// Abstract base class for all classes that generates an elevation map for a yland.
    /// </summary>
    public abstract class HeightMapGenerator
    {
        public abstract float GetRealHeight(float x, float z);
        public abstract void GetRealHeight(LibNoise.ModuleInput input, LibNoise.ModuleOutput output, ref LibNoise.ModuleComputeContext context);

        public abstract void GetHeight(Vector3[] input, float[] output, int start, int end);
        public abstract void GetHeight(LibNoise.ModuleInput input, LibNoise.ModuleOutput output, ref LibNoise.ModuleComputeContext context);

        public abstract float GetHeight(int WorldX, int WorldZ);
        public abstract float GetHeight(float WorldX, float WorldZ);

        public readonly VectorI3 WorldOffset = new VectorI3(0, 0, 0);

        public const float RockSlopeLimit = 75f;
        public const float WetSandHeightLimit = 2.7f;

        public abstract LibNoise.IModule ShapeNoise
        {
            get;
        }
        public abstract LibNoise.IModule HeightNoise
        {
            get;
        }
    }
}
