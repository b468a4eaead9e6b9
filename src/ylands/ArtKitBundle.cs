/*
 * Picks the ArtKit to use for an item meeting an entity. It first looks up the exact item and
 * entity prototype pair, then the pair of their art categories with fallbacks, and finally a
 * default kit. Get(Item, Entity) sends a pair with a null side to the category lookup and a full
 * pair to the prototype lookup, which falls back on the category lookup. Results found through
 * fallbacks are written back into the dictionaries, so the dictionaries grow as new pairs are
 * asked for and later calls hit directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public sealed class ArtKitBundle : DataDefinition
    {
        #region fields   
        /// <summary>
        /// Key for a pair of art categories in which the order does not matter.
        /// </summary>
        [DataVersion(-1), RowStyleEditor]
        public struct CatPairKey : IEquatable<CatPairKey>
        {
            [Editor(NoLabel = true)]
            public ArtCategory Cat1;

            [Editor(NoLabel = true)]
            public ArtCategory Cat2;

            /// <summary>
            /// The second clause matches the pair in swapped order, so (A, B) equals (B, A).
            /// </summary>
            public bool Equals(CatPairKey cpk)
            {
                return (Cat1 == cpk.Cat1 && Cat2 == cpk.Cat2) 
                    || (Cat2 == cpk.Cat1 && Cat1 == cpk.Cat2);
            }
            /// <summary>
            /// The sum does not depend on order, which matches Equals: (2, 5) and (5, 2) both hash
            /// to 7 and compare equal.
            /// </summary>
            public override int GetHashCode()
            {
                return (int) Cat1 + (int) Cat2;
            }
        }

        [SerializeAsReference, ReferenceEditor(Name = "Default ArtKit")]
        ArtKit m_Default;

        [SerializeAsReference(Target = RAT.Key), ReferenceEditor(Target = RAT.Key)]
        [DictionaryEditor(Name = "Category × Category → ArtKit", CanEditValues = true)]
        Dictionary<CatPairKey, ArtKit> m_MatPair2Kit;

        /// <summary>
        /// Key for an item prototype and entity prototype pair. Unlike CatPairKey, the order
        /// matters here.
        /// </summary>
        [DataVersion(-1), RowStyleEditor]
        public struct ItemEntityKey : IEquatable<ItemEntityKey>
        {
            [ItemID(NoLabel = true, WithIcon = false)]
            public AssetID ItemID;

            [EntityID(NoLabel = true)]
            public AssetID EntityID;

            public bool Equals(ItemEntityKey iek)
            {
                return ItemID == iek.ItemID && EntityID == iek.EntityID;
            }
            public override int GetHashCode()
            {
                // The hash is order-sensitive, in line with Equals: item 2 with entity 3 hashes to
                // 29, while item 3 with entity 2 hashes to 41.
                return 13 * (int)ItemID + (int)EntityID;
            }
        }

        [SerializeAsReference(Target = RAT.Key), ReferenceEditor(Target = RAT.Key)]
        [DictionaryEditor(Name = "Item × Entity → ArtKit", CanEditValues = true)]
        Dictionary<ItemEntityKey, ArtKit> m_ItemEntity2Kit;
        #endregion

        #region methods
        public ArtKit Get(Item item, Entity entity)
        {
            // A missing item or entity is treated as the DEFAULT category on that side, so this
            // overload never touches the prototype dictionary for such a pair.
            if(item == null || entity == null)
            {
                return Get(item == null ? ArtCategory.DEFAULT : item.Prototype.ArtCategory, entity == null ? ArtCategory.DEFAULT : entity.Prototype.ArtCategory);
            }

            return Get(item.Prototype, entity.Prototype);
        }

        public ArtKit Get(ArtCategory itemcategory, ArtCategory entitycategory)
        {
            var key = new CatPairKey
            {
                Cat1 = itemcategory,
                Cat2 = entitycategory
            };

            ArtKit ret;
            // Tries three keys in turn. For (Wood, Stone) it tries exact (Wood, Stone), then
            // (Wood, DEFAULT), then (DEFAULT, Stone). Because CatPairKey is symmetric, each of
            // these also matches a stored key in swapped order.
            if (!m_MatPair2Kit.TryGetValue(key, out ret))
            {
                var fallbackKey = key;
                fallbackKey.Cat2 = ArtCategory.DEFAULT;
                if (!m_MatPair2Kit.TryGetValue(fallbackKey, out ret))
                {
                    fallbackKey = key;
                    fallbackKey.Cat1 = ArtCategory.DEFAULT;
                    if (!m_MatPair2Kit.TryGetValue(fallbackKey, out ret))
                    {
                        // Only the final default result is cached under the original key. A kit
                        // found through one of the DEFAULT fallbacks is returned without being
                        // stored.
                        m_MatPair2Kit[key] = ret = m_Default;
                    }
                }
            }
            return ret;
        }

        public ArtKit Get(ItemPrototype item, EntityPrototype entity)
        {
            var key = new ItemEntityKey
            {
                ItemID = item.ID,
                EntityID = entity.ID,
            };

            ArtKit ret;
            if (m_ItemEntity2Kit.TryGetValue(key, out ret))
            {
                return ret;
            }

            // Whatever the category lookup yields is cached under the prototype key. Later edits
            // to the category dictionary therefore no longer reach prototype pairs that were
            // already cached.
            var categoryKit = Get(item.ArtCategory, entity.ArtCategory);
            m_ItemEntity2Kit[key] = categoryKit;
            return categoryKit;
        }
        #endregion

        #region properties
        public ArtKit Default
        {
            get { return m_Default; }
        }
        /// <summary>
        /// Returns the live dictionary, including any cached fallback entries, so a caller's edits
        /// change later lookups.
        /// </summary>
        public Dictionary<CatPairKey, ArtKit> MaterialArtKits
        {
            get { return m_MatPair2Kit; }
        }
        public Dictionary<ItemEntityKey, ArtKit> PrototypeArtKits
        {
            get { return m_ItemEntity2Kit; }
        }
        #endregion

        /// <summary>
        /// Serialization hook. Fields bound with SerializeAsReference are written as references to
        /// ART_KIT_BUNDLE definitions, and any other binding throws.
        /// </summary>
        static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
            {
                return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.ART_KIT_BUNDLE);
            }
            else
            {
                throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
            }
        }

        public sealed override DataDefinitionType Type
        {
            get { return DataDefinitionType.ART_KIT_BUNDLE; }
        }
    }
}
