using UnityEngine;
using System.Collections.Generic;
using ylands.scripts.history;
using System.Linq;

using ylands.persistence;

namespace ylands.scripts {

    /// <summary>
    /// Handles all operations with editor groups such as going through groups and adding
    /// groups, removing groups and so on...
    /// </summary>
    public class GenesysGroups {

    	/// <summary>
    	/// Zero is never handed out, because MakeGroup treats a forceUid of 0 as "allocate a new
    	/// one".
    	/// </summary>
    	uint m_nextUid;							// Uid for the next editor group that will be added. Increments whenever user creates editor group
    	Dictionary<uint, EditorGroupObject> m_groups;	// A dictionary of all current editor groups. Key is editor group Uid.
    	/// <summary>
    	/// Every member of a group must have an entry here pointing at its group's Uid, or GetGroup
    	/// will not find its group.
    	/// </summary>
    	Dictionary<EditorObjectID, uint> m_editorObjectGroupMap;	// A dictionary of all editor objects inside editor groups. Key is editor object id, value is Uid of group
    	GenesysEditor m_editor;

    	// Constructor
    	public GenesysGroups(GenesysEditor editor) {
    		m_nextUid = 1;

    		m_editor = editor;
    		m_groups = new Dictionary<uint, EditorGroupObject>();
    		m_editorObjectGroupMap = new Dictionary<EditorObjectID, uint>();
    	}

    	// Get editor group given user selected editor object (e.g. box and will return editor group that contains that box or null)
    	public EditorGroupObject GetGroup(IEditorObject editorObject) {
    		if (editorObject == null) {
    			return null;
    		}

    		var editorObjectID = new EditorObjectID(editorObject);
    		if (m_editorObjectGroupMap.ContainsKey(editorObjectID)) {
    			// Throws if the map still points at a Uid that was removed from m_groups, so both
    			// dictionaries must be updated together.
    			return m_groups[m_editorObjectGroupMap[editorObjectID]];
    		}
    		return null;
    	}

    	// Get editor group based on specified editor group uid
    	public EditorGroupObject GetGroup(uint uid) {
    		// Throws KeyNotFoundException for an unknown uid; unlike the object overload it never
    		// returns null.
    		return m_groups[uid];
    	}

    	// Create editor group
    	public EditorGroupObject MakeGroup(List<IEditorObject> editorObjects, IEditorObject pivotObject, bool noHistory = false, uint forceUid = 0) {

            List<IEditorObject> objectsToBeGrouped = new List<IEditorObject>();
            // Iterate over a copy because BreakGroup changes the selection, and the caller's list
            // may be that selection.
            List<IEditorObject> allEditorObjects = new List<IEditorObject>(editorObjects);

            // First take existing editor groups and break them
            foreach(IEditorObject editorObject in allEditorObjects) {
                if (editorObject is EditorGroupObject) {
                    // Nested groups are flattened: a selected group is dissolved and its members
                    // join the new group directly.
                    objectsToBeGrouped.AddRange(BreakGroup(editorObject as EditorGroupObject));

                } else {
                    objectsToBeGrouped.Add(editorObject);
                }
            }

    		uint uid;
    		if (forceUid == 0) {
				// Undo passes the original Uid as forceUid, so that history entries that saved the
				// group's id can still resolve it.
				uid = m_nextUid++;
    		} else {
    			uid = forceUid;
    		}

    		EditorGroupObject group = new EditorGroupObject(uid, objectsToBeGrouped, pivotObject);
    		m_groups[group.Uid] = group;

    		var editorObjectId = new EditorObjectID();
    		foreach (var editorObject in objectsToBeGrouped) {
    			editorObjectId.Init(editorObject);
    			m_editorObjectGroupMap[editorObjectId] = group.Uid;
    		}

    		if (!noHistory) {
                // The history atomic captures the group's members as they are now, so it must be
                // created after the group is built.
                m_editor.AddHistoryPoint(new CreateEditorObjectGroupAtomic(group), "genesys.history.create");
    		}

    		return group;
    	}

    	// Break editor group (split it to separate objects)
    	public List<IEditorObject> BreakGroup(EditorGroupObject editorGroup) {
    		var editorObjectId = new EditorObjectID();

    		// Removes only the bookkeeping; the member objects stay placed in the world.
    		m_groups.Remove(editorGroup.Uid);

    		foreach (var editorObject in editorGroup.EditorObjects) {
    			editorObjectId.Init(editorObject);
    			m_editorObjectGroupMap.Remove(editorObjectId);
    		}

    		// Handle visual selection
    		if (m_editor.SelectionContains(editorGroup)) {
    			// Capture the pivot before SetSelection replaces the selection.
    			var pivotObject = m_editor.CurrentSelectionPivot().PivotObject;
    			var newSelection = new List<IEditorObject>();
    			foreach (var editorObject in m_editor.CurrentSelection()) {
    				// A broken group in the selection is replaced by its members, so the objects
    				// stay selected where the group was.
    				if (editorObject == editorGroup) {
    					newSelection.AddRange(editorGroup.EditorObjects);
    				} else {
    					newSelection.Add(editorObject);
    				}
    			}
    			m_editor.SetSelection(pivotObject, newSelection, updateSelection: false);
    		}

    		return editorGroup.EditorObjects;
    	}

    	// Break multiple editor groups at once
    	public void BreakGroups(List<IEditorObject> editorObjects, bool noHistory) {

    		// Read the pivot first, because each BreakGroup call may reset the selection.
    		var pivotObject = m_editor.CurrentSelectionPivot().PivotObject;
    		var retval = new List<IEditorObject>();
    		// The history point is recorded before the groups are broken, while their member lists
    		// are still intact.
    		if (!noHistory) {
    			var atomics = new List<HistoryAtomic>();
    			foreach(var editorObject in editorObjects) {
    				if (editorObject.Type == EditorObjectType.Group) {
    					atomics.Add(new BreakEditorObjectGroupAtomic(editorObject as EditorGroupObject));
    				}
    			}

    			HistoryPoint historyPoint = new HistoryPoint("genesys.history.delete", atomics);
    			m_editor.AddHistoryPoint(historyPoint);
    		}


            // Copy the list because BreakGroup changes the selection, and the caller may pass that
            // selection.
            List<IEditorObject> allEditorObjects = new List<IEditorObject>(editorObjects);
            foreach (var editorObject in allEditorObjects) {
                if (editorObject.Type == EditorObjectType.Group) {
                    retval.AddRange(BreakGroup(editorObject as EditorGroupObject));
                }
            }

    		// The final selection holds only members of broken groups; non-group objects passed in
    		// are dropped from it.
    		m_editor.SetSelection(pivotObject, retval, updateSelection: false);
    	}

        // Add editor group
    	internal void AddEditorGroupObject(EditorGroupObject group) {
    		// Only groups without a Uid get a new one and map entries; a group that already has a
    		// Uid is assumed to be in the member map already.
    		if (group.IsUidEmpty()) {
    			group.Uid = m_nextUid++;
    			foreach (var editorObject in group.EditorObjects) {
    				m_editorObjectGroupMap[new EditorObjectID(editorObject)] = group.Uid;
    			}
    		}
    		m_groups[group.Uid] = group;
    	}

    	// Serialize groups
    	internal void Serialize(BinarySerializer bs) {
    		// m_nextUid is saved so Uids stay unique across save and load.
    		bs.Write(m_nextUid);
    		bs.Write(m_groups.Count);
    		foreach (var editorGroup in m_groups.Values) {
    			editorGroup.Serialize(bs, false);
    		}
    	}

    	// Deserialize groups
    	internal static GenesysGroups Deserialize(BinaryDeserializer bd, int genesysVersion, int editScenarioScriptsVersion, GenesysEditor editor) {
    		var brokenGroupIds = new List<string>();
    		var retval = new GenesysGroups(editor);
    		retval.m_nextUid = bd.ReadUInt();
    		var numGroups = bd.ReadInt();
    		for (int i = 0; i < numGroups; ++i) {
                // Only member ids are read here; the groups resolve them to objects later in
                // Start.
                EditorGroupObject editorGroupShallow = EditorGroupObject.DeserializeShallow(bd, editScenarioScriptsVersion);

                if (editorGroupShallow.IsValid()) {
                    retval.m_groups[editorGroupShallow.Uid] = editorGroupShallow;
                    foreach (var editorObjId in editorGroupShallow.EditorObjectIds) {
                        retval.m_editorObjectGroupMap[editorObjId] = editorGroupShallow.Uid;
                    }
                } else {
                    // Invalid groups are dropped and their members stay ungrouped; the load
                    // carries on and the Uids are logged.
                    brokenGroupIds.Add(editorGroupShallow.Uid.ToString());
                }
    		}

            if (brokenGroupIds.Count > 0) 
            {
                Debug.LogError("Invalid editor groups # " + string.Join(", ", brokenGroupIds.ToArray()));
            }

    		return retval;
    	}

        // Start
    	internal void Start() {
    		foreach (var group in m_groups.Values) {
    			group.Start();
    		}
    	}

        // Start editing specific editor group
    	internal void StartEdittingGroup(EditorGroupObject group) {
    		// Copy into a list because the entity sequence is read both by the mesh dissolve and
    		// by the highlight loop.
    		var grpEntities = new List<Entity>(((IEditorObject)group).Entities());

            // the following call makes sure none of the group entities are part of combined meshes.
            // If there are, combined meshes will be broken up into individual entities
            g.World.Engine.GetCombinedMeshManager().DissolveContainingMeshes(grpEntities);

            for (int i = 0; i < grpEntities.Count; ++i)
            {
                EntityHighlight.USetHighlighted(grpEntities[i].Script, true);
            }
            m_editor.SetSelection(group.PivotObject, group.EditorObjects, false);
    	}

        // End editing specific editor group
    	internal void EndEdittingGroup(EditorGroupObject group) {
    		var grpEntities = new List<Entity>(((IEditorObject)group).Entities());
            for (int i = 0; i < grpEntities.Count; ++i)
            {
                EntityHighlight.USetHighlighted(grpEntities[i].Script, false);
            }
    		// Updates the group's pose from members that may have moved while the group was being
    		// edited.
    		group.RefreshPositionAndRotations();
            // the following call makes sure none of the group entities are part of combined meshes.
            // If there are, combined meshes will be broken up into individual entities
            g.World.Engine.GetCombinedMeshManager().DissolveContainingMeshes(grpEntities);

    		// Edit mode ends with the whole group selected again as a single object.
    		m_editor.SetSelection(group, false);

    	}

    		/// <summary>
    		/// Used when membership changes without rebuilding the group; the group's own member
    		/// list must be changed to match.
    		/// </summary>
    		internal void RemoveFromMap(IEditorObject objectToRemove) {
    			m_editorObjectGroupMap.Remove(new EditorObjectID(objectToRemove));
    		}

    		internal void AddToMap(IEditorObject objectToAdd, EditorGroupObject group) {
    			m_editorObjectGroupMap[new EditorObjectID(objectToAdd)] = group.Uid;
    		}
    }
}
