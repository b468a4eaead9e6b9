// Stand-in for the middleware's ids (Bolt.TypeId, Bolt.UniqueId, Bolt.PrefabId).
using System;

namespace Bolt
{
    public struct TypeId : IEquatable<TypeId>
    {
        public readonly int Value;
        public TypeId(int value) { Value = value; }
        public bool Equals(TypeId other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is TypeId && Equals((TypeId)obj); }
        public override int GetHashCode() { return Value; }
        public override string ToString() { return "[TypeId:" + Value + "]"; }
    }

    public struct PrefabId : IEquatable<PrefabId>
    {
        public readonly int Value;
        public PrefabId(int value) { Value = value; }
        public bool Equals(PrefabId other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is PrefabId && Equals((PrefabId)obj); }
        public override int GetHashCode() { return Value; }
        public static bool operator ==(PrefabId a, PrefabId b) { return a.Value == b.Value; }
        public static bool operator !=(PrefabId a, PrefabId b) { return a.Value != b.Value; }
        public override string ToString() { return "[PrefabId:" + Value + "]"; }
    }

    public struct UniqueId : IEquatable<UniqueId>
    {
        public readonly Guid Guid;

        public UniqueId(byte b0, byte b1, byte b2, byte b3, byte b4, byte b5, byte b6, byte b7, byte b8, byte b9, byte b10, byte b11, byte b12, byte b13, byte b14, byte b15)
        {
            Guid = new Guid(new byte[] { b0, b1, b2, b3, b4, b5, b6, b7, b8, b9, b10, b11, b12, b13, b14, b15 });
        }

        public UniqueId(Guid guid) { Guid = guid; }

        public bool Equals(UniqueId other) { return Guid == other.Guid; }
        public override bool Equals(object obj) { return obj is UniqueId && Equals((UniqueId)obj); }
        public override int GetHashCode() { return Guid.GetHashCode(); }
        public static bool operator ==(UniqueId a, UniqueId b) { return a.Guid == b.Guid; }
        public static bool operator !=(UniqueId a, UniqueId b) { return a.Guid != b.Guid; }
        public override string ToString() { return Guid.ToString(); }
    }
}
