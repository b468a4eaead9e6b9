/*
 * Wraps an int id as a value type, so ids compare, sort and hash by that int alone and don't mix
 * with plain ints without an explicit cast.
 */
using System;

namespace ylands {
    /// <summary>
    /// Id of a data definition (prototype, voxel, biome...). Value 0 means invalid ("any" for voxels), and the default constructor produces it.
    /// </summary>
    public struct AssetID : IEquatable<AssetID>, IComparable<AssetID> {

        /// <summary>
        /// Every comparison, hash and string form uses this field alone.
        /// </summary>
        public int m_Id;

        public AssetID(int id) {
            m_Id = id;
        }

        public static readonly AssetID INVALID = new AssetID(0);

        public bool IsValid {
            get { return m_Id != 0; }
        }

        public override bool Equals(object obj) {
            return obj is AssetID && ((AssetID)obj).m_Id == m_Id;
        }

        public bool Equals(AssetID other) {
            return other.m_Id == m_Id;
        }

        public override int GetHashCode() {
            return m_Id;
        }

        public override string ToString() {
            return m_Id.ToString();
        }

        /// <summary>
        /// Orders by the raw id, so INVALID (0) sorts before all positive ids.
        /// </summary>
        public int CompareTo(AssetID other) {
            return m_Id.CompareTo(other.m_Id);
        }

        public static bool operator ==(AssetID x, AssetID y) {
            return x.m_Id == y.m_Id;
        }

        public static bool operator !=(AssetID x, AssetID y) {
            return x.m_Id != y.m_Id;
        }

        /// <summary>
        /// The cast is explicit only, and there is no conversion back from int, so new ids go
        /// through the constructor.
        /// </summary>
        public static explicit operator int(AssetID id) {
            return id.m_Id;
        }
    }
}
