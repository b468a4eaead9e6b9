namespace ylands.gui
{
    /// <summary>
    /// Marks a slot content that equips what is dropped on it (see YGUISlotContentInteractions):
    /// the equipment slots and the auto-equip zone of the character panel.
    /// </summary>
    public interface IAutoEquipTarget
    {
    }
}
