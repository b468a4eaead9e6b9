/*
 * Routes one frame of editor input. ProcessFrameInput first lets the chat and GUI toggles claim
 * the frame, then moves the camera, either free-flying or through player control. It then tries
 * history, mode toggles and copy/paste in that order, stopping at the first that returns true. If
 * none claims the frame, it starts any tool whose shortcut went down and hands the input to the
 * tool manager. Free movement drives a character controller found under the active camera and
 * eases the camera toward it. Rotation state carries over between frames so that start and end
 * events fire once per change and the cursor stays hidden while rotating.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using ylands.gui;
using g = ylands.g;
using System.Xml.Serialization;

namespace ylands.scripts
{
    public class EditorInputSink : InputSink
    {
        private ToolManager m_toolManager;
        private GenesysEditor m_editor;
        private GenesysView m_view;

        /// <summary>
        /// Last frame's rotation state; MoveFreeCamera compares it with the new value to detect
        /// start and end, and HasCursor and IsCameraRotating read it.
        /// </summary>
        bool m_rotating;
        /// <summary>
        /// Looked up on the first MoveFreeCamera call among the active camera's children and cached
        /// from then on; it is not looked up again.
        /// </summary>
        CharacterController m_characterController;

        /// <summary>
        /// Velocity state that Vector3.SmoothDamp updates through ref; it must persist across
        /// frames for the easing to stay continuous.
        /// </summary>
        Vector3 m_currentCameraVelocity;

        public EditorInputSink(ToolManager toolManager, GenesysView view, GenesysEditor editor)
        {
            m_toolManager = toolManager;
            m_editor = editor;
            m_view = view;

            m_rotating = false;

            m_currentCameraVelocity = Vector3.zero;
        }

        /// <summary>
        /// Replaces the view that EditorModeToggles offers each input to before any shortcut.
        /// </summary>
        public GenesysView View
        {
            set 
            {
                m_view = value;
            }
        }

        public void MoveFreeCamera(FrameInput input)
        {
            // Holding either Ctrl key freezes the camera for the frame, including the rotation
            // state and its start and end events.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                return;
            }

            if (m_characterController == null)
            {
                m_characterController = CCameraManager.Instance.activeCamera.gameObject.GetComponentInChildren<CharacterController>();
            }

            bool rotatingPrev = m_rotating;
            // Rotation needs the toggle action held and the tool manager's consent. While
            // rotating, any active selection tool is cancelled and horizontal mouse motion counts
            // double relative to vertical.
            m_rotating = input.GetState(ActionTrigger.EDITOR_TOGGLE_CAMERA_ROTATION) && m_toolManager.CanStartRotation();
            if (m_rotating)
            {
                m_toolManager.CancelSelectionTool();
                CCameraManager.Instance.activeCamera.Rotate(input.FixedDeltaFactor * new Vector2(input.SecondaryAxisValues.x * 2.0f, input.SecondaryAxisValues.y), true, false);
            }
            
            if (m_rotating && !rotatingPrev)
            {
                m_editor.OnCameraRotationStart.Invoke();
            }
            else if (!m_rotating && rotatingPrev)
            {
                m_editor.OnCameraRotationEnd.Invoke();
            }

            Transform m_Transform = g.CameraMgr.activeCamera.m_Transform;

            Vector3 vMove = Vector3.zero;

            Vector3 cameraRight = m_Transform.right;
            Vector3 cameraForward = m_Transform.forward;

            Vector2 scrollWheel = Input.mouseScrollDelta;

            // Wheel motion over UI is discarded so scrolling a panel does not also move the
            // camera.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                scrollWheel = Vector2.zero;
            }

            // When not rotating, the axes are flattened so the movement keys keep altitude.
            // Looking straight down leaves forward at zero, because normalizing a near-zero vector
            // yields zero. While rotating, the full axes are used, so forward follows the view's
            // pitch.
            if (!m_rotating)
            {
                //Ignoring y value
                cameraRight.y = 0;
                cameraForward.y = 0;

                // base move on horizontal plane
                cameraRight.Normalize();
                cameraForward.Normalize();
            }

            if (input.GetState(ActionTrigger.MOVE_LEFT))
            {
                vMove -= cameraRight;
            }
            if (input.GetState(ActionTrigger.MOVE_RIGHT))
            {
                vMove += cameraRight;
            }

            if (input.GetState(ActionTrigger.MOVE_FORWARD))
            {
                vMove += cameraForward;
            }
            if (input.GetState(ActionTrigger.MOVE_BACK))
            {
                vMove -= cameraForward;
            }

            // Vertical movement is ignored while the play-control action is held.
            if (input.GetState(ActionTrigger.EDITOR_MOVE_DOWN) && !input.GetState(ActionTrigger.EDITOR_USE_PLAY_CONTROL))
            {
                vMove.y -= 1;
            }
            if (input.GetState(ActionTrigger.EDITOR_MOVE_UP) && !input.GetState(ActionTrigger.EDITOR_USE_PLAY_CONTROL))
            {
                vMove.y += 1;
            }

            // Scrolling adds the reticle ray direction and then scales the whole vector, key
            // movement included, by scroll y times 10. For example, one notch up (y=1) with no
            // keys gives ray times 10, and after the 30 multiplier 300 units per second. Scrolling
            // down reverses key movement as well.
            if (Mathf.Abs(scrollWheel.magnitude) >= 0.1f)
            {
                Ray ray = CGameModeManager.Instance.GetScreenRayFromReticle();
                Vector3 currentRayDirection = ray.direction;
                vMove += currentRayDirection;
                vMove *= scrollWheel.y * 10.0f;
            }

            // Base speed is 30, or 100 with the speed-up action, in units per second because the
            // move is then scaled by TimeDelta.
            float fMultiplier = (input.GetState(ActionTrigger.EDITOR_SPEED_UP_CAMERA_MOVEMENT)) ? 100.0f : 30.0f;
            vMove *= fMultiplier;

            // Moving through the character controller lets collisions stop the target the camera
            // follows.
            m_characterController.Move(vMove * input.TimeDelta);

            // Camera path

            m_Transform.position = Vector3.SmoothDamp(m_Transform.position, m_characterController.transform.position, ref m_currentCameraVelocity, 0.05f);
            // After the camera eases toward the controller over about 0.05 s, the controller is
            // put back at its parent's origin. Each frame's Move is therefore an offset from there
            // and does not accumulate.
            m_characterController.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Checks one shortcut after another and returns true on the first that fires. The view
        /// gets the input first, and catalog scrolling takes the wheel before any toggle.
        /// </summary>
        private bool EditorModeToggles(FrameInput input)
        {
            if (m_view.ProcessInput(input))
            {
                return true;
            }

            if(YGUIEditorCatalogPanel.Instance.CatalogAreaHovered)
            {
                var _catalogPanel = YGUIEditorCatalogPanel.Instance;
                Vector2 scrollWheel = Input.mouseScrollDelta;

                // Over the catalog, each wheel notch moves the scrollbar five steps and clamps it
                // to 0..1. For example, with 20 steps one notch shifts the value by 0.25. With
                // zero steps or no wheel motion, the checks continue.
                var steps = _catalogPanel._listScrollbar.numberOfSteps;
                if (steps > 0 && scrollWheel.y != 0)
                {
                    _catalogPanel._listScrollbar.value = Mathf.Clamp01(_catalogPanel._listScrollbar.value += 1f / _catalogPanel._listScrollbar.numberOfSteps * scrollWheel.y * 5f);
                    return true;
                }
            }

            //Play / Exit Editor
            if (input.EvtTap(ActionTrigger.EDITOR_CHAR_MODE_TOGGLE))
            {
                ylands.CGameModeManager.Instance.EditMode.ToogleMode();
                return true;
            }

            //Debug Scenario
            if (!ylands.g.IsGameEditorMode)
            {
                if (input.EvtTap(ActionTrigger.EDITOR_DEBUG_SCENARIO))
                {
                    CGameModeManager.Instance.EditMode.StartDebug(false);
                    return true;
                }
                else if (input.EvtTap(ActionTrigger.EDITOR_DEBUG_SCENARIO_FROM_CAMERA_POSITION))
                {
                    CGameModeManager.Instance.EditMode.StartDebug(true, ylands.g.CameraMgr.activeCamera.m_Transform.position, ylands.g.CameraMgr.activeCamera.m_Transform.eulerAngles);
                    return true;
                }
            }

            //Edit group
            if (input.EvtTap(ActionTrigger.SECONDARY_ACTION) && m_editor.EditingGroupModeEnabled && m_toolManager.OnlySelectionToolIsActive)
            {
                m_editor.EndEdittingGroup();
                return true;
            }
            else if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl) && input.EvtDown(ActionTrigger.EDITOR_FORCE_FREE_BUILDING_MODE))
            {
                m_editor.ForceGridBuildingModeDisabledWithKey = true;
                m_editor.IsGridBuildingForced = false;
                return true;
            }
            else if (input.EvtUp(ActionTrigger.EDITOR_FORCE_FREE_BUILDING_MODE))
            {
                m_editor.ForceGridBuildingModeDisabledWithKey = false;
                m_editor.UpdateGridBuildingModeFromCurrentSelection();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_VERTICAL_MODE))
            {
                YGUIEditor.Instance.ToggleVerticalMode();
                return true;
            }

            if(input.EvtTap(ActionTrigger.EDITOR_TOGGLE_SURFACE_SNAPPING))
            {
                YGUIEditor.Instance.ToggleSurfaceSnapping();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_OBJECT_SNAPPING))
            {
                YGUIEditor.Instance.ToggleObjectSnapping();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_TRANSLATION_GRID))
            {
                YGUIEditor.Instance.ToggleTranslationGrid();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_ROTATION_GRID))
            {
                YGUIEditor.Instance.ToggleRotationGrid();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_SCALE_GRID))
            {
                YGUIEditor.Instance.ToggleScaleGrid();
                return true;
            }

            // Ignored while the player controls movement. The next widget is the current enum
            // value plus one, wrapping after 3 back to 0. A result that matches no case only
            // consumes the tap.
            if (input.EvtTap(ActionTrigger.EDITOR_CYCLE_SELECTION_WIDGET) && !CGameModeManager.Instance.HasPlayerControlMovement())
            {
                switch ((SelectionPivotWidget)(((int)m_editor.SelectionWidget + 1) % 4))
                {
                    case SelectionPivotWidget.None:
                        YGUIEditor.Instance.EnableModeSelect();
                        break;

                    case SelectionPivotWidget.Rotation:
                        YGUIEditor.Instance.EnableModeRotate();
                        break;

                    case SelectionPivotWidget.Translation:
                        YGUIEditor.Instance.EnableModeTranslate();
                        break;

                    case SelectionPivotWidget.Scale:
                        YGUIEditor.Instance.EnableModeScale();
                        break;

                    default:
                        break;
                }
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_WIDGET_COORDINATE_SYSTEM))
            {
                YGUIEditor.Instance.ToggleWidgetCoordinateSystem();
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_PLACING_OBJECT_ALIGNING))
            {
                g.Editor.TogglePlacingObjectAlignment();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only while Ctrl is held. Copy, cut and duplicate take the current selection
        /// together with its pivot.
        /// </summary>
        private bool CopyPaste(FrameInput input)
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                if (input.EvtDown(ActionTrigger.EDITOR_COPY))
                {
                    m_editor.Copy(m_editor.CurrentSelection(), m_editor.CurrentSelectionPivot());
                    return true;
                }
                else if (input.EvtDown(ActionTrigger.EDITOR_CUT))
                {
                    m_editor.Cut(m_editor.CurrentSelection(), m_editor.CurrentSelectionPivot());
                    return true;
                }
                else if (input.EvtDown(ActionTrigger.EDITOR_PASTE))
                {
                    Ray selectRay = CGameModeManager.Instance.GetScreenRayFromReticle();
                    RaycastHit hit;
                    // Pastes at the point where the reticle ray hits terrain or a building. With
                    // no hit, nothing is pasted, but the key is still consumed.
                    if (Physics.Raycast(selectRay, out hit, float.MaxValue, g.Constant.LayerTerrainOrBuildingMask))
                    {
                        m_editor.Paste(hit.point);
                    }
                    return true;
                }
                else if (input.EvtDown(ActionTrigger.EDITOR_DUPLICATE))
                {
                    m_editor.Duplicate(m_editor.CurrentSelection(), m_editor.CurrentSelectionPivot());
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This interface entry claims every input without doing anything; frame handling runs
        /// through ProcessFrameInput.
        /// </summary>
        bool InputSink.ProcessInput(FrameInput input)
        {
            return true;
        }

        public bool ProcessFrameInput(FrameInput input)
        {
            if (CController._EnterChatEvt(input)) return true;
            if (CController._ToggleGuiEvt(input)) return true;


            // Camera movement runs before any shortcut check, so the camera still moves on frames
            // that a shortcut consumes.
            if (!ylands.CGameModeManager.Instance.HasPlayerControlMovement())
            {
                MoveFreeCamera(input);
            }
            else
            {
                CControls.Instance.ActiveController.JustCameraAndPlayerMovement(input);
            }

            if (History(input))
            {
                return true;
            }

            if (EditorModeToggles(input))
            {
                return true;
            }

            if (CopyPaste(input))
            {
                return true;
            }

            // Tool shortcuts do not return early. Several tools can start in one frame, and the
            // tool manager still receives the same input afterwards.
            if (input.EvtDown(ActionTrigger.EDITOR_TERRAFORMING_TOOL))
            {
                m_toolManager.StartTerraforming();
            }

            if (input.EvtDown(ActionTrigger.EDITOR_EYE_DROP_TOOL))
            {
                m_toolManager.StartEyeDropTool();
            }

            if (input.EvtDown(ActionTrigger.EDITOR_ENERGY_LINKER_TOOL))
            {
                m_toolManager.StartEnergyLinkerTool();
            }

            if (input.EvtDown(ActionTrigger.EDITOR_ERASER_TOOL))
            {
                m_toolManager.StartEraserTool();
            }

            if (input.EvtDown(ActionTrigger.EDITOR_EDIT_ACTIVE_GROUP))
            {
                // Toggles group editing: ends it if active, otherwise starts it on the selection
                // pivot, but only when that pivot is a group.
                if (g.Editor.EditingGroupModeEnabled)
                {
                    g.Editor.EndEdittingGroup();
                }
                else
                {
                    IEditorObject temp = g.Editor.CurrentSelectionPivot();
                    if (temp != null && temp.Type == EditorObjectType.Group)
                    {
                        g.Editor.StartEdittingGroup(temp as EditorGroupObject);
                    }
                }
            }

            return m_toolManager.ProcessInput(input);
        }

        /// <summary>
        /// Undo and redo act only with Ctrl held; without Ctrl the key falls through to the later
        /// handlers.
        /// </summary>
        private bool History(FrameInput input)
        {
            //Undo
            if (input.EvtDown(ActionTrigger.EDITOR_UNDO))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    m_editor.Undo();
                    return true;
                }
            }

            //Redo
            if (input.EvtDown(ActionTrigger.EDITOR_REDO))
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                {
                    m_editor.Redo();
                    return true;
                }
            }

            return false;
        }

        public bool HasCursor
        {
            // No cursor is shown while the camera rotates or while the player controls movement.
            get { return !m_rotating && !ylands.CGameModeManager.Instance.HasPlayerControlMovement(); }
        }

        public void OnFocusChange(InputSinkFocusChange change)
        { }

        public bool IsCameraRotating
        {
            get { return m_rotating; }
        }
    }
}
