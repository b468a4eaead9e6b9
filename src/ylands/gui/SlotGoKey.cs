/*
 * Builds a value key naming the game object for a UI slot, made of a prefab, colour adornments and
 * a rotation flag. Both ForItem overloads go through FromEntityVariant. That method uses the
 * prototype's UI prefab override when it is valid, and otherwise picks a world prefab by variant
 * index. Equals and GetHashCode cover all three fields, so keys can be compared and used in hashed
 * collections.
 */
using System;

namespace ylands.gui
{
    public struct SlotGoKey : IEquatable<SlotGoKey>
    {
        public PrefabReference Prefab;
        public PrefabAdornments Adornments;
        public bool SlotRotationDisabled;


        public SlotGoKey(PrefabReference prefab, PrefabAdornments adornments = default (PrefabAdornments))
        {
            this.Prefab = prefab;
            this.Adornments = adornments;
            SlotRotationDisabled = false; // Has to be set later
        }

        public bool Equals(SlotGoKey other)
        {
            return Prefab.Equals(other.Prefab) && Adornments.Equals(other.Adornments) && SlotRotationDisabled == other.SlotRotationDisabled;
        }

        public override int GetHashCode()
        {
            // XOR of the field hashes stays consistent with Equals, since equal fields give equal
            // hashes.
            return Prefab.GetHashCode() ^ Adornments.GetHashCode() ^ SlotRotationDisabled.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is SlotGoKey && Equals((SlotGoKey) obj);
        }

        public static SlotGoKey ForItem(Item item)
        {
            return FromEntityVariant(item.Entity.Prototype, EntityUtility.GetVariantDescriptor(item.Entity));
        }

        public static SlotGoKey FromEntityVariant(EntityPrototype proto, EntityVariantDescriptor desc)
        {
            if (proto == null)
            {
                // A null prototype yields the default key, with SlotRotationDisabled false.
                return new SlotGoKey();
            }

            PrefabReference prefab;
            if (proto.UiPrefabOverride.IsValid)
            {
                prefab = proto.UiPrefabOverride;
            }
            else
            {
                // PrefabIndex indexes into WorldPrefabs.
                prefab = proto.WorldPrefabs[desc.PrefabIndex];
            }

            var adornments = new PrefabAdornments ();
            // Colours enter the key only for prototypes with colour variants, so other variants
            // share empty adornments.
            if (proto.HasColorVariants)
            {
                adornments = new PrefabAdornments (desc.Colors);
            }

            return new SlotGoKey(prefab, adornments)
            {
                SlotRotationDisabled = proto.Class.Contains (KnownTags.GameLogic)
            };
        }

        public static SlotGoKey ForItem(ItemPrototype item)
        {
            // Keys built from a prototype alone use variant 0 and ETextureColors._BEGIN.
            return FromEntityVariant(item.EntityPrototype, new EntityVariantDescriptor(0, ETextureColors._BEGIN));
        }

        public static implicit operator bool(SlotGoKey key)
        {
            // Lets a key act as a condition that holds when its prefab is valid.
            return key.Prefab.IsValid;
        }
    }
}
