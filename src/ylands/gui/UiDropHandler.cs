/*
 * Delegate taking a drop target, a dragged object and a check-only flag, returning bool.
 */
namespace ylands.gui
{
    public delegate bool UiDropHandler(object dropTarget, object draggedObject, bool onlyCheck);
}
