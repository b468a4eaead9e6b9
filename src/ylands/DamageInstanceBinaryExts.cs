using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// A damage instance in a binary record: amount, cause, type and the uid of the source entity
    /// (empty for none), as the network form writes it. Reading finds the source in the current
    /// world; a source that is gone reads as null.
    /// </summary>
    public static class DamageInstanceBinaryExts
    {
        public static void WriteDamageInstance(this BinarySerializer s, DamageInstance damage)
        {
            s.Write(damage.Damage);
            s.Write((byte)damage.Cause);
            s.Write((byte)damage.Type);
            s.Write(damage.Source == null ? Yuid.Empty : damage.Source.Uid);
        }

        public static void ReadDamageInstance(this BinaryDeserializer d, DamageInstance damage)
        {
            damage.Damage = d.ReadFloat();
            damage.Cause = (DamageCause)d.ReadByte();
            damage.Type = (DamageType)d.ReadByte();
            var sourceId = new Yuid(d.ReadUInt());
            damage.Source = sourceId.IsEmpty || g.World == null ? null : g.World.GetEntity(sourceId);
        }
    }
}
