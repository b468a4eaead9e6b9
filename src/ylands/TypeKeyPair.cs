/*
 * Struct key pairing two Type values, with equality and hashing over both.
 */
using System;

namespace ylands {
  public struct TypeKeyPair : IEquatable<TypeKeyPair> {
    public Type TagType;
    public Type ValueType;
    public override int GetHashCode() {
      // A null Type hashes as 0, so two nulls give 0; the tag hash is scaled by 13 so swapped
      // pairs usually differ.
      return (this.TagType == null ? 0 : this.TagType.GetHashCode()) * 13 + (this.ValueType == null ? 0 : this.ValueType.GetHashCode());
    }
    public bool Equals(TypeKeyPair tkp) {
      return this.TagType == tkp.TagType && this.ValueType == tkp.ValueType;
    }
    public override bool Equals(object obj) {
      return obj is TypeKeyPair && this.Equals((TypeKeyPair) obj);
    }
  }
}
