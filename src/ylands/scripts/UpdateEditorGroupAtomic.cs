/*
 * Records a change to a group's members and pivot as lists of object ids. Undo restores the
 * original members and pivot, and redo applies the new ones. Both directions go through
 * UpdateGroup. If the group no longer exists, UpdateGroup recreates it. If the target set is
 * empty, it breaks the group. Otherwise it unmaps the current members, reinitialises the group and
 * maps the target members to it. The first constructor converts live objects to ids, while the
 * second takes ids directly.
 */
using System.Collections.Generic;
using System.Linq;

namespace ylands.scripts
{
    public class UpdateEditorGroupAtomic : HistoryAtomic
    {
        EditorObjectID _groupId;

        EditorObjectID _originGroupPivot;
        List<EditorObjectID> _originGroupObjects;
        EditorObjectID _newGroupPivot;
        List<EditorObjectID> _newGroupObjects;

        public UpdateEditorGroupAtomic( IEditorObject groupId, List<IEditorObject> originGroupObjects, IEditorObject originGroupPivot, List<IEditorObject> newGroupObjects, IEditorObject newGroupPivot )
        {
            List<EditorObjectID> originGroupIds = new List<EditorObjectID>();
            for (int i = 0; i < originGroupObjects.Count; i++)
                originGroupIds.Add(new EditorObjectID(originGroupObjects[i]));

            List<EditorObjectID> newGroupIds = new List<EditorObjectID>();
            for (int i = 0; i < newGroupObjects.Count; i++)
                newGroupIds.Add(new EditorObjectID(newGroupObjects[i]));

            Init( new EditorObjectID(groupId), originGroupIds, new EditorObjectID(originGroupPivot), newGroupIds, new EditorObjectID(newGroupPivot) );
        }

        /// <summary>
        /// The id lists are stored as given, not copied, so changes the caller makes to them later
        /// show up in undo and redo.
        /// </summary>
        public UpdateEditorGroupAtomic( EditorObjectID groupId, List<EditorObjectID> originGroupObjects, EditorObjectID originGroupPivot, List<EditorObjectID> newGroupObjects, EditorObjectID newGroupPivot )
        {
            Init( groupId, originGroupObjects, originGroupPivot, newGroupObjects, newGroupPivot );
        }

        void Init( EditorObjectID groupId, List<EditorObjectID> originGroupObjects, EditorObjectID originGroupPivot, List<EditorObjectID> newGroupObjects, EditorObjectID newGroupPivot )
        {
            _groupId = groupId;

            _originGroupObjects = originGroupObjects;
            _originGroupPivot = originGroupPivot;

            _newGroupObjects = newGroupObjects;
            _newGroupPivot = newGroupPivot;
        }

        public override void Undo()
        {
            UpdateGroup( _originGroupObjects, _originGroupPivot, _newGroupObjects );
        }

        public override void Redo()
        {
            UpdateGroup( _newGroupObjects, _newGroupPivot, _originGroupObjects );
        }

        private void UpdateGroup( List<EditorObjectID> newObjectSet, EditorObjectID pivot, List<EditorObjectID> currentObjectSet )
        {
            // The group is looked up by uid on every call because an earlier undo or redo may have
            // broken it or made it again.
            EditorGroupObject group = ylands.g.Editor.GetEditorGroup(_groupId.Uid);

            List<IEditorObject> objects = new List<IEditorObject>( newObjectSet.Count );
            for (int i = 0; i < newObjectSet.Count; i++)
                objects.Add(newObjectSet[i].EditorObject);

            IEditorObject pivotObject = pivot.EditorObject;

            // A missing group is made again with its stored uid, so ids that other history records
            // hold for it resolve to the new group.
            if ( group == null )
            {
                ylands.g.Editor.MakeGroup( objects, pivotObject, (uint)_groupId.Uid );
            }
            else if (newObjectSet.Count == 0)
            {
                ylands.g.Editor.BreakGroup(group);
            }
            else
            {
                // Current members are unmapped before Init and target members are mapped after it.
                // Objects that leave the group lose their mapping, and objects that join it point
                // to this group.
                for (int i = 0; i < currentObjectSet.Count; i++)
                    ylands.g.Editor.GroupRemoveFromMap(currentObjectSet[i].EditorObject);

                group.Init( objects, pivotObject );

                for (int i = 0; i < newObjectSet.Count; i++)
                    ylands.g.Editor.GroupAddToMap(newObjectSet[i].EditorObject, group);
            }
        }
    }
}
