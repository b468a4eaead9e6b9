/*
 * Routes editor input to a stack of tools whose bottom is the selection tool, which PopTool,
 * CancelCurrentTool and RemoveAllOtherTools never remove. Each frame ProcessInput records where
 * the primary press happened, handles secondary-button cancelling and the context menu, and, while
 * only the selection tool is active, turns presses into double-click edits, widget drags,
 * hold-and-drag moves or rotations and deletions; remaining input goes to the top tool. The Start*
 * methods push specialised tools, and Start and End pair up to subscribe and unsubscribe catalog
 * selection.
 */
using System.Collections.Generic;
using ylands.gui;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ylands.scripts
{
	public class ToolManager
	{
		private GenesysEditor _editor;
		private Stack< Tool > _toolStack;

		public const float MouseHoldDragTimeLimit = 0.3f;
		private const float CancelTimeLimit = 0.3f;
		private UnstoppablePassiveTimer _cancelToolTimer;
		/// <summary>
		/// Set when the primary button is released, cleared on the next press; widget drags need it
		/// false so a stale press ray isn't reused.
		/// </summary>
		private bool _lastMouseDownIsInvalid;
		
		private float _lastMouseDown;
		private Ray _lastMouseDownCameraRay;
		private Vector3 _lastMouseDownScreenPosition;
		private Vector3 _lastMouseDownWorldPosition;
		private float _lastMouseUp;
		private IEditorObject _lastMouseDownObject;
		
		private bool _skipNextMouseUp;

		public ToolManager(GenesysEditor editor)
		{
			ClearLastMouseDown();
			
			this._editor = editor;
			this._toolStack = new Stack< Tool >();
			this._toolStack.Push(new SelectionTool(editor, this._editor.View, true));
			this._cancelToolTimer = new UnstoppablePassiveTimer();

			_skipNextMouseUp = false;
		}
		
		public void ClearLastMouseDown()
		{
			// With both times at float.MinValue, _lastMouseDown > _lastMouseUp is false, so no
			// hold-and-drag starts until a fresh press.
			_lastMouseDown = float.MinValue;
			_lastMouseUp = _lastMouseDown;
			_lastMouseDownObject = null;
		}

		public IEditorObject LastMouseDownObject
		{
			get { return _lastMouseDownObject; }
		}

		public void Start()
		{
			YGUIEditor.OnCatalogEntrySelected += StartPlacing;
		}

		public void End()
		{
			YGUIEditor.OnCatalogEntrySelected -= StartPlacing;
		}

		/// <summary>
		/// The outgoing tool is deactivated before the push and the new one activated after the
		/// editor is told, so the active flag moves from the old top to the new one.
		/// </summary>
		private void PushTool(Tool tool)
		{
			_toolStack.Peek().OnActiveChanged(false); 
			_toolStack.Push(tool);
			_editor.OnToolStart(tool);
			_toolStack.Peek().OnActiveChanged(true);
		}

		internal void PopTool()
		{
			if(_toolStack.Count > 1)
			{
				_toolStack.Peek().OnActiveChanged(false);
				_editor.OnToolEnd(_toolStack.Peek());
				_toolStack.Pop();
				_toolStack.Peek().OnActiveChanged(true);
			}
		}

		private bool TestStartEdittingOrManipulatingObjects(FrameInput input)
		{
			if(input.EvtUp(ActionTrigger.EDITOR_PRIMARY_ACTION))
			{
				_lastMouseUp = Time.realtimeSinceStartup;
			}

			if(input.EvtDown(ActionTrigger.EDITOR_PRIMARY_ACTION))
			{
				//double click to open edit window
				float timestamp = Time.realtimeSinceStartup;
				
				// Unless group editing is on, a press on a grouped object targets its group;
				// otherwise, or when there is no group, the focused object itself.
				IEditorObject focusedEditorObject = _editor.EditingGroupModeEnabled ? null : _editor.GetEditorGroup(CEditorFocus.Instance.Focused);
				if(focusedEditorObject == null)
				{
					focusedEditorObject = CEditorFocus.Instance.Focused;
				}
				// A second press on the same object within the limit counts as a double click:
				// pressing at 5.00 and again at 5.20 gives 0.20 < 0.3 and opens the edit window;
				// for a group it opens the window of the focused member.
				if(focusedEditorObject != null &&
				   timestamp-_lastMouseDown < MouseHoldDragTimeLimit &&
				   focusedEditorObject == _lastMouseDownObject)
				{
					if(focusedEditorObject.Type == EditorObjectType.Group)
					{
						if(CEditorFocus.Instance.Focused != null)
						{
							CEditorFocus.Instance.Focused.OpenEditWindow();
						}
					}
					else
					{
						focusedEditorObject.OpenEditWindow();
					}
					_lastMouseDownObject = null; //suppress possible dragging after double click
					return true;
				}
			
				_lastMouseDown = timestamp;
				_lastMouseDownObject = focusedEditorObject;
				
				//is selected object ==> drag&drop to move it around
				
				if(focusedEditorObject != null && _editor.SelectionContains(focusedEditorObject) &&
					!input.GetState(ActionTrigger.EDITOR_UPDATE_SELECTION))
				{
					// Consuming the press keeps the selection tool from changing the selection,
					// unless the update-selection modifier is held.
					return true;
				}
			}
			if(input.EvtUp(ActionTrigger.EDITOR_PRIMARY_ACTION))
			{
				_lastMouseDownIsInvalid = true;
			}

			// Hold-and-drag: pressing at 10.00 and still holding at 10.35 passes 0.35 >= 0.3, and
			// the press must be newer than the last release; setting _lastMouseUp to
			// _lastMouseDown+1 below makes that comparison false, so a tool is pushed only once
			// per press.
			if(Time.realtimeSinceStartup-_lastMouseDown >= MouseHoldDragTimeLimit &&
				_lastMouseDown > _lastMouseUp && input.GetState(ActionTrigger.EDITOR_PRIMARY_ACTION))
			{
				if(TestSelectionWidgetDrag(input))
				{
					_lastMouseUp = _lastMouseDown+1;
					return true;
				}
				
				if(_lastMouseDownObject != null)
				{
					//hold & drag
					_lastMouseUp = _lastMouseDown+1;
					if(input.GetState(ActionTrigger.EDITOR_ROTATE))
					{
						PushTool(new RotateAroundYAxisTool(_editor, _lastMouseDownObject));
					}
					else
					{
						PushTool(new DragAndDropTool(_lastMouseDownScreenPosition, _lastMouseDownObject, _lastMouseDownWorldPosition, _editor));
					}
				}
				return true;
			}
			return false;
		}

		public bool CanStartRotation()
		{
			return true;
		}
		
		/// <summary>
		/// With only the selection tool it is cancelled but stays on the stack; otherwise the top
		/// tool is deactivated, reported to the editor, cancelled and popped, and the one below
		/// reactivated.
		/// </summary>
		public void CancelCurrentTool()
		{
			if(_toolStack.Count > 1)
			{
				_toolStack.Peek().OnActiveChanged(false);
				_editor.OnToolEnd(_toolStack.Peek());
			}
				
			_toolStack.Peek().Cancel();
			if(_toolStack.Count > 1)
			{
				_toolStack.Pop();
				_toolStack.Peek().OnActiveChanged(true);
			}
		}

		public bool OnlySelectionToolIsActive
		{
			get { return _toolStack.Count == 1; }
		}

		public bool ProcessInput(FrameInput input)
		{
			if(input.EvtDown(ActionTrigger.EDITOR_PRIMARY_ACTION))
			{
				_lastMouseDownCameraRay = g.Camera.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
				_lastMouseDownScreenPosition = Input.mousePosition;
				_lastMouseDownWorldPosition = CEditorFocus.Instance.FocusHitPosition;
				_lastMouseDownIsInvalid = false;
			}

			if(input.EvtDown(ActionTrigger.EDITOR_SECONDARY_ACTION))
			{
				// A secondary release before this timer expires counts as a quick click that
				// cancels the current tool.
				_cancelToolTimer.Start(CancelTimeLimit);
			}

			// With no tool above the selection tool, a secondary tap cancels the selection tool
			// and opens the context menu.
			if(input.EvtTap(ActionTrigger.EDITOR_SECONDARY_ACTION) && _toolStack.Count == 1)
			{
				_toolStack.Peek().Cancel();
				YGUICanvas.Instance.ShowContextMenu();
				return true;
			}

			if(input.EvtUp(ActionTrigger.EDITOR_SECONDARY_ACTION) && 
				_cancelToolTimer.IsRunning() && !_cancelToolTimer.HasExpired() && 
				_toolStack.Peek().CanCancel())
			{
				CancelCurrentTool();
				return true;
			}
			
			
			if(_toolStack.Count == 1)
			{
				if(input.EvtDown(ActionTrigger.EDITOR_PRIMARY_ACTION))
				{
					if(CEditorFocus.Instance.Focused == null || 
					   	CEditorFocus.Instance.Focused != _editor.CurrentSelectionPivot())
					{
						if(TestSelectionWidgetDrag(input))
						{
							return true;
						}
					}
				}

				if(TestStartEdittingOrManipulatingObjects(input))
				{
					return true;
				}
				
				if(input.EvtDown(ActionTrigger.EDITOR_DELETE))
				{
					_editor.DeleteSelectedObjects();
				    return true;
				}

			}


			// When the top tool doesn't consume the input it gets TryConfirm, except for the first
			// primary release after StartPicking, which is swallowed and clears the flag.
			bool toolFrameReleaseOptimalization = _toolStack.Peek().ProcessInput(input);
			if(!toolFrameReleaseOptimalization)
			{
			    if(_skipNextMouseUp && input.EvtUp(ActionTrigger.EDITOR_PRIMARY_ACTION))
                {
                    _skipNextMouseUp = false;
                }
                else
                {
			        _toolStack.Peek().TryConfirm(input);
    			}
			}
			return true;
		}

		private bool TestSelectionWidgetDrag(FrameInput input)
		{
			RaycastHit hit;
			
			// Casts the ray stored at the last press, not the current mouse ray, against helper
			// objects, and only when the pointer isn't over UI and the press hasn't been released.
			if(MouseIsInWorld && !_lastMouseDownIsInvalid &&
				Physics.Raycast(_lastMouseDownCameraRay, out hit, float.MaxValue, g.Constant.LayerHelperObjectsMask))
			{
				// Expects the widget component two levels above the hit collider; any widget hit
				// returns true, even if no axis could be read and no tool was pushed.
				CWidgetAxes widget = hit.collider.transform.parent.parent.GetComponent<CWidgetAxes>();
				if(widget != null)
				{
					Vector3 axis;
					CWidgetAxes.AxisType axisType;
					if(widget.GetVector(hit.collider.gameObject, out axis, out axisType))
					{
						switch(_editor.SelectionWidget)
						{
							case SelectionPivotWidget.Translation:
								PushTool(new DragAndDropOneAxis(axis, _lastMouseDownScreenPosition, _editor));
								break;
							case SelectionPivotWidget.Rotation:
								PushTool(new RotateAroundAxisTool(axis, _editor, axisType, hit.point));
								break;
							case SelectionPivotWidget.Scale:
								PushTool(new ScaleOneAxis(axis, _lastMouseDownScreenPosition, _editor));
								break;
						}
					}
					return true;
				}
			}
			return false;
		}

		public bool MouseIsInWorld
		{
			get { return !EventSystem.current.IsPointerOverGameObject(); }

		}

		public void OnGUIRender()
		{
			_toolStack.Peek().OnGUIRender();
		}

		public bool NeedsOnGUIRender
		{
			get { return _toolStack.Peek().NeedsOnGUIRender; }
		}

		internal void StartPlacing(EditorCatalogEntry catalogEntry)
		{
			if(ylands.gui.g.PanelManager.Current != null)
			{
				//dont place object when some dialog is open
				return;
			}
			RemoveAllOtherTools();
			PushTool(new PlacingTool(catalogEntry, _editor));
		}

		internal void StartPicking(System.Action<IEditorObject> OnObjectPicked, PickingTool.Mode mode)
		{
			// Unlike the other Start methods, picking stacks on top of the current tools instead
			// of clearing them.
			PushTool(new PickingTool(_editor, _editor.View, OnObjectPicked, mode));

            // after button is pressed and holded, new tool is activated, new tool is released, that's all
            // then release of mouse is called, this fixes this issue using "skipNextMouseUp" variable
			_skipNextMouseUp = true;
		}

		internal void StartTerraforming()
		{
			RemoveAllOtherTools();
			PushTool(new TerraformingTool(_editor));
		}

		internal void StartEraserTool()
		{
			RemoveAllOtherTools();
			PushTool(new EraserTool(_editor));
		}

		internal void StartEnergyLinkerTool()
		{
			RemoveAllOtherTools();
			PushTool(new EnergyLinkerTool(_editor));
		}

		internal void StartEyeDropTool()
		{
			RemoveAllOtherTools();
			PushTool(new EyeDropTool(_editor));
		}

		private void RemoveAllOtherTools()
		{
			while(_toolStack.Count > 1)
			{
				_toolStack.Peek().Cancel();
				PopTool();
			}
		}

		internal void CancelSelectionTool()
		{
			if(_toolStack.Count == 1)
			{
				_toolStack.Peek().Cancel();
			}
		}

	}
}
