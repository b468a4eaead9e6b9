/*
 * Wraps a uint entity id in a value type whose equality, ordering, hashing and text all come from
 * that one number, so ids can key dictionaries, be sorted and be compared with ==.
 */
using System;

namespace ylands {
    /// <summary>
    /// Runtime id of an entity in the world. Value 0 means empty/invalid, and the default constructor produces it.
    /// </summary>
    public struct Yuid : IEquatable<Yuid>, IComparable<Yuid> {

        public readonly uint Value;

        public Yuid(uint value = 0) {
            Value = value;
        }

        public bool IsValid {
            get { return Value != 0; }
        }

        public bool IsEmpty {
            get { return Value == 0; }
        }

        public static readonly Yuid Empty = new Yuid();

        /// <summary>
        /// Null and boxed values of any other type compare unequal.
        /// </summary>
        public override bool Equals(object obj) {
            return obj is Yuid && ((Yuid)obj).Value == Value;
        }

        public bool Equals(Yuid other) {
            return other.Value == Value;
        }

        /// <summary>
        /// The raw value is cast to int, so values above int.MaxValue give negative hashes; for
        /// example 4294967295 gives -1.
        /// </summary>
        public override int GetHashCode() {
            return (int)Value;
        }

        public override string ToString() {
            return Value.ToString();
        }

        /// <summary>
        /// Compares the unsigned values, so Empty sorts before every valid id.
        /// </summary>
        public int CompareTo(Yuid other) {
            return Value.CompareTo(other.Value);
        }

        public static bool operator ==(Yuid x, Yuid y) {
            return x.Value == y.Value;
        }

        public static bool operator !=(Yuid x, Yuid y) {
            return x.Value != y.Value;
        }
    }
}
