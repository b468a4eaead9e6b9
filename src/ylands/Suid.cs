/*
 * Wraps a 32-bit unsigned id in which zero means empty, so default(Suid), new Suid() and
 * Suid.Empty are all empty and invalid. Equality and hashing use Value alone, and == and != go
 * through object.Equals, which boxes both sides and calls the override.
 */
using System;

namespace ylands {
    public struct Suid : IEquatable<Suid>, IComparable<Suid> {
        
        public readonly uint Value;
        
        public Suid(uint value = 0) {
            Value = value;
        }

        public bool IsValid {
            get { return Value != 0; }
        }

        public bool IsEmpty {
            get { return Value == 0; }
        }

        public override bool Equals(object obj) {
            if (obj is Suid) {
                Suid theirs = (Suid) obj;
                return theirs.Value == Value;
            }

            return false;
        }

        public override int GetHashCode() {
            return (int)Value;
        }

        public override string ToString() {
            return Value.ToString();
        }

        public static readonly Suid Empty = new Suid();

        public bool Equals(Suid other) {
            return other.Value == Value;
        }

        /// <summary>
        /// The difference is computed as uint and then cast: 5 against 3 gives 2, while 3 against 5
        /// wraps to 4294967294, which casts to -2.
        /// </summary>
        public int CompareTo(Suid other) {
            return (int)(Value - other.Value);
        }

        public static bool operator ==(Suid x, Suid y) {
            return Equals(x, y);
        }

        public static bool operator !=(Suid x, Suid y) {
            return !Equals(x, y);
        }
    }
    
}
