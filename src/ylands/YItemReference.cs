/*
 * Names an item either by its instance uid or by its catalog variant id, stored in the same
 * overlapping bytes. zentaVioCatalogEntry chooses which reading GetYItem resolves, through the
 * world's items or its database.
 */
using System.Runtime.InteropServices;
using ylands.persistence;

namespace ylands
{
    /// <summary>Reference for an entity and mechanisms for resolving it.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct YItemReference
    {
        /// <summary>
        /// _data, VariantId and InstanceUid overlap in the same first 8 bytes; zentaVioCatalogEntry
        /// tells which reading is meant.
        /// </summary>
        [FieldOffset(0)] public ulong _data;
        [FieldOffset(0)] public EntityVariantId VariantId;
        [FieldOffset(0)] public Yuid InstanceUid;
        [FieldOffset(8)] public bool zentaVioCatalogEntry;

        public static readonly YItemReference Empty = default(YItemReference);

        public YItemReference(Yuid itemInstance)
            : this()
        {
            InstanceUid = itemInstance;
        }

        public YItemReference(EntityVariantId catalogItem)
            : this()
        {
            VariantId = catalogItem;
            zentaVioCatalogEntry = true;
        }

        /// <summary>
        /// An item with a valid uid is referenced as an instance; otherwise the reference falls
        /// back to its entity's variant id.
        /// </summary>
        public YItemReference(Item item)
            : this()
        {
            if (item.Uid.IsValid)
            {
                InstanceUid = item.Uid;
                zentaVioCatalogEntry = false;
            }
            else
            {
                VariantId = EntityUtility.GetVariantId(item.Entity);
                zentaVioCatalogEntry = true;
            }
        }

        /// <summary>
        /// Tests only the shared bytes through InstanceUid and ignores the flag.
        /// </summary>
        public bool IsEmpty { get { return InstanceUid.IsEmpty; } }

        public Item GetYItem(WorldData inWorld)
        {
            // Catalog references resolve to a variant instance from the database; instance
            // references are looked up among the world's items.
            return zentaVioCatalogEntry ? inWorld.DB.GetItemVariantInstance(VariantId) : inWorld.GetItem(InstanceUid);
        }
    }
}
