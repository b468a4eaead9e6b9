/*
 * Holds a player loadout and moves it to and from binary streams. A loadout is a list of equipped
 * item variants, a bit mask of locked equipment slots, and inventory entries that each carry an
 * index. Write and the format-8 branch of Read share one layout: the equipment count and ids, the
 * lock mask, then the inventory count and an id and index per entry. Read also accepts older
 * formats, which store legacy catalog ids and a lock flag per item, and converts them to the
 * current form. The session-token pair uses a shorter layout that has no inventory.
 */
using System;
using UnityEngine;
using ylands.legacy;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Pairs an item variant with an integer Index; PlayerLoadoutPreset writes and reads the two
    /// together.
    /// </summary>
    public struct PlayerLoadoutInventoryEntry
    {
        public EntityVariantId Item;
        public int Index;

        public PlayerLoadoutInventoryEntry(EntityVariantId item, int index)
        {
            Item = item;
            Index = index;
        }
    }

    public struct PlayerLoadoutPreset
    {
        /// <summary>
        /// Writes only the equipment and the lock mask, and ReadMultiplayerSessionToken reads the
        /// same fields in the same order; inventory is not part of this layout.
        /// </summary>
        public void WriteMultiplayerSessionToken(BinarySerializer bs)
        {
            bs.Write(Equipment.Length);
            for (var i = 0; i < Equipment.Length; i++)
            {
                bs.Write(Equipment[i]);
            }
            bs.Write(EquipmentLockMask);
        }

        public static PlayerLoadoutPreset ReadMultiplayerSessionToken(BinaryDeserializer ds)
        {
            // Starts from a default struct rather than from Empty, so Inventory stays null in the
            // returned preset.
            PlayerLoadoutPreset result = new PlayerLoadoutPreset();
            // The count is not checked, so a negative value makes the array allocation throw.
            int count = ds.ReadInt();
            result.Equipment = new EntityVariantId[count];
            for (var i = 0; i < count; i++)
            {
                result.Equipment[i] = ds.ReadEntityVariantId();
            }
            result.EquipmentLockMask = ds.ReadInt();
            return result;
        }

        /// <summary>
        /// Matches the format-8 branch of Read. No version number is written here, and both
        /// Equipment and Inventory must be non-null because their Length is read directly.
        /// </summary>
        public void Write(BinarySerializer bs)
        {
            bs.Write(Equipment.Length);
            for (var i = 0; i < Equipment.Length; i++)
            {
                bs.Write(Equipment[i]);
            }
            bs.Write(EquipmentLockMask);
            bs.Write(Inventory.Length);
            for (var i = 0; i < Inventory.Length; i++)
            {
                bs.Write(Inventory[i].Item);
                bs.Write(Inventory[i].Index);
            }
        }

        /// <summary>
        /// Read treats this format and every higher value alike, using the layout that Write
        /// produces.
        /// </summary>
        public const int BinaryFormatVersion = 8;

        public static PlayerLoadoutPreset Read (BinaryDeserializer ds, int formatVersion, int entityFormatVersion)
		{
			// Copies Empty, so a zero or negative count leaves Empty's shared zero-length arrays
			// in place instead of allocating new ones.
			PlayerLoadoutPreset result = Empty;
			if (formatVersion >= 8) {
				int equipCount = ds.ReadInt ();
				if (equipCount > 0) {
					result.Equipment = new EntityVariantId[equipCount];
					for (var i = 0; i < equipCount; i++) {
						result.Equipment [i] = ds.ReadEntityVariantId ();
						// Each prototype id is replaced by the result of
						// LegacyAssetIdMap.UpgradeEntityId for entityFormatVersion.
						result.Equipment [i].PrototypeId = LegacyAssetIdMap.UpgradeEntityId (
							result.Equipment [i].PrototypeId, entityFormatVersion);
					}
				}
				result.EquipmentLockMask = ds.ReadInt ();
				int invCount = ds.ReadInt ();
				if (invCount > 0) {
					result.Inventory = new PlayerLoadoutInventoryEntry[invCount];
					for (var i = 0; i < invCount; i++) {
						result.Inventory [i].Item = ds.ReadEntityVariantId ();
						result.Inventory [i].Index = ds.ReadInt ();
						result.Inventory [i].Item.PrototypeId = LegacyAssetIdMap.UpgradeEntityId (
							result.Inventory [i].Item.PrototypeId, entityFormatVersion);
					}
				}
                return result;
            }
            else
            {
                // Formats before 8 store each item as an unsigned legacy catalog id, converted by
                // ReadFromLegacyCatalogId, and have no stored lock mask.
                int equipCount = ds.ReadInt();
                if (equipCount > 0)
                {
                    result.Equipment = new EntityVariantId[equipCount];
                    for (var i = 0; i < equipCount; i++)
                    {
                        result.Equipment[i] = EntityVariantId.ReadFromLegacyCatalogId(ds.ReadUInt(), entityFormatVersion);
                        bool locked = false;
                        // Format 7 adds a bool after each equipment id. A true flag sets the bit
                        // of that item's EquipSlot, so slot 3 gives mask |= 8. If the prototype
                        // lookup returns null, that lock is dropped; formats below 7 leave the
                        // mask at 0.
                        if (formatVersion >= 7)
                        {
                            locked = ds.ReadBool();
                            if (locked)
                            {
                                var proto = g.DB.GetItem(result.Equipment[i].PrototypeId);
                                if (proto != null)
                                {
                                    result.EquipmentLockMask |= 1 << (int)proto.EquipSlot;
                                }
                            }
                        }
                    }
                }
                int invCount = ds.ReadInt();
                if (invCount > 0)
                {
                    result.Inventory = new PlayerLoadoutInventoryEntry[invCount];
                    for (var i = 0; i < invCount; i++)
                    {
                        EntityVariantId itemId = EntityVariantId.ReadFromLegacyCatalogId(ds.ReadUInt(), entityFormatVersion);
                        int index = ds.ReadInt();
                        result.Inventory[i] = new PlayerLoadoutInventoryEntry(itemId, index);
                    }
                }
            }
            return result;
		}

        public EntityVariantId[] Equipment;
        /// <summary>
        /// Bit n set means the equip slot whose numeric value is n is locked, as the legacy branch
        /// of Read builds it.
        /// </summary>
        public int EquipmentLockMask;
        public PlayerLoadoutInventoryEntry[] Inventory;
        
        public PlayerLoadoutPreset(EntityVariantId[] equipment, int equipmentLockMask, PlayerLoadoutInventoryEntry[] inventory)
        {
            Equipment = equipment;
            EquipmentLockMask = equipmentLockMask;
            Inventory = inventory;
        }

        /// <summary>
        /// Empty preset loadout
        /// </summary>
        public static readonly PlayerLoadoutPreset Empty = new PlayerLoadoutPreset { Equipment = new EntityVariantId[0], EquipmentLockMask = 0, Inventory = new PlayerLoadoutInventoryEntry[0]};
    }
}
