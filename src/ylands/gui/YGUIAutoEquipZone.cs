/*
 * In scenario editor mode, a left click on this zone adds the catalog entry selected in the editor
 * to the loadout's equipment, as long as it is an item with a valid equip slot; otherwise the
 * click does nothing.
 */
namespace ylands.gui
{
    public class YGUIAutoEquipZone : YGUISlotContent, IAutoEquipTarget
    {
        protected override void OnExecute(int controlId)
        {
            if (g.IsScenarioEditorMode)
            {
                // controlId contains the id of the button
                // -1 = left button
                if (controlId == -1)
                {
                    // only for items
                    var proto = g.EditorGUI.SelectedCatalogEntry.Prototype as ItemPrototype;
                    // Items with EquipSlot INVALID have nowhere to be equipped, so they are
                    // ignored.
                    if (proto != null && proto.EquipSlot != EquipmentSlot.INVALID)
                    {
                        EditorCatalogEntry entry = g.EditorGUI.SelectedCatalogEntry;
                        // add selected items to equip zone
                        EntityVariantId id = new EntityVariantId(entry.Prototype.GetID(), entry.Variant);
                        // The id pairs the prototype id with the selected variant, so the loadout
                        // keeps the exact variant chosen.
                        g.EditorGUI.LoadoutPanel.AddEquipItem(id, proto.EquipSlot);
                    }
                }

                return;
            }
        }
    }
}
