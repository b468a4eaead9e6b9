/*
 * Two enums label the cause of an inventory change and of an item count change; the first member
 * of each is zero, so it is the default.
 */
namespace ylands
{
    public enum InventoryChangeCause
    {
        UNSPECIFIED,
        LOOT_MANUAL,
        LOOT_AUTOMATIC,
        CRAFT,
        EQUIP_CHANGE,
        CHEAT,
        FROM_CATALOG,
        FROM_CATALOG_NO_HOTSLOT,
        CONTAINER_INTERACTION,
        INVENTORY_MANAGEMENT,
        STATE_CHANGE,
        PLACE_OR_DROP
    }


    public enum ItemCountChangeCause
    {
        Unspecified,
        ContainerManagement,
        CharacterInventoryManagement,
    }
}
