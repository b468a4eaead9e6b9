using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public class UnitStatusEffect
    {
        /// <summary>
        /// Used as an index into the unit's transient attribute array.
        /// </summary>
        public UnitAttribute Attribute = UnitAttribute._BEGIN; // Which attribute will this status effect change

        public float RemainingDuration = 5; // How long will the attribute modification be active

        public float Mod = 0; // By how much will it change the attribute (+ value will buff, - value will debuff)

        /// <summary>
        /// The instance copies the prototype's duration, so ticking it down leaves the prototype
        /// unchanged.
        /// </summary>
        internal UnitStatusEffectInstance CreateInstance(Yuid effectSource)
        {
            return new UnitStatusEffectInstance(Attribute, RemainingDuration, Mod, effectSource);
        }
    }

    public class UnitStatusEffectInstance
    {
        public UnitAttribute Attribute;
        public float RemainingDuration;
        public float Mod;
        public Yuid SourceEntity;

        public UnitStatusEffectInstance(UnitAttribute attribute, float remainingTime, float mod, Yuid effectSource)
        {
            Attribute = attribute;
            RemainingDuration = remainingTime;
            Mod = mod;
            SourceEntity = effectSource;
        }

        /// <summary>
        /// Attribute as an int, remaining duration, modifier and the uid of the source entity.
        /// </summary>
        public void Serialize(ylands.persistence.BinarySerializer s, ObjectWriteContext context)
        {
            s.Write((int)Attribute);
            s.Write(RemainingDuration);
            s.Write(Mod);
            s.Write(SourceEntity);
        }

        public static UnitStatusEffectInstance Deserialize(ylands.persistence.BinaryDeserializer d, ObjectReadContext context)
        {
            var attribute = (UnitAttribute)d.ReadInt();
            var remaining = d.ReadFloat();
            var mod = d.ReadFloat();
            var source = new Yuid(d.ReadUInt());
            return new UnitStatusEffectInstance(attribute, remaining, mod, source);
        }
    }
}
