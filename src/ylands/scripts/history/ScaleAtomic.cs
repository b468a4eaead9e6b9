/*
 * Records a change of one dimension along a single axis. Undo restores the old value and redo sets
 * the new one through SetDimension. Unlike move and rotate, it does not refresh the owner group
 * and is not collected when meshes are dissolved.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts.history
{
    public class ScaleAtomic : HistoryAtomic
    {
        EditorObjectID _editorObject;

        Axis _axis;
        float _oldValue;
        float _newValue;

        public ScaleAtomic(IEditorObject editorObject, Axis axis, float oldValue, float newValue)
        {
            _editorObject = new EditorObjectID(editorObject);
            _axis = axis;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public override void Undo()
        {
            _editorObject.EditorObject.SetDimension(_axis, _oldValue);
        }

        public override void Redo()
        {
            _editorObject.EditorObject.SetDimension(_axis, _newValue);
        }
    }
}
