
/*
 * Uses YGUISlotGrid unchanged and adds no members of its own.
 */
namespace ylands.gui
{
    public class YGUISlotGridGeneral : YGUISlotGrid
    {
    }

}
