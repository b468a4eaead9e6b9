/*
 * Coordinates a scene editor: this object owns the view, tool manager, input sink, selection,
 * groups, copy/paste, blueprints, history, GUI memory, terraformer and grid building mode, and
 * many of its public methods forward to one of them. Input flows from SetActive, which pushes the
 * input sink onto the input focus, to Update, which hands each frame's collected input to that
 * sink while it has focus. Selection changes come back from the Selection object through wired
 * handlers that update grid building mode and then raise the editor's own events. Deletions are
 * recorded as history points built from atomics. Editor settings, groups and view state go to and
 * from a versioned binary blob through ToBytes and FromBytes in a fixed field order. The
 * constructor runs first; Start then enables camera collision, starts the tool manager and groups,
 * and subscribes to terrain collider updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using g = ylands.g;

namespace ylands.scripts {
    /// <summary>
    /// Owns one instance of each editor subsystem plus the editing settings; outside code reaches
    /// the subsystems through forwarding methods, except where a property hands one out directly
    /// (View, ToolManager, Terraformer, GUIMemory).
    /// </summary>
    public class GenesysEditor {
        private ToolManager _toolManager;
        /// <summary>
        /// Written first by ToBytes; FromBytes gates later blocks on the value it reads back:
        /// groups need at least 1, the second header integer needs at least 2, and view state needs
        /// at least 3.
        /// </summary>
        public const int GenesysSaveVersion = 3;

        //==========================================
        // EVENTS
        //==========================================
        public Action<IEditorObject, List<IEditorObject>> OnSelectionChanged = (a, b) => { };
        public Action<List<EditorObjectRelation>> OnRelationListChanged = (a) => { };
        public Action<SelectionPivotWidget> OnSelectionWidgetChanged = (a) => { };
        public Action<CoordinateSystem> OnWidgetCoordinateSystemChanged = (a) => { };
        public Action OnCameraRotationStart = () => { };
        public Action OnCameraRotationEnd = () => { };
        public Action<Tool> OnToolStart = (a) => { };
        public Action<Tool> OnToolEnd = (a) => { };
        public Action<IEditorObject> OnPositionChanged = (a) => { };
        public Action<IEditorObject> OnScaleChanged = (a) => { };
        public Action OnGLObjectScaleChanged = () => { };
        public Action OnHistoryListChanged = () => { };
        public Action OnRedoOrUndoUsed = () => { };
        public Action<bool> OnForcedGridBuildingModeChanged = (a) => { };
        public Action<bool> OnTerraformerToggled = (a) => { };

        public const float SnappingDistance = 0.5f;

        // Concrete systems
        private EditorInputSink _inputSink;
        private Selection _selection;
        private GenesysGroups _groups;
        /// <summary>
        /// Group currently open for editing, or null when no group is being edited;
        /// EditingGroupModeEnabled is derived from this field alone.
        /// </summary>
        private EditorGroupObject _editedGroup;
        private CopyPaster _copyPaster;
        private GenesysHistory _history;
        private GenesysGUIMemory _guiMemory;
        private BlueprintManager _blueprints;
        // hold both logic and view realted memory 
        private GenesysView _view;
        /// <summary>
        /// Updated on every selection change, before OnSelectionChanged is raised.
        /// </summary>
        private BuildingGridMode _buildingGridMode;
        private EditorUltraTerraformer _ultraTerraformer;

        // EDITOR properties

        private SelectionPivotWidget _selectionWidget;
        private CoordinateSystem _selectionWidgetCoordinateSystem;
        private VerticalMode _verticalMode;

        // -snapping properties
        bool _surfaceSnapping;

        //    // -translation
        TranslationGrid _translationGrid;

        //    // -rotation
        RotationGrid _rotationGrid;

        //    // -scale
        ScaleGrid _scaleGrid;

        // other
        bool _objectSnapping;
        /// <summary>
        /// Mirrors the physics layer setting; only the CameraCollisionEnabled setter applies a
        /// change to Physics.
        /// </summary>
        bool _cameraCollision;
        bool _placingAlignment;
        
        // clipboard
        private ClipboardValueV3 _clipboardRot = new ClipboardValueV3();
        /// <summary>
        /// The position and rotation slots are independent: storing one leaves the other's value
        /// and valid flag as they were.
        /// </summary>
        private ClipboardValueV3 _clipboardPos = new ClipboardValueV3();
        /// <summary>
        /// Screen position maintained at the start of every Update, either from the visible cursor
        /// or as the screen centre.
        /// </summary>
        private Vector3 m_LastValidMousePosition;

        /// <summary>
        /// adjoin all genesys subsystems
        /// </summary>
        public GenesysEditor() {
            // The view is created first because the input sink constructor receives it, and the
            // tool manager is created before the sink for the same reason.
            _view = new GenesysView();

            _toolManager = new ToolManager(this);
            _inputSink = new EditorInputSink(_toolManager, _view, this);

            // Selection, groups, copy/paste and building grid mode receive this editor so they can
            // call back into it; groups are constructed here but only started in Start.
            _selection = new Selection(this);
            _groups = new GenesysGroups(this);
            _blueprints = new BlueprintManager();
            _copyPaster = new CopyPaster(this);
            _guiMemory = new GenesysGUIMemory();
            _history = new GenesysHistory();

            _ultraTerraformer = new EditorUltraTerraformer();
            _buildingGridMode = new BuildingGridMode(this);

            // events
            _selection.OnSelectionChanged += SelectionChanged;
            // Both selection events are relayed through private handlers, so the editor can react
            // before re-raising them to its own subscribers.
            _selection.OnRelationListChanged += RelationListChanged;

            // Default grids, constructed with 0.375, 90 and 1; FromBytes replaces all three with
            // deserialized instances.
            _translationGrid = new TranslationGrid(0.375f);
            _rotationGrid = new RotationGrid(90f);
            _scaleGrid = new ScaleGrid(1f);
            _objectSnapping = false;
        }

        /// <summary>
        /// Start this editor.
        /// </summary>
        public void Start() {
            // Assigned through the property so the setter also tells Physics to stop ignoring
            // collisions between the editor camera and terrain layers.
            CameraCollisionEnabled = true;

            _toolManager.Start();
            _groups.Start();

            // From here on, terrain collider updates reach the view through
            // OnTerrainColliderChanged.
            g.World.Engine.GetTerrainProcessor().OnCollidersUpdated += OnTerrainColliderChanged;
        }

        /// <summary>
        /// End this editor.
        /// </summary>
        public void End() {
            _toolManager.End();
        }

        // -getters-
        #region members1

        /// <summary>
        /// Current selection widget.
        /// </summary>
        public SelectionPivotWidget SelectionWidget {
            get { return _selectionWidget; }
            // Raises OnSelectionWidgetChanged on every assignment, even when the value is
            // unchanged.
            set {
                _selectionWidget = value;
                OnSelectionWidgetChanged(_selectionWidget);
            }
        }

        /// <summary>
        /// Current coordinate system.
        /// </summary>
        public CoordinateSystem SelectionWidgetCoordinateSystem {
            get { return _selectionWidgetCoordinateSystem; }
            // Like SelectionWidget, raises its event on every assignment.
            set {
                _selectionWidgetCoordinateSystem = value;
                OnWidgetCoordinateSystemChanged(_selectionWidgetCoordinateSystem);
            }
        }

        /// <summary>
        /// Is surface snapping enabled
        /// </summary>
        public bool SurfaceSnappingEnabled {
            get { return _surfaceSnapping; }
            set { _surfaceSnapping = value; }
        }

        /// <summary>
        /// Is object snapping enabled
        /// </summary>
        public bool ObjectSnappingEnabled {
            get { return _objectSnapping; }
            // Private setter: outside code changes object snapping only through
            // ToggleObjectSnapping.
            private set { _objectSnapping = value; }
        }

        /// <summary>
        /// Private setter: changed only through TogglePlacingObjectAlignment.
        /// </summary>
        public bool PlacingObjectAlignment {
            get { return _placingAlignment; }
            private set { _placingAlignment = value; }
        }

        /// <summary>
        /// Camera collision enabled
        /// </summary>
        public bool CameraCollisionEnabled {
            get { return _cameraCollision; }
            // Passing !_cameraCollision means true makes the editor camera layer collide with the
            // terrain layer, and false makes Physics ignore those contacts.
            private set {
                _cameraCollision = value;
                Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerTerrain, !_cameraCollision);
            }
        }

        /// <summary>
        /// Read by the instance AdjustAlignement overloads; setting it raises no event.
        /// </summary>
        public VerticalMode CurrentVerticalMode {
            get { return _verticalMode; }
            set {
                _verticalMode = value;
            }
        }

        /// <summary>
        /// The setter replaces the grid instance without raising any event.
        /// </summary>
        public TranslationGrid TranslationGrid {
            get { return _translationGrid; }
            set {
                _translationGrid = value;
            }
        }

        public RotationGrid RotationGrid {
            get { return _rotationGrid; }
            set {
                _rotationGrid = value;
            }
        }

        /// <summary>
        /// No setter: only FromBytes replaces the scale grid.
        /// </summary>
        public ScaleGrid ScaleGrid {
            get { return _scaleGrid; }
        }
        #endregion

        #region Toggling
        // --- Toggling stuff are here --- 

        /// <summary>
        /// Toggle the coordinate system from object to world. 
        /// </summary>
        public void ToggleWidgetCoordinateSystem() {
            // Goes through the property so OnWidgetCoordinateSystemChanged fires; Object switches
            // to World, and any other value switches to Object.
            if (_selectionWidgetCoordinateSystem == CoordinateSystem.Object)
                SelectionWidgetCoordinateSystem = CoordinateSystem.World;
            else
                SelectionWidgetCoordinateSystem = CoordinateSystem.Object;
        }

        public void ToggleVerticalMode() {
            // SeaLevel becomes SurfaceLevel, and any other mode becomes SeaLevel.
            if (CurrentVerticalMode == VerticalMode.SeaLevel)
                CurrentVerticalMode = VerticalMode.SurfaceLevel;
            else
                CurrentVerticalMode = VerticalMode.SeaLevel;
        }

        /// <summary>
        /// Toggle camera collision enabled
        /// </summary>
        public void ToggleCameraCollision() {
            CameraCollisionEnabled = !CameraCollisionEnabled;
        }

        /// <summary>
        /// Toggle surface snapping enabled
        /// </summary>
        public void ToggleSurfaceSnapping() {
            SurfaceSnappingEnabled = !SurfaceSnappingEnabled;
        }

        /// <summary>
        /// Toggle object snapping enabled
        /// </summary>
        public void ToggleObjectSnapping() {
            ObjectSnappingEnabled = !ObjectSnappingEnabled;
        }

        public void TogglePlacingObjectAlignment() {
            PlacingObjectAlignment = !PlacingObjectAlignment;
        }

        /// <summary>
        /// Toggle translation grid enabled
        /// </summary>
        public void ToggleTranslationGrid() {
            // Flips the flag on the grid held in the field; none of the grid toggles raise an
            // event.
            _translationGrid.Enabled = !_translationGrid.Enabled;
        }

        /// <summary>
        /// Toggle rotation grid enabled
        /// </summary>
        public void ToggleRotationGrid() {
            _rotationGrid.Enabled = !_rotationGrid.Enabled;
        }

        /// <summary>
        /// Toggle scale grid enabled
        /// </summary>
        public void ToggleScaleGrid() {
            _scaleGrid.Enabled = !_scaleGrid.Enabled;
        }
        #endregion //Toggling

        // ----tools---------------------------------------------

        /// <summary>
        /// Return the manager of the tools.
        /// </summary>
        public ToolManager ToolManager {
            get { return _toolManager; }
        }

        /// <summary>
        /// Start the placing tool.
        /// </summary>
        public void StartPlacing(global::ylands.gui.EditorCatalogEntry catalogEntry) {
            _toolManager.StartPlacing(catalogEntry);
        }

        /// <summary>
        /// Start the terraforming tool.
        /// </summary>
        public void StartTerraforming() {
            _toolManager.StartTerraforming();
        }

        /// <summary>
        /// The callback is handed to the tool manager unchanged; when it runs is decided there.
        /// </summary>
        internal void StartPicking(Action<IEditorObject> OnObjectPicked, PickingTool.Mode mode) {
            _toolManager.StartPicking(OnObjectPicked, mode);
        }

        internal void StartEyeDropTool() {
            _toolManager.StartEyeDropTool();
        }

        internal void StartEnergyLinkerTool() {
            _toolManager.StartEnergyLinkerTool();
        }

        /// <summary>
        /// Push and pop must pair up: Update feeds input to the sink only while it is the current
        /// input focus, so pushing is what makes the editor receive input. The view is refreshed in
        /// both cases.
        /// </summary>
        internal void SetActive(bool active) {
            if (active) {
                g.InputFocus.PushSink(_inputSink);
                _view.UpdateAllExceptGameLogics();
            } else {
                g.InputFocus.PopSink(_inputSink);
                _view.UpdateAllExceptGameLogics();
            }
        }

        /// <summary>
        /// Genesys update will trigger the execution of our mouse and key actions.
        /// </summary>
        public void Update() {
            // Remember last position the mouse was not locked at - this is needed to put the cursor back on screen at a decent place if no other place was hovered
            // Usually this is just when you press escape, otherwise you will click on something first.
            if (Cursor.visible) {
                m_LastValidMousePosition = Input.mousePosition;
            } else if (CGameModeManager.Instance.HasPlayerControlMovement()) {
                // Cursor hidden while the player controls movement: fall back to the screen
                // centre, for example (960, 540) on a 1920x1080 screen. If neither condition
                // holds, the previous value is kept.
                m_LastValidMousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
            }

            // Input is processed only when the frame input collector exists and this editor's sink
            // is current, so while another sink holds focus the editor ignores the frame.
            if (CSingleton<CFrameInputCollector>.Instance && g.InputFocus.Current == _inputSink) {
                var frameInput = CSingleton<CFrameInputCollector>.Instance.ThisFrame;
                var toolFrameInput = frameInput;
                // FirstTime is set to true before the frame input reaches the sink; the other
                // fields are passed as collected.
                toolFrameInput.FirstTime = true;
                _inputSink.ProcessFrameInput(toolFrameInput);
            }
        }

        /// <summary>
        /// Forwards to the tool manager; NeedsOnGUIRender reports whether the tool manager wants
        /// this call.
        /// </summary>
        public void OnGUIRender() {
            _toolManager.OnGUIRender();
        }

        public bool NeedsOnGUIRender {
            get {
                return _toolManager.NeedsOnGUIRender;
            }
        }

        /// <summary>
        /// The change is forwarded only to the selection.
        /// </summary>
        public void EmitEditorObjectChanged(IEditorObject objectChanged) {
            // send events here
            _selection.OnEditorObjectChanged(objectChanged);
        }

        public GenesysView View {
            get { return _view; }
        }

        public void RemoveFromSelection(IEditorObject editorObject) {
            _selection.RemoveFromSelection(editorObject);
        }

        #region Helper Methods
        /// <summary>
        /// Builds one history point for deleting the given objects without deleting anything
        /// itself. Atomics are added in a fixed order: group membership updates for objects inside
        /// groups, then one energy-connection atomic for the whole list, then per-object deletes. A
        /// group is broken before its members are deleted, so deleting a group of three entities
        /// adds a break atomic followed by three entity deletes. Any other object type, including a
        /// group nested in a group, throws NotImplementedException.
        /// </summary>
        public static history.HistoryPoint CreateHistoryPointForDeletingObjects(List<IEditorObject> objects) {
            List<HistoryAtomic> atomics = new List<HistoryAtomic>();
            atomics.AddRange(GetUpdateGroupHistoryAtomicsAfterDeletationOfObjects(objects));
            atomics.Add(new history.DeleteEnergyConnectionsAtomic(objects));
            foreach (var editorObject in objects) {
                switch (editorObject.Type) {
                case EditorObjectType.Entity:
                    atomics.Add(new history.DeleteEntityAtomic(editorObject as Entity));
                    break;
                case EditorObjectType.GameLogic:
                    atomics.Add(new history.DeleteEgloAtomic(editorObject as EditGameLogicObject));
                    break;
                case EditorObjectType.Group: {
                    var editorGroupObject = editorObject as EditorGroupObject;
                    // destroy the group first
                    atomics.Add(new history.BreakEditorObjectGroupAtomic(editorGroupObject));
                    // then just delete the objects as you would above
                    foreach (var groupMember in editorGroupObject.EditorObjects) {
                        switch (groupMember.Type) {
                        case EditorObjectType.Entity:
                            atomics.Add(new history.DeleteEntityAtomic(groupMember as Entity));
                            break;
                        case EditorObjectType.GameLogic:
                            atomics.Add(new history.DeleteEgloAtomic(groupMember as EditGameLogicObject));
                            break;
                        default:
                            throw new NotImplementedException();
                        }
                    }
                }
                break;
                default:
                    throw new NotImplementedException();
                }
            }
            // All atomics go into a single point named by the key genesys.history.delete.
            return new history.HistoryPointEgloSerialization("genesys.history.delete", atomics);
        }

        /// <summary>
        /// For each group that loses members, records the group's membership and pivot before and
        /// after the deletion. Deleted objects are bucketed by group uid. Remaining members are the
        /// group's current members minus the deleted ones. The pivot is kept if it survives,
        /// otherwise the first remaining member is used, otherwise null. Example: group {A, B, C}
        /// with pivot A, deleting A and B leaves {C} with pivot C; deleting all three leaves an
        /// empty list and a null pivot.
        /// </summary>
        private static List<HistoryAtomic> GetUpdateGroupHistoryAtomicsAfterDeletationOfObjects(List<IEditorObject> objects) {
            var atomics = new List<HistoryAtomic>();
            var editorGenesys = g.Editor;
            var removedByGroup = new Dictionary<uint, List<IEditorObject>>();
            // Objects outside any group are skipped; a group gets a dictionary entry only when at
            // least one of its members is deleted.
            for (int i = 0; i < objects.Count; i++) {
                EditorGroupObject editorGroup = editorGenesys.GetEditorGroup(objects[i]);
                if (editorGroup != null) {
                    List<IEditorObject> groupObjects;
                    if (!removedByGroup.TryGetValue(editorGroup.Uid, out groupObjects)) {
                        groupObjects = new List<IEditorObject>();
                        removedByGroup[editorGroup.Uid] = groupObjects;
                    }
                    groupObjects.Add(objects[i]);
                }
            }
            if (removedByGroup.Count == 0)
                return atomics;
            foreach (KeyValuePair<uint, List<IEditorObject>> entry in removedByGroup) {
                // The group is looked up again from the uid key; it must still be registered,
                // since a null group would throw on EditorObjects.
                EditorGroupObject group = editorGenesys.GetEditorGroup(entry.Key);
                // Copying the member list keeps Remove from changing the group itself, and the
                // untouched original list is passed as the before state below.
                var remainingObjects = new List<IEditorObject>(group.EditorObjects);
                for (int i = 0; i < entry.Value.Count; i++) {
                    remainingObjects.Remove(entry.Value[i]);
                }
                IEditorObject newPivot = group.PivotObject;
                if (!remainingObjects.Contains(newPivot)) {
                    if (remainingObjects.Count > 0) {
                        newPivot = remainingObjects[0];
                    } else {
                        newPivot = null;
                    }
                }
                atomics.Add(new UpdateEditorGroupAtomic(group, group.EditorObjects, group.PivotObject, remainingObjects, newPivot));
            }
            return atomics;
        }
        #endregion //Helper Methods

        #region Selection
        /// <summary>
        /// The history point is built before the selection deletes anything, so the group lookups
        /// and atomics see the objects while they still exist and belong to their groups.
        /// </summary>
        public void DeleteSelectedObjects() {
            var historyPoint = CreateHistoryPointForDeletingObjects(_selection.CurrentSelection);
            AddHistoryPoint(historyPoint);

            _selection.DeleteSelectedObjects();
        }

        /// <summary>
        /// Building grid mode is updated before the editor's event fires, so OnSelectionChanged
        /// listeners observe the mode that matches the new selection.
        /// </summary>
        private void SelectionChanged(IEditorObject newPivot, List<IEditorObject> newSelection) {
            // Update if we need to be in grid building mode
            _buildingGridMode.UpdateBuildingModeFromSelection(newSelection);
            // notify everyone we have new selection
            OnSelectionChanged(newPivot, newSelection);
        }

        private void RelationListChanged(List<EditorObjectRelation> relations) {
            OnRelationListChanged(relations);
        }

        internal bool SelectionContains(IEditorObject selectedObject) {
            return _selection.Contains(selectedObject);
        }

        /// <summary>
        /// updateSelection is passed to Selection.Set unchanged; every call inside this class
        /// passes false.
        /// </summary>
        internal void SetSelection(IEditorObject selectedObject, bool updateSelection) {
            _selection.Set(selectedObject, updateSelection);
        }

        internal void SetSelection(IEditorObject selectedPivot, List<IEditorObject> selectedObjects, bool updateSelection) {
            _selection.Set(selectedPivot, selectedObjects, updateSelection);
        }

        internal IEditorObject CurrentSelectionPivot() {
            return _selection.CurrentPivot;
        }

        public List<IEditorObject> CurrentSelection() {
            return _selection.CurrentSelection;
        }
        #endregion //Selection

        #region Copy/Paste
        public bool IsClipboardFull() {
            return _copyPaster.IsClipboardFull();
        }

        internal void Copy(List<IEditorObject> list, IEditorObject pivot) {
            _copyPaster.Copy(list, pivot);
        }

        internal void Cut(List<IEditorObject> list, IEditorObject pivot) {
            _copyPaster.Cut(list, pivot);
        }

        /// <summary>
        /// Always passes false as the second argument to CopyPaster.Paste.
        /// </summary>
        internal void Paste(Vector3 position) {
            _copyPaster.Paste(position, false);
        }

        internal void Duplicate(List<IEditorObject> list, IEditorObject pivot) {
            _copyPaster.Duplicate(list, pivot);
        }

        #endregion

        /// <summary>
        /// The instance overloads fill in CurrentVerticalMode and defer to the static version.
        /// </summary>
        public bool AdjustAlignement(IEditorObject editorObject, float objectHeight, Tuple<bool, float> alignmentParameters, Vector3 terrainNormal, out Quaternion targetRotation) {
            return AdjustAlignement(editorObject.EOrientation, objectHeight, alignmentParameters, terrainNormal, out targetRotation, CurrentVerticalMode);
        }

        public bool AdjustAlignement(Vector3 currentOrientation, float objectHeight, Tuple<bool, float> alignmentParameters, Vector3 terrainNormal, out Quaternion targetRotation) {
            return AdjustAlignement(currentOrientation, objectHeight, alignmentParameters, terrainNormal, out targetRotation, CurrentVerticalMode);
        }

        /// <summary>
        /// Returns false with the identity rotation unless alignment is requested (first), the mode
        /// is not SeaLevel, and the object height is within 0.1 of zero. Otherwise the object's
        /// current forward vector is projected onto the plane perpendicular to the clamped terrain
        /// normal. LookRotation then builds a rotation that keeps that heading and uses the normal
        /// as up. Example: orientation (0, 90, 0) gives forward (1, 0, 0); on flat ground with
        /// normal (0, 1, 0) the projection leaves it unchanged.
        /// </summary>
        public static bool AdjustAlignement(Vector3 currentOrientation, float objectHeight, Tuple<bool, float> alignmentParameters, Vector3 terrainNormal, out Quaternion targetRotation, VerticalMode verticalMode) {
            if (!alignmentParameters.first || verticalMode == VerticalMode.SeaLevel || Mathf.Abs(objectHeight) > 0.1f) {
                targetRotation = Quaternion.identity;
                return false;
            }
            Vector3 forward = Quaternion.Euler(currentOrientation) * Vector3.forward;

            Vector3 normal = ClampNormal(terrainNormal, alignmentParameters.second);
            targetRotation = Quaternion.LookRotation(forward - Vector3.Dot(forward, normal) * normal, normal);

            return true;
        }

        /// <summary>
        /// Limits the x and z components to [-clamp, clamp] and then recomputes y from them,
        /// discarding the input y. Example: normal (0.8, 0.6, 0) with clamp 0.5 becomes x = 0.5, z
        /// = 0, y = 1 - 0.25 = 0.75, giving (0.5, 0.75, 0); the result is not rescaled to unit
        /// length here.
        /// </summary>
        private static Vector3 ClampNormal(Vector3 normal, float clamp) {
            if (normal.x > clamp) {
                normal.x = clamp;
            } else if (normal.x < -clamp) {
                normal.x = -clamp;
            }
            if (normal.z > clamp) {
                normal.z = clamp;
            } else if (normal.z < -clamp) {
                normal.z = -clamp;
            }

            // To keep the normal vector normal, you need to adjust the y to the clamping in x and z directions
            normal.y = 1 - Mathf.Abs(normal.x) * 0.5f - Mathf.Abs(normal.z) * 0.5f;
            return normal;
        }

        public bool IsCameraRotating {
            get { return _inputSink.IsCameraRotating; }
        }

        /// <summary>
        /// Returns the value maintained at the start of each Update.
        /// </summary>
        internal Vector3 LastValidMousePosition {
            get { return m_LastValidMousePosition; }
        }

        #region Accessors

        // accessor to internal subsystem
        public EditorUltraTerraformer Terraformer {
            get { return _ultraTerraformer; }
        }

        public GenesysGUIMemory GUIMemory {
            get { return _guiMemory; }
        }

        #endregion

        #region History

        /// <summary>
        /// Wraps a single atomic in its own history point under the given name key and records it
        /// through the overload below, so OnHistoryListChanged fires.
        /// </summary>
        public void AddHistoryPoint(HistoryAtomic atomic, string nameKey) {
            var historyPoint = new history.HistoryPoint(nameKey, atomic);
            AddHistoryPoint(historyPoint);
        }

        /// <summary>
        /// Every recorded point raises OnHistoryListChanged; Undo and Redo raise OnRedoOrUndoUsed
        /// instead.
        /// </summary>
        public void AddHistoryPoint(history.HistoryPoint historyPoint) {
            _history.AddHistoryPoint(historyPoint);
            OnHistoryListChanged();
        }

        public void Undo() {
            _history.Undo();
            // The event is raised on the editor reached through CGameModeManager's edit mode
            // rather than on this instance's field.
            CGameModeManager.Instance.EditMode.Editor.OnRedoOrUndoUsed();
        }

        public void Redo() {
            _history.Redo();
            CGameModeManager.Instance.EditMode.Editor.OnRedoOrUndoUsed();
        }

        public bool CanUndo() {
            return _history.CanUndo();
        }

        public bool CanRedo() {
            return _history.CanRedo();
        }

        public List<history.HistoryPoint> GetHistoryPoints() {
            return _history.GetHistoryPoints();
        }

        public void SetToHistoryPoint(int historyPointID) {
        }
        #endregion

        #region Clipboard
        /// <summary>
        /// Stored values persist until overwritten; nothing resets them, so the valid flags never
        /// return to false once set.
        /// </summary>
        public void StorePosInClipboard(Vector3 pos) {
            _clipboardPos.Set(pos);
        }

        public void StoreRotInClipboard(Vector3 rot) {
            _clipboardRot.Set(rot);
        }

        public bool IsClipboardRotValid {
            get { return _clipboardRot.ValueStored; }
        }

        public bool IsClipboardPosValid {
            get { return _clipboardPos.ValueStored; }
        }

        /// <summary>
        /// Returns the zero vector when nothing has been stored; check IsClipboardRotValid first.
        /// </summary>
        public Vector3 ClipboardRot {
            get { return _clipboardRot.v3; }
        }

        public Vector3 ClipboardPos {
            get { return _clipboardPos.v3; }
        }

        /// <summary>
        /// Mutable struct: Set changes the instance in place only because the holding fields are
        /// not readonly; calling Set on a copied-out value would change just the copy.
        /// </summary>
        private struct ClipboardValueV3 {
            public void Set(Vector3 _v3) {
                v3 = _v3;
                ValueStored = true;
            }

            public Vector3 v3;
            public bool ValueStored;
        }

        #endregion //Clipboard

        #region Serialization

        /// <summary>
        /// Writes the settings in a fixed order that FromBytes reads back field for field, so any
        /// addition must go at the matching place in both; older data is told apart only by the
        /// version read back.
        /// </summary>
        internal byte[] ToBytes() {
            var serializer = new persistence.BinarySerializer();

            serializer.Write(GenesysSaveVersion);
            // FromBytes reads this second integer back as sccVer when the stored version is 2 or
            // higher.
            serializer.Write(9);

            // general seetings
            serializer.Write((byte)_selectionWidget);
            // Enum values are narrowed to one byte each, so they must fit 0-255 to round-trip.
            serializer.Write((byte)_selectionWidgetCoordinateSystem);
            serializer.Write((byte)_verticalMode);

            // snapping
            serializer.Write(_surfaceSnapping);
            // Each grid writes itself; its Deserialize must consume exactly what Serialize wrote,
            // or every later field shifts.
            _translationGrid.Serialize(serializer);
            _rotationGrid.Serialize(serializer);
            _scaleGrid.Serialize(serializer);

            serializer.Write(_objectSnapping);

            // other
            serializer.Write(_cameraCollision);
            _guiMemory.Serialize(serializer);

            _groups.Serialize(serializer);
            _view.Serialize(serializer);

            return serializer.Bytes;
        }

        /// <summary>
        /// Restores settings from data written by ToBytes or by older versions. The first integer
        /// is the save version. Below 2 there is no second integer and sccVer defaults to 6; below
        /// 1 groups are not read and the existing groups stay; below 3 the view is not read. Fields
        /// are assigned directly, so none of the change events fire and the camera collision
        /// physics setting is not reapplied here.
        /// </summary>
        internal void FromBytes(ArraySegment<byte> bytes, int entityVersion) {
            var deserializer = new persistence.BinaryDeserializer(bytes);

            const int defaultSccVer = 6;

            var genesysVer = deserializer.ReadInt();
            var sccVer = defaultSccVer;
            if (genesysVer >= 2) {
                sccVer = deserializer.ReadInt();
            }

            // general settings
            _selectionWidget = (SelectionPivotWidget)deserializer.ReadByte();
            _selectionWidgetCoordinateSystem = (CoordinateSystem)deserializer.ReadByte();
            _verticalMode = (VerticalMode)deserializer.ReadByte();

            // -snapping properties-
            _surfaceSnapping = deserializer.ReadBool();

            //    // -translation
            _translationGrid = TranslationGrid.Deserialize(deserializer, genesysVer);

            //    // -rotation
            _rotationGrid = RotationGrid.Deserialize(deserializer, genesysVer);

            //    // -scale
            _scaleGrid = ScaleGrid.Deserialize(deserializer, genesysVer);

            // -other-
            _objectSnapping = deserializer.ReadBool();
            _cameraCollision = deserializer.ReadBool();
            _guiMemory = GenesysGUIMemory.Deserialize(deserializer, genesysVer);

            if (genesysVer >= 1) {
                _groups = GenesysGroups.Deserialize(deserializer, genesysVer, sccVer, this);
            }
            if (genesysVer >= 3) {
                _view = GenesysView.Deserialize(deserializer, genesysVer, sccVer);
                // The input sink was given the old view in the constructor, so it must be pointed
                // at the newly deserialized one.
                _inputSink.View = _view;
            }

            // initialise terraformer with new settings
            TerraformerUtil.Initialize(_ultraTerraformer);
        }

        #endregion

        /// <summary>
        /// Removes from the selection any entity whose ResidentTerrainBlock is now null, and keeps
        /// non-entity objects and entities that still have a block. A first pass only checks
        /// whether any selected entity failed, so the selection is rebuilt only when needed. The
        /// pivot is cleared to null if it is such an entity.
        /// </summary>
        internal void OnTerrainUnityClose(VectorI3 blockCoordinates) {
            // remove selection to stop UI Exception caused by no data
            // If any of my selected objects have lost their TerrainBlock, let's deselect them.
            bool objectFailsValidation = false;
            foreach (var listObject in _selection.CurrentSelection) {
                var listEntity = listObject as Entity;
                if (listEntity != null && listEntity.ResidentTerrainBlock == null) {
                    objectFailsValidation = true;
                    break;
                }
            }
            if (objectFailsValidation) {
                var newList = new List<IEditorObject>();
                foreach (var listObject in _selection.CurrentSelection) {
                    var listEntity = listObject as Entity;
                    if (listEntity != null && listEntity.ResidentTerrainBlock == null) {
                        continue;
                    }
                    newList.Add(listObject);
                }
                var pivot = _selection.CurrentPivot;
                var pivotEntity = _selection.CurrentPivot as Entity;
                if (pivotEntity != null && pivotEntity.ResidentTerrainBlock == null)
                    pivot = null;
                // Example: selection [A, B, C] where only B lost its block becomes [A, C], and if
                // B was the pivot the pivot becomes null.
                SetSelection(pivot, newList, false);
            }
        }

        #region Groups

        public EditorGroupObject GetEditorGroup(IEditorObject editorObject) {
            return _groups.GetGroup(editorObject);
        }

        public EditorGroupObject GetEditorGroup(uint uid) {
            return _groups.GetGroup(uid);
        }

        /// <summary>
        /// Objects outside any group are ignored; otherwise the owning group recomputes its
        /// positions and rotations.
        /// </summary>
        public void RefreshOwnerGroup(IEditorObject editorObject) {
            var editorGroup = GetEditorGroup(editorObject);
            if (editorGroup != null) {
                editorGroup.RefreshPositionAndRotations();
            }
        }

        /// <summary>
        /// Requires a current pivot, since its PivotObject becomes the group's pivot; the new group
        /// is then set as the single selected object.
        /// </summary>
        public void MakeGroupFromSelectedObjects() {
            var newGroup = _groups.MakeGroup(_selection.CurrentSelection, _selection.CurrentPivot.PivotObject, false);
            SetSelection(newGroup, false);
        }

        /// <summary>
        /// Groups the given objects and rewrites the selection so the group takes the place of its
        /// first selected member. Other members are dropped and unrelated objects keep their order.
        /// Example: selection [X, A, Y, B] grouping {A, B} becomes [X, G, Y]. If no member was
        /// selected, the group is not added to the selection. forceUid defaults to 0 and is passed
        /// through to GenesysGroups.
        /// </summary>
        public void MakeGroup(List<IEditorObject> editorObjects, IEditorObject pivotObject, uint forceUid = 0) {
            var newGroup = _groups.MakeGroup(editorObjects, pivotObject, true, forceUid);
            var currentlySelected = CurrentSelection();
            var newSelection = new List<IEditorObject>();
            bool groupAdded = false;
            foreach (var obj in currentlySelected) {
                if (editorObjects.Contains(obj)) //is one of the objects in the group
                {
                    if (!groupAdded) {
                        newSelection.Add(newGroup);
                        groupAdded = true;
                    }
                } else {
                    newSelection.Add(obj); //keep the other objects selected
                }
            }

            // If the old pivot was one of the grouped objects, the group's pivot object takes
            // over; otherwise the old pivot is kept.
            var pivot = (editorObjects.Contains(CurrentSelectionPivot()) ? newGroup.PivotObject : CurrentSelectionPivot());
            SetSelection(pivot, newSelection, false);
        }

        /// <summary>
        /// Non-group objects in the selection are skipped.
        /// </summary>
        public void ToggleSelectedGroupsTerrainAlignment() {
            var editorObjects = _selection.CurrentSelection;
            for (int i = 0; i < editorObjects.Count; i++) {
                if (editorObjects[i].Type == EditorObjectType.Group) {
                    var editorGroupObject = editorObjects[i] as EditorGroupObject;
                    editorGroupObject.ToggleTerrainAlignment();
                }
            }
        }

        internal bool EditingGroupModeEnabled {
            get { return _editedGroup != null; }
        }

        internal EditorGroupObject EditedGroup {
            get { return _editedGroup; }
        }

        /// <summary>
        /// Passes the current edited group, which is null when none is open, before clearing the
        /// field.
        /// </summary>
        internal void EndEdittingGroup() {
            _groups.EndEdittingGroup(_editedGroup);
            _editedGroup = null;
        }

        /// <summary>
        /// The tool manager's remembered mouse-down is cleared before group editing starts, and the
        /// field is set before GenesysGroups is told.
        /// </summary>
        internal void StartEdittingGroup(EditorGroupObject group) {
            _editedGroup = group;
            _toolManager.ClearLastMouseDown();
            _groups.StartEdittingGroup(_editedGroup);
        }

        public void GroupRemoveFromMap(IEditorObject objectToRemove) {
            _groups.RemoveFromMap(objectToRemove);
        }

        public void GroupAddToMap(IEditorObject objectToAdd, EditorGroupObject group) {
            _groups.AddToMap(objectToAdd, group);

        }

        public void BreakGroup(EditorGroupObject group) {
            _groups.BreakGroup(group);
        }

        public void BreakSelectedGroups() {
            _groups.BreakGroups(_selection.CurrentSelection, false);
        }

        internal void AddEditorGroupObject(EditorGroupObject group) {
            _groups.AddEditorGroupObject(group);
        }
        #endregion //Group

        #region BluePrints

        /// <summary>
        /// The blueprint is built from the current selection list.
        /// </summary>
        internal Blueprint CreateBlueprintFromSelectedItems(string blueprintName, string credentialId, string credentialUserName, Guid scenarioGuid) {
            return _blueprints.CreateBlueprint(CurrentSelection(), blueprintName, credentialId, credentialUserName, scenarioGuid);
        }

        internal void StartPlacingBlueprintsFromOneWorld() {
            _blueprints.StartPlacingBlueprintsFromOneWorld(g.CurrentScripts);
        }

        internal void EndPlacingBlueprintsFromOneWorld() {
            _blueprints.EndPlacingBlueprintsFromOneWorld();
        }

        /// <summary>
        /// Always passes null as the last argument to BlueprintManager.PlaceBlueprint.
        /// </summary>
        internal void PlaceBlueprint(Blueprint blueprint, Vector3 position, bool alignWithTerrain) {
            _blueprints.PlaceBlueprint(blueprint, position, alignWithTerrain, null);
        }
        #endregion //Blueprints

        #region Terrain Offsets

        /// <summary>
        /// After informing the view, strips components from the entity's transform and all its
        /// children. Vegetation animation is removed from every entity. Player scripts keep
        /// everything else, while all other entities also lose biped and quadruped IK, animal
        /// animation, CharacterController, limb IK and mirror reflections.
        /// </summary>
        internal void EntityModelAttached(CEntityScript entityScript) {
            _view.EntityModelAttached(entityScript);
            var targetTransform = entityScript.Entity.Transform;
            GameObjectUtil.DestroyComponentsOnObjectAndChildren<InteractiveVegetationAnimation>(targetTransform);

            if (!(entityScript is CPlayerScript)) {
                // no hit from animal
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<RootMotion.FinalIK.BipedIK>(targetTransform);
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<RootMotion.FinalIK.GrounderQuadruped>(targetTransform);
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<CAnimalAnimation>(targetTransform);

                // no fall damage
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<CharacterController>(targetTransform);

                // no IK
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<RootMotion.FinalIK.LimbIK>(targetTransform);

                // remove reflections for performance
                GameObjectUtil.DestroyComponentsOnObjectAndChildren<MirrorReflection>(targetTransform);
            }
        }

        internal void EntityModelDetached(CEntityScript entityScript) {
            _view.EntityModelDetached(entityScript);
        }
        #endregion //Terrain Offset

        #region Compound Renderer Callbacks

        internal void OnBuildingMeshBeingDestroyed(GameObject gameObject) {
            _view.OnBuildingMeshBeingDestroyed(gameObject);
        }

        internal void OnBuildingMeshCreated(GameObject container) {
            _view.OnBuildingMeshCreated(container);
        }

        internal void OnTerrainColliderChanged(List<TerrainEngine.TerrainProcessor.ColliderUpdateEvent> colliderUpdateEvents) {
            _view.OnTerrainColliderChanged(colliderUpdateEvents);
        }

        #endregion //Compound Renderer Callbacks

        #region Grid Building Mode

        internal bool IsGridBuildingForced {
            get { return _buildingGridMode.Enabled; }
            // The setter writes the value it is given to the grid building mode.
            set { _buildingGridMode.Enabled = value; }
        }

        /// <summary>
        /// Recomputes grid building mode on demand with the same call SelectionChanged makes.
        /// </summary>
        internal void UpdateGridBuildingModeFromCurrentSelection() {
            _buildingGridMode.UpdateBuildingModeFromSelection(_selection.CurrentSelection);
        }

        /// <summary>
        /// Write-only; the value goes straight to BuildingGridMode.DisabledWithKey.
        /// </summary>
        internal bool ForceGridBuildingModeDisabledWithKey { set { _buildingGridMode.DisabledWithKey = value; } }
        #endregion //Grid Building Mode


        public ContainerModule LastEditedContainer { get; set; }
        public bool ScenarioNameHasChanged { get; set; }
    }
}
