/*
 * Byte-sized list of nine death penalties, 0 to 8, each tagged with a ScriptAttribute display
 * name; None is 0 and so the default.
 */
namespace ylands.scripts
{
    public enum DeathPenaltyType : byte
    {
        [ScriptAttribute(Name = "None", Description = "")]
        None,

        [ScriptAttribute(Name = "Drop equip", Description = "")]
        DropEquip,

        [ScriptAttribute(Name = "Drop inventory", Description = "")]
        DropInventory,

        [ScriptAttribute(Name = "Drop equip and inventory", Description = "")]
        DropEquipAndInventory,

        [ScriptAttribute(Name = "Destroy equip", Description = "")]
        DestroyEquip,

        [ScriptAttribute(Name = "Destroy inventory", Description = "")]
        DestroyInventory,

        /// <summary>
        /// Not a flag enum: DestroyInventoryAndEquip is 6, while DestroyEquip | DestroyInventory is
        /// 4 | 5 = 5, so pick the member instead of ORing values.
        /// </summary>
        [ScriptAttribute(Name = "Destroy inventory and equip", Description = "")]
        DestroyInventoryAndEquip,

        [ScriptAttribute(Name = "Drop inventory and destroy equip", Description = "")]
        DropInventoryDestroyEquip,

        [ScriptAttribute(Name = "Drop equip and destroy inventory", Description = "")]
        DropEquipDestroyInventory,
    }
}
