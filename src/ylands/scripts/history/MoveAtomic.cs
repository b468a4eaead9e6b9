/*
 * Records a move of an editor object by id, with its old and new positions. Undo and redo look up
 * the object again, set its position and refresh its owner group. HistoryPoint reads EditorObject
 * to find moved objects whose combined meshes must be dissolved.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts.history
{
    public class MoveAtomic : HistoryAtomic
    {
        EditorObjectID _editorObject;

        Vector3 _oldPosition;
        Vector3 _newPosition;

        public MoveAtomic( IEditorObject editorObject, Vector3 oldPosition, Vector3 newPosition )
        {
            _editorObject = new EditorObjectID( editorObject );
            _oldPosition = oldPosition;
            _newPosition = newPosition;
        }

        public EditorObjectID EditorObject
        {
            get { return _editorObject; }
        }

        /// <summary>
        /// The object is resolved twice, once for the assignment and once for the refresh, and each
        /// time it is looked up by type and uid.
        /// </summary>
        public override void Undo()
        {
            _editorObject.EditorObject.EPosition = _oldPosition;
            ylands.g.Editor.RefreshOwnerGroup(_editorObject.EditorObject);
        }

        public override void Redo()
        {
            _editorObject.EditorObject.EPosition = _newPosition;
            ylands.g.Editor.RefreshOwnerGroup(_editorObject.EditorObject);
        }
    }
}
