/*
 * Reverses the creation of a group: undo breaks the group and redo makes it again. Both use
 * helpers of the base class, which is built from the group.
 */
namespace ylands.scripts.history
{
    public class CreateEditorObjectGroupAtomic : CreateBreakEditorObjectGroupBaseAtomic
    {
        public CreateEditorObjectGroupAtomic(EditorGroupObject editorObjectGroup) : base(editorObjectGroup)
        {
        }

        public override void Undo()
        {
            BreakGroup();
        }

        public override void Redo()
        {
            MakeGroup();
        }
    }
}
