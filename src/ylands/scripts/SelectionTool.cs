/*
 * Lets the user pick editor objects with a click or, when multiselection is on, by dragging a
 * screen rectangle. ProcessInput records the press position and time when the primary action goes
 * down outside UI. While the drag lasts, OnGUIRender paints a translucent green rectangle. On
 * release, ConfirmImpl (reached through Tool.TryConfirm) selects the focused object for a short,
 * quick click, or otherwise gathers the objects that have a bounds point inside the rectangle that
 * is not hidden by terrain, choosing as pivot the one nearest the press point. A selection that
 * mixes entity storages has its stored entities replaced by their storages.
 */
using System.Collections.Generic;
using System.Linq;
using ylands;
using ylands.gui;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class SelectionTool : Tool
    {

        private GenesysView _view;
        private float _selectionStartTime;
        private bool _startedSelection;
        private UnityEngine.Vector3 _mouseClickPosition;
        /// <summary>
        /// Holds the value from the latest ProcessInput call and is passed to SetSelection, so the
        /// modifier state seen last before release decides how the selection is applied.
        /// </summary>
        private bool _updateSelection;
        protected bool _multiselectionEnabled;
        private UnityEngine.Texture _debugTexture;

        public SelectionTool(GenesysEditor editor, GenesysView view, bool multiselectionEnabled)
            : base(editor)
        {
            _multiselectionEnabled = multiselectionEnabled;
            _view = view;
        }

        public override bool ProcessInput(FrameInput input)
        {
            // Read before the press check, so it stays current even on frames where no selection
            // starts.
            _updateSelection = input.GetState(ActionTrigger.EDITOR_UPDATE_SELECTION);
            // A press over a UI element does not start a selection. Returning true reports the
            // press as consumed.
            if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject() && input.EvtDown(ActionTrigger.EDITOR_PRIMARY_ACTION))
            {
                _startedSelection = true;
                _selectionStartTime = UnityEngine.Time.realtimeSinceStartup;
                _mouseClickPosition = UnityEngine.Input.mousePosition;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool NeedsOnGUIRender
        {
            get
            {
                // No rectangle is drawn unless a drag is in progress with multiselection enabled,
                // and none while the tool manager holds an object under the mouse from the press.
                if (!_startedSelection || !_multiselectionEnabled)
                {
                    return false;
                }

                if (_editor.ToolManager.LastMouseDownObject != null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Created on first use and then reused; its on-screen color comes from the GUI.color tint
        /// set in OnGUIRender.
        /// </summary>
        private UnityEngine.Texture debugTexture
        {
            get
            {
                if (_debugTexture == null)
                {
                    _debugTexture = new UnityEngine.Texture2D(128, 128);
                }
                return _debugTexture;
            }
        }

        public override void OnGUIRender()
        {
            if (!NeedsOnGUIRender)
            {
                return;
            }
            // Input.mousePosition measures y up from the bottom, while GUI rectangles measure y
            // down from the top, so y is flipped with Screen.height. For example, on a
            // 1080-pixel-high screen, a press at y=100 and a current y=300 give minY=780 and
            // maxY=980.
            var firstPoint = _mouseClickPosition;
            var secondPoint = UnityEngine.Input.mousePosition;

            float minX = UnityEngine.Mathf.Min(firstPoint.x, secondPoint.x);
            float maxX = UnityEngine.Mathf.Max(firstPoint.x, secondPoint.x);
            float minY = UnityEngine.Mathf.Min(UnityEngine.Screen.height - firstPoint.y, UnityEngine.Screen.height - secondPoint.y);
            float maxY = UnityEngine.Mathf.Max(UnityEngine.Screen.height - firstPoint.y, UnityEngine.Screen.height - secondPoint.y);

            UnityEngine.GUI.color = new UnityEngine.Color(0f, 1f, 0f, 0.4f);
            UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(minX, minY, maxX - minX, maxY - minY), debugTexture);
        }

        /// <summary>
        /// Returns the hit point within 1000 units, or the point 1000 units along the ray when
        /// nothing is hit.
        /// </summary>
        private UnityEngine.Vector3 GetWorldPointFromRaycast(UnityEngine.Ray ray)
        {
            UnityEngine.RaycastHit raycastHit;
            if (UnityEngine.Physics.Raycast(ray, out raycastHit, 1000f))
            {
                return raycastHit.point;
            }
            return ray.origin + ray.direction * 1000f;
        }

        /// <summary>
        /// Finds the objects inside the screen rectangle between the two points, and reports
        /// through selectedPivot the one whose position projects nearest the first point. Returns
        /// an empty list and a null pivot when nothing qualifies.
        /// </summary>
        private List<IEditorObject> GetMultiselection(UnityEngine.Vector3 firstPoint, UnityEngine.Vector3 secondPoint, out IEditorObject selectedPivot)
        {
            // Both corners are multiplied by CvarGfxScreenResolutionScale.Value before they meet
            // the camera. With a value of 0.5, a mouse x of 800 becomes 400.
            firstPoint *= CvarGfxScreenResolutionScale.Value;
            secondPoint *= CvarGfxScreenResolutionScale.Value;
            var hashSet = new HashSet<IEditorObject>(EditorObjectEquialityComparer.Instance);
            var camera = g.Camera;
            float rectLeft = UnityEngine.Mathf.Min(firstPoint.x, secondPoint.x);
            float rectRight = UnityEngine.Mathf.Max(firstPoint.x, secondPoint.x);
            float rectBottom = UnityEngine.Mathf.Min(firstPoint.y, secondPoint.y);
            float rectTop = UnityEngine.Mathf.Max(firstPoint.y, secondPoint.y);
            float rectDepth = (firstPoint.z + secondPoint.z) / 2f;
            // Rays through the four rectangle corners. Each ray gives a near point (its origin)
            // and a far point 1000 units along it, and the eight points bound the selected slice
            // of the view.
            var ray = camera.ScreenPointToRay(new UnityEngine.Vector3(rectLeft, rectBottom, rectDepth));
            var ray2 = camera.ScreenPointToRay(new UnityEngine.Vector3(rectRight, rectBottom, rectDepth));
            var ray3 = camera.ScreenPointToRay(new UnityEngine.Vector3(rectRight, rectTop, rectDepth));
            var ray4 = camera.ScreenPointToRay(new UnityEngine.Vector3(rectLeft, rectTop, rectDepth));
            UnityEngine.Vector3 origin = ray.origin;
            UnityEngine.Vector3 farPoint = ray.origin + ray.direction * 1000f;
            UnityEngine.Vector3 origin2 = ray2.origin;
            UnityEngine.Vector3 farPoint2 = ray2.origin + ray2.direction * 1000f;
            UnityEngine.Vector3 origin3 = ray3.origin;
            UnityEngine.Vector3 farPoint3 = ray3.origin + ray3.direction * 1000f;
            UnityEngine.Vector3 origin4 = ray4.origin;
            UnityEngine.Vector3 farPoint4 = ray4.origin + ray4.direction * 1000f;

            // The axis-aligned box around the eight points is larger than the slice itself, so
            // OverlapBox returns a superset that the per-point screen test below narrows down.
            float minX = UnityEngine.Mathf.Min(origin.x, farPoint.x, origin2.x, farPoint2.x, origin3.x, farPoint3.x, origin4.x, farPoint4.x);
            float maxX = UnityEngine.Mathf.Max(origin.x, farPoint.x, origin2.x, farPoint2.x, origin3.x, farPoint3.x, origin4.x, farPoint4.x);
            float minY = UnityEngine.Mathf.Min(origin.y, farPoint.y, origin2.y, farPoint2.y, origin3.y, farPoint3.y, origin4.y, farPoint4.y);
            float maxY = UnityEngine.Mathf.Max(origin.y, farPoint.y, origin2.y, farPoint2.y, origin3.y, farPoint3.y, origin4.y, farPoint4.y);
            float minZ = UnityEngine.Mathf.Min(origin.z, farPoint.z, origin2.z, farPoint2.z, origin3.z, farPoint3.z, origin4.z, farPoint4.z);
            float maxZ = UnityEngine.Mathf.Max(origin.z, farPoint.z, origin2.z, farPoint2.z, origin3.z, farPoint3.z, origin4.z, farPoint4.z);


            var equialityComparer = new EditorObjectEquialityComparer();
            var extentsCenter = new UnityEngine.Vector3((maxX + minX) / 2f, (maxY + minY) / 2f, (maxZ + minZ) / 2f);
            var extents = new UnityEngine.Vector3(maxX - minX, maxY - minY, maxZ - minZ);

            // OverlapBox takes half-extents, hence extents / 2. The inverted mask keeps every
            // layer except the terrain layers.
            var colliders = UnityEngine.Physics.OverlapBox(extentsCenter, extents / 2f, UnityEngine.Quaternion.identity, ~g.Constant.LayerTerrainMask);

            UnityEngine.Vector3 position = camera.transform.position;
            UnityEngine.Ray occlusionRay;
            occlusionRay = new UnityEngine.Ray();
            float closestPivotDistance = float.MaxValue;
            selectedPivot = null;

            // A reused buffer: index 0 holds the bounds center, and indices 1 to 8 hold the box
            // corners.
            var pointsInBoxToDO = new UnityEngine.Vector3[9];


            occlusionRay.origin = position;
            for (int i = 0; i < colliders.Length; i++)
            {

                var collider = colliders[i];
                var bounds = GameObjectUtil.GetVisualBounds(collider.gameObject);


                // Outside the game-logic layer, the bounds center is treated as an offset from the
                // object's position. Game-logic objects are centered on their position instead,
                // and zero-size bounds get a unit cube so their corners are still spread apart.
                bounds = GameObjectUtil.RotateBounds(bounds, collider.transform.rotation);

                if (collider.gameObject.layer != g.Constant.LayerGameLogic)
                {
                    bounds.center += collider.gameObject.transform.position;
                }
                else
                {
                    if (bounds.extents == UnityEngine.Vector3.zero)
                    {
                        bounds.extents = UnityEngine.Vector3.one * 0.5f;
                    }
                    bounds.center = collider.gameObject.transform.position;

                }

                pointsInBoxToDO[0] = bounds.center;
                pointsInBoxToDO[1] = new UnityEngine.Vector3(bounds.min.x, bounds.min.y, bounds.min.z);
                pointsInBoxToDO[2] = new UnityEngine.Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
                pointsInBoxToDO[3] = new UnityEngine.Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
                pointsInBoxToDO[4] = new UnityEngine.Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
                pointsInBoxToDO[5] = new UnityEngine.Vector3(bounds.max.x, bounds.min.y, bounds.min.z);
                pointsInBoxToDO[6] = new UnityEngine.Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
                pointsInBoxToDO[7] = new UnityEngine.Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
                pointsInBoxToDO[8] = new UnityEngine.Vector3(bounds.max.x, bounds.max.y, bounds.max.z);

                for (int j = 0; j < pointsInBoxToDO.Length; j++)
                {

                    var screenPoint = camera.WorldToScreenPoint(pointsInBoxToDO[j]);

                    // A point counts only if it lies in front of the camera (z of at least 0) and
                    // inside the rectangle, with the edges included.
                    if (screenPoint.z < 0 || screenPoint.x < rectLeft || screenPoint.x > rectRight || screenPoint.y < rectBottom || screenPoint.y > rectTop)
                    {
                        continue;
                    }


                    // The occlusion ray runs from the camera toward the point, and its maximum
                    // distance equals the point's distance, so only terrain in between can block
                    // it. The terrain test runs only while the view shows terrain.
                    float magnitude = (pointsInBoxToDO[j] - position).magnitude;
                    occlusionRay.direction = pointsInBoxToDO[j] - position;

                    if (!_editor.View.ShowTerrain || !UnityEngine.Physics.Raycast(occlusionRay, magnitude, g.Constant.LayerTerrainMask))
                    {
                        // The first point that passes the tests decides the whole collider,
                        // because every branch below ends in a break and the remaining points are
                        // skipped. An object already in the set, not visible in the view, or
                        // outside the edited group in group-edit mode is not added.
                        var editorObject = GetEditorObject(colliders[i]);
                        if (editorObject != null && !hashSet.Contains(editorObject, equialityComparer))
                        {
                            if (!_view.IsVisible(editorObject))
                            {
                                break;
                            }
                            if (_editor.EditingGroupModeEnabled && !_editor.EditedGroup.Contains(editorObject, equialityComparer))
                            {
                                break;
                            }
                            hashSet.Add(editorObject);
                            // Vector2.Distance drops z and compares the scaled press point with
                            // the collider's projected position. The smallest distance wins, so
                            // the pivot is the object nearest where the drag began.
                            UnityEngine.Vector3 colliderScreenPoint = camera.WorldToScreenPoint(collider.transform.position);
                            float pivotDistance = UnityEngine.Vector2.Distance(firstPoint, colliderScreenPoint);
                            if (pivotDistance < closestPivotDistance)
                            {
                                selectedPivot = editorObject;
                                closestPivotDistance = pivotDistance;
                            }
                        }
                        break;
                    }
                }
            }
            // Storage folding runs before the list copy, so the returned list already reflects it.
            EnsureSelectionOnlyOfOneEntityStorage(hashSet);
            return hashSet.ToList<IEditorObject>();
        }

        /// <summary>
        /// The first pass compares each item's storage with the first item's and stops at the first
        /// difference; non-entity objects count as having a null storage. If all storages match,
        /// the set is left as it is. Otherwise each entity that has a storage is replaced by that
        /// storage, with one copy per storage, while entities without a storage and non-entity
        /// objects stay. For example, entities A and B in storage S plus entity C with no storage
        /// become {S, C}.
        /// </summary>
        private void EnsureSelectionOnlyOfOneEntityStorage(HashSet<IEditorObject> selectionSet)
        {
            bool mixesStorages = false;
            Entity entityStorage = null;
            bool isFirst = true;
            foreach (var i in selectionSet)
            {
                if (isFirst)
                {
                    isFirst = false;
                    entityStorage = ((i.Type == EditorObjectType.Entity) ? ((Entity)i).Storage : null);
                }
                else
                {
                    mixesStorages = i.Type == EditorObjectType.Entity ? ((Entity)i).Storage != entityStorage : null != entityStorage;
                }
                if (mixesStorages)
                {
                    break;
                }
            }
            if (!mixesStorages)
            {
                return;
            }
            var list = new List<IEditorObject>();
            var hashSet = new HashSet<IEditorObject>(EditorObjectEquialityComparer.Instance);
            foreach (var i in selectionSet)
            {
                if (i.Type == EditorObjectType.Entity)
                {
                    var entityCast = (Entity)i;
                    if (entityCast.Storage != null)
                    {
                        hashSet.Add(entityCast.Storage);
                        list.Add(i);
                    }
                }
            }
            // Removals and additions happen after the enumeration, because a HashSet cannot be
            // changed while it is being enumerated.
            for (int i = 0; i < list.Count; i++)
            {
                selectionSet.Remove(list[i]);
            }
            foreach (var i in hashSet)
            {
                selectionSet.Add(i);
            }
        }

        /// <summary>
        /// On the game-logic layer, looks for CEditGameLogicScript on the object and then its
        /// parents, and returns its _eglo. Otherwise, unless the collider is on the terrain layer,
        /// looks for CEntityScript in the children (the object included) and then the parents, and
        /// returns its Entity. Returns null when nothing matches, which includes every
        /// terrain-layer collider.
        /// </summary>
        public static IEditorObject GetEditorObject(UnityEngine.Collider collider)
        {
            CEditGameLogicScript cEditGameLogicScript = null;
            if (collider.gameObject.layer == g.Constant.LayerGameLogic)
            {
                cEditGameLogicScript = collider.gameObject.GetComponent<CEditGameLogicScript>();
                if (cEditGameLogicScript == null)
                {
                    cEditGameLogicScript = collider.gameObject.GetComponentInParent<CEditGameLogicScript>();
                }
            }
            if (cEditGameLogicScript != null)
            {
                return cEditGameLogicScript._eglo;
            }
            if (collider.gameObject.layer != g.Constant.LayerTerrain)
            {
                CEntityScript cEntityScript = collider.gameObject.GetComponentInChildren<CEntityScript>();
                if (cEntityScript == null)
                {
                    cEntityScript = collider.gameObject.GetComponentInParent<CEntityScript>();
                }
                if (cEntityScript != null)
                {
                    return cEntityScript.Entity;
                }
            }
            return null;
        }

        internal override void Cancel()
        {
            // Clearing the flag stops the rectangle drawing and makes a later ConfirmImpl return
            // false.
            _startedSelection = false;
        }

        internal override void OnActiveChanged(bool active)
        {
            // Switching the tool on or off abandons any drag in progress.
            _startedSelection = false;
        }

        protected override bool ConfirmImpl()
        {
            if (_startedSelection)
            {
                _startedSelection = false;
                // A release within 10 pixels and 0.3 seconds of the press counts as a click, as
                // does any release when multiselection is off. For example, moving 6 pixels in 0.2
                // seconds is a click, while moving 6 pixels in 0.5 seconds goes to rectangle
                // selection.
                if ((UnityEngine.Vector3.Distance(_mouseClickPosition, UnityEngine.Input.mousePosition) < 10f && UnityEngine.Time.realtimeSinceStartup - _selectionStartTime < 0.3f) || !_multiselectionEnabled)
                {
                    // The clicked object is whatever CEditorFocus reports as focused; no raycast
                    // is done here.
                    OnSelectedObjectChoosed(CSingleton<CEditorFocus>.Instance.Focused);
                }
                else
                {
                    IEditorObject selectedPivot;

                    var multiselection = GetMultiselection(_mouseClickPosition, UnityEngine.Input.mousePosition, out selectedPivot);
                    OnSelectedObjectsChoosed(selectedPivot, multiselection);
                }
                return true;
            }
            return false;
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            // Selection changes produce no history point, so TryConfirm adds nothing to undo for
            // this tool.
            return null;
        }

        protected virtual void OnSelectedObjectChoosed(IEditorObject selectedObject)
        {
            // Overridable hook for a subclass; the default passes the object and _updateSelection
            // to the editor's SetSelection.
            _editor.SetSelection(selectedObject, _updateSelection);
        }

        protected virtual void OnSelectedObjectsChoosed(IEditorObject pivotObject, List<IEditorObject> selectedObjects)
        {
            // Overridable hook for a subclass; the default passes the pivot, the list and
            // _updateSelection to the editor's SetSelection.
            _editor.SetSelection(pivotObject, selectedObjects, _updateSelection);
        }
    }
}
