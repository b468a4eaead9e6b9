/*
 * Pairs a voxel's Type id with its Volume byte; this struct is the element of every chunk array.
 * Get returns the raw Volume (0 to 255) as a float, without the 2/255 scaling that TerrainDatas
 * applies.
 */
using System;

namespace TerrainEngine
{
    /// <summary>
    /// Typeやvolumeデータ
    /// </summary>
    public struct ByteData
    {
        public byte Type;
        public byte Volume;

        public ByteData(byte Type, byte Volume)
        {
            this.Type = Type;
            this.Volume = Volume;
        }

        public void Get(ref byte T, ref float V)
        {
            T = Type;
            V = Volume;
        }

        public void Set(byte T, byte V)
        {
            Type = T;
            Volume = V;
        }

        public override string ToString()
        {
            return String.Format("[t={0}, v={1}]", Type.ToString(), Volume.ToString());
        }
    }
}
