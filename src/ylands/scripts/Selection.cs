/*
 * Holds the editor's selected objects and the pivot object, and applies single- or multi-object
 * changes, removals and deletion. Outside group-editing mode, a member is replaced by its group.
 * Every Set call that changes state, and RemoveFromSelection, ends in SelectionChanged. That fires
 * OnSelectionChanged, then rebuilds the relation list from each selected object and fires
 * OnRelationListChanged. EditorObjectRelation is one named, directed link between an owner and a
 * target.
 */
using System.Collections.Generic;
using System.Linq;

namespace ylands.scripts
{
	public class EditorObjectRelation
	{
		public enum Type
		{
			In,
			Out
		}
		public string name;
		public Type type;
		public IEditorObject owner;
		public IEditorObject target;

		public override string ToString()
		{
			// Needs owner and target to be non-null.
			return name + ": " + owner.NameTr + " " + type.ToString() + " " + target.NameTr;
		}
	}

	public class Selection
	{
		/// <summary>
		/// Starts as an empty delegate, so it can be invoked without a null check.
		/// </summary>
		public System.Action<IEditorObject, List<IEditorObject>> OnSelectionChanged = delegate(IEditorObject a, List<IEditorObject> b) {  };
		public System.Action<List<EditorObjectRelation>> OnRelationListChanged = delegate(List<EditorObjectRelation> a) {  };

		private IEditorObject _currentPivot = null;
		private List<IEditorObject> _currentSelection;
		private List<EditorObjectRelation> _currentRelations;
		private EditorObjectComparer _editorObjectComparer;
		private GenesysEditor _editor;

		public Selection(GenesysEditor editor)
		{
			_editorObjectComparer = new EditorObjectComparer();
			_currentSelection = new List<IEditorObject>();
			_currentRelations = new List<EditorObjectRelation>();
			_editor = editor;
		}

		public List<IEditorObject> CurrentSelection
		{
			get { return _currentSelection; }
			// Replacing the list raises no event.
			set { _currentSelection = value; }
		}

		public IEditorObject CurrentPivot
		{
			get { return _currentPivot; }
			set { _currentPivot = value; }
		}

		internal bool Contains(IEditorObject selectedObject)
		{
			for (int i = 0; i < _currentSelection.Count; ++i)
			{
				// Matches by the comparer's ordering (Compare returns 0), unlike the List.Contains
				// calls used elsewhere.
				if (_editorObjectComparer.Compare(_currentSelection[i], selectedObject) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With updateSelection true the object is toggled in or out; with false it replaces the
		/// whole selection, and null clears it.
		/// </summary>
		internal void Set(IEditorObject selectedObject, bool updateSelection)
		{
			if (!_editor.EditingGroupModeEnabled)
			{
				EditorGroupObject group = _editor.GetEditorGroup(selectedObject);
				if (group != null)
				{
					selectedObject = group;
				}
			}

			if (!updateSelection)
			{
				// No change when the object is already the only one selected, or when clearing an
				// already empty selection.
				if ((_currentSelection.Count == 1 && _currentSelection[0] == selectedObject) ||
					(_currentSelection.Count == 0 && selectedObject == null))
				{
					return;
				}
			}
			else
			{
				// Toggling with null does nothing.
				if (selectedObject == null)
				{
					return;
				}
			}

			if (updateSelection)
			{
				if (_currentSelection.Contains(selectedObject))
				{
					_currentSelection.Remove(selectedObject);

					// If the pivot is deselected, the first remaining object becomes pivot, or
					// null when none remain.
					if (_currentPivot == selectedObject)
					{
						if (_currentSelection.Count > 0)
						{
							_currentPivot = _currentSelection[0];
						}
						else
						{
							_currentPivot = null;
						}
					}
				}
				else
				{
					_currentSelection.Add(selectedObject);
					// A newly added object becomes the pivot.
					_currentPivot = selectedObject;
				}
			}
			else
			{
				_currentSelection.Clear();
				if (selectedObject != null)
				{
					_currentSelection.Add(selectedObject);
				}
				_currentPivot = selectedObject;
			}

			SelectionChanged();
		}
		
		private void SelectionChanged()
		{
			OnSelectionChanged(_currentPivot, _currentSelection);
			UpdateRelationList();
		}

		private void UpdateRelationList()
		{
			_currentRelations.Clear();
			foreach (IEditorObject selectedObject in _currentSelection)
			{
				selectedObject.AddRelationsToList(_currentRelations);
			}
			OnRelationListChanged(_currentRelations);
		}

		internal void Set(IEditorObject selectedPivot, List<IEditorObject> selectedObjects, bool updateSelection)
		{
			if (!_editor.EditingGroupModeEnabled)
			{
				EditorGroupObject group = _editor.GetEditorGroup(selectedPivot);
				if (group != null)
				{
					selectedPivot = group;
				}
			}

			List<IEditorObject> newSelection = new List<IEditorObject>();
			foreach (IEditorObject selectedObject in selectedObjects)
			{
				EditorGroupObject group = _editor.EditingGroupModeEnabled ? null : _editor.GetEditorGroup(selectedObject);
				if (group != null)
				{
					// Members of the same group collapse into one group entry; other duplicates
					// are kept as given.
					if (!newSelection.Contains(group))
						newSelection.Add(group);
				}
				else
				{
					newSelection.Add(selectedObject);
				}
			}
			selectedObjects = newSelection;
				
			if (!updateSelection &&
				selectedObjects.Count == _currentSelection.Count)
			{
				// Compares Uids position by position after sorting, so "unchanged" is detected
				// only when the current list is in the same comparer order.
				selectedObjects.Sort(_editorObjectComparer);

				bool different = false;
				for (int i = 0; i < selectedObjects.Count; ++i)
				{
					if (selectedObjects[i].Uid != _currentSelection[i].Uid)
					{
						different = true;
					}
				}
				if (!different && selectedPivot == _currentPivot)
				{
					return; 
				}
			}

			if (!updateSelection)
			{
				_currentSelection.Clear();
				_currentSelection.AddRange(selectedObjects);
				_currentPivot = selectedPivot;
			}
			else
			{
				// If every given object is already selected, the call deselects them; otherwise it
				// adds the missing ones. With {A,B} selected, {A} removes A, and {A,C} adds C and
				// sets the pivot. An empty list takes the remove path and removes nothing.
				bool removeMode = true;
				for (int i = 0; i < selectedObjects.Count; ++i)
				{
					if (!_currentSelection.Contains(selectedObjects[i]))
					{
						removeMode = false;
						break;
					}
				}

				if (removeMode)
				{
					for (int i = 0; i < selectedObjects.Count; ++i)
					{
						_currentSelection.Remove(selectedObjects[i]);
					}
					if (!_currentSelection.Contains(_currentPivot))
					{
						if (_currentSelection.Count > 0)
						{
							_currentPivot = _currentSelection[0];
						}
						else
						{
							_currentPivot = null;
						}
					}
				}
				else
				{
					for (int i = 0; i < selectedObjects.Count; ++i)
					{
						if (!_currentSelection.Contains(selectedObjects[i]))
						{
							_currentSelection.Add(selectedObjects[i]);
						}
					}
					_currentPivot = selectedPivot;
				}
				// Toggle results are kept in comparer order.
				_currentSelection.Sort(_editorObjectComparer);
			}

			SelectionChanged();
		}

		internal void DeleteSelectedObjects()
		{
			if (_currentSelection.Count > 0)
			{
				// The copy keeps the objects after the selection is cleared; listeners see the
				// empty selection before any object is deleted.
				List<IEditorObject> objectsCopy = new List<IEditorObject>();
				objectsCopy.AddRange(_currentSelection);
				_currentSelection.Clear();
				_currentPivot = null;
				OnSelectionChanged(_currentPivot, _currentSelection);
				UpdateRelationList();

				for (int i = 0; i < objectsCopy.Count; ++i)
				{
					// A non-group object is taken out of its group before it is deleted; group
					// objects skip this step.
					if (!(objectsCopy[i] is EditorGroupObject))
					{
						EditorGroupObject groupObject = _editor.GetEditorGroup(objectsCopy[i]);
						if (groupObject != null)
						{
							groupObject.Remove(objectsCopy[i]);
						}
					}
					objectsCopy[i].Delete();
				}
			}
		}

		internal void OnEditorObjectChanged(IEditorObject objectChanged)
		{
			// Relations are rebuilt only when the changed object is currently selected.
			if (_currentSelection.Contains(objectChanged, EditorObjectEquialityComparer.Instance))
			{
				UpdateRelationList();
			}
		}

		internal void RemoveFromSelection(IEditorObject editorObject)
		{
			if (_currentSelection.Contains(editorObject, EditorObjectEquialityComparer.Instance))
			{
				_currentSelection.Remove(editorObject);
				// Same pivot hand-off as in Set: the first remaining object, or null.
				if (_currentPivot == editorObject)
				{
					if (_currentSelection.Count > 0)
					{
						_currentPivot = _currentSelection[0];
					}
					else
					{
						_currentPivot = null;
					}
				}
				SelectionChanged();
			}
		}
	}
}
