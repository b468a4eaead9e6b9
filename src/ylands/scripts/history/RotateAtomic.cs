/*
 * Records a rotation of an editor object by id, with old and new orientations stored as Vector3
 * values. Undo and redo look up the object, assign EOrientation and refresh its owner group.
 * HistoryPoint reads EditorObject when collecting objects whose meshes must be dissolved.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts.history
{
    public class RotateAtomic : HistoryAtomic
    {
        EditorObjectID _editorObject;

        Vector3 _oldOrientation;
        Vector3 _newOrientation;

        public RotateAtomic(IEditorObject editorObject, Vector3 oldOrientation, Vector3 newOrientation)
        {
            _editorObject = new EditorObjectID(editorObject);
            _oldOrientation = oldOrientation;
            _newOrientation = newOrientation;
        }

        public EditorObjectID EditorObject
        {
            get { return _editorObject; }
        }

        public override void Undo()
        {
            _editorObject.EditorObject.EOrientation = _oldOrientation;
            ylands.g.Editor.RefreshOwnerGroup(_editorObject.EditorObject);
        }

        public override void Redo()
        {
            _editorObject.EditorObject.EOrientation = _newOrientation;
            ylands.g.Editor.RefreshOwnerGroup( _editorObject.EditorObject );
        }
    }
}
