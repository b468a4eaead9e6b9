using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts.history
{
	// Break editor group into individual editor objects
	public class BreakEditorObjectGroupAtomic : CreateBreakEditorObjectGroupBaseAtomic
    {
        public BreakEditorObjectGroupAtomic(EditorGroupObject editorObjectGroup)
            : base(editorObjectGroup)
        {

        }

        /// <summary>
        /// Undoing a break rebuilds the group under its saved Uid.
        /// </summary>
        public override void Undo()
        {
            MakeGroup();
        }

        public override void Redo()
        {
            BreakGroup();
        }
    }

    // Change editor object property, such as scale for an example
    public class ChangeEditorObjectPropertyAtomic : HistoryAtomic
    {
        /// <summary>
        /// Stores whole serialized snapshots of the object, so undo and redo restore everything and
        /// not just one property.
        /// </summary>
        public ChangeEditorObjectPropertyAtomic(IEditorObject editorObject, byte[] oldContent, byte[] newContent)
        {
            // The object is stored by ID instead of by reference, so it still resolves after the
            // object has been recreated.
            _editorObjectID = new EditorObjectID(editorObject);
            _oldContent = oldContent;
            _newContent = newContent;
        }

        public override void Redo()
        {
            IEditorObject iObj = _editorObjectID.EditorObject;
            iObj.RestoreContentOfObject(_newContent);
            iObj.EmitChange();
            // there is no changed editor object function, so use scale function, should be ok, but make sure you only update stuff when it's already being edit inside the editor
			g.Editor.OnScaleChanged(iObj); 
			g.Editor.RefreshOwnerGroup(_editorObjectID.EditorObject);
		}

		public override void Undo()
		{
			IEditorObject iObj = _editorObjectID.EditorObject;
			iObj.RestoreContentOfObject(_oldContent);
			iObj.EmitChange();
			// there is no changed editor object function, so use scale function, should be ok, but make sure you only update stuff when it's already being edit inside the editor
			g.Editor.OnScaleChanged(iObj);
			g.Editor.RefreshOwnerGroup(_editorObjectID.EditorObject);
		}



        EditorObjectID _editorObjectID;
        byte[] _oldContent;
        byte[] _newContent;

    }

    // Base class for breaking and creating editor objects group
    public abstract class CreateBreakEditorObjectGroupBaseAtomic : HistoryAtomic
    {
        public CreateBreakEditorObjectGroupBaseAtomic(EditorGroupObject editorObjectGroup)
        {
            // Everything is stored as IDs so it resolves again after the group or its members have
            // been recreated by other undo steps.
            m_groupId = new EditorObjectID(editorObjectGroup);
            m_groupPivot = new EditorObjectID(editorObjectGroup.PivotObject);
            m_groupObjects = new List<EditorObjectID>();
            foreach (IEditorObject editorGroupObject in editorObjectGroup.EditorObjects)
            {
                m_groupObjects.Add(new EditorObjectID(editorGroupObject));
            }
        }

        protected void BreakGroup()
        {
            g.Editor.BreakGroup(m_groupId.EditorObject as EditorGroupObject);
        }

        protected void MakeGroup()
        {
            List<IEditorObject> editorObjects = new List<IEditorObject>();
            foreach (EditorObjectID editorGroupObject in m_groupObjects)
            {
                editorObjects.Add(editorGroupObject.EditorObject);
            }

            // Passing the saved Uid as forceUid keeps later history entries that refer to this
            // group valid.
            g.Editor.MakeGroup(editorObjects, m_groupPivot.EditorObject, m_groupId.Uid);
        }

        EditorObjectID m_groupId;
        EditorObjectID m_groupPivot;
        List<EditorObjectID> m_groupObjects;
    }
}
