/*
 * Moves the current selection with the mouse. The constructor records the clicked object as the
 * one steered by the cursor, and it stores the other selected objects in index-aligned lists:
 * offset from the pivot, height above the hit mask, alignment and original layers. Each frame,
 * ProcessInput turns the cursor ray into a hit point for the clicked object's pivot. It moves
 * every object's pivot preview there and keeps whether the drop spot is valid. ConfirmImpl writes
 * the pivot values into the E values, or cancels if the spot was invalid. Cancel puts the pivots
 * back from the E values, and both paths restore layers, colliders and cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ylands.gui;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class DragAndDropTool : Tool
    {
        /// <summary>
        /// The object under the first click. Its pivot follows the cursor, and every other object
        /// is placed relative to it.
        /// </summary>
        private IEditorObject m_draggedObject;
        /// <summary>
        /// Reused buffer of target pivot positions, rebuilt each frame with one entry per element
        /// of _transformedObjects.
        /// </summary>
        private List<Vector3> _newPositions = new List<Vector3>();
        private Tuple<bool, float> m_draggedObjectAlignementParameters;
        private List<Collider> _disabledColliders = new List<Collider>();
        private float m_draggedObjectHeight;
        /// <summary>
        /// Height of the plane used in free vertical mode. In altitude mode it shifts by the height
        /// dragged, so later horizontal drags stay at the new height.
        /// </summary>
        private Vector3 m_draggedObjectOriginPosition;
        /// <summary>
        /// Grabbed point minus pivot, taken at the first click and subtracted from every cursor
        /// ray.
        /// </summary>
        private Vector3 m_dragOffset;
        private List<int[]> m_originLayer;
        private int[] m_draggedObjectOriginLayer;
        /// <summary>
        /// Set by each ProcessInput and read by ConfirmImpl, so a drop counts only if the last
        /// frame found a usable spot.
        /// </summary>
        private bool m_validDragAndDropPosition;
        /// <summary>
        /// This list, m_pivotOffsets, m_originHeights and m_originLayer all hold entry i for
        /// _transformedObjects[i].
        /// </summary>
        private List<Tuple<bool, float>> m_alignementParameters;
        private List<Vector3> m_pivotOffsets;
        private List<float> m_originHeights;

        public DragAndDropTool(Vector3 firstClickPosition, IEditorObject firstClickFocusObject, Vector3 firstClickFocusHitPoint, GenesysEditor editor)
            : base(editor)
        {
            // If the clicked object is not already selected, the selection is replaced by it, so
            // the object being dragged always belongs to the selection gathered below.
            if (!editor.SelectionContains(firstClickFocusObject))
            {
                editor.SetSelection(firstClickFocusObject, false);
            }
            CombinedMeshManager combinedMeshManager = g.World.Engine.GetCombinedMeshManager();

            // Runs over the entities of every selected object, after the selection check, so the
            // clicked object's entities are included.
            combinedMeshManager.DissolveContainingMeshes(new List<Entity>(_editor.CurrentSelection().SelectMany(x => x.Entities())));

            bool placeOnTerrain;
            float alignment;

            // Captured before anything moves, so each stored offset is relative to the clicked
            // object's starting pivot.
            Vector3 refPosition = firstClickFocusObject.PivotPosition;

            m_draggedObject = firstClickFocusObject;
            m_draggedObjectOriginPosition = m_draggedObject.EGlobalPosition;
            m_draggedObject.GetAlignementParameters(EditorObjectPlacerUtil.Instance, out placeOnTerrain, out alignment);
            m_draggedObjectAlignementParameters = new Tuple<bool, float>(placeOnTerrain, alignment);
            // The layers are saved before being overwritten, so RevertGameObjectLayers can put
            // them back on confirm or cancel.
            m_draggedObjectOriginLayer = m_draggedObject.GetLayers();
            m_draggedObject.SetLayers(g.Constant.LayerIgnoreRaycast);
            // Example: clicking 1 m right of the pivot gives an offset of (1,0,0). Shifting each
            // later ray by it keeps that same grab point under the cursor instead of snapping the
            // pivot to it.
            m_dragOffset = firstClickFocusHitPoint - firstClickFocusObject.PivotPosition;
            m_pivotOffsets = new List<Vector3>();
            _transformedObjects = new List<IEditorObject>();
            m_originHeights = new List<float>();
            m_alignementParameters = new List<Tuple<bool, float>>();
            m_originLayer = new List<int[]>();


            foreach (IEditorObject editorObject in editor.CurrentSelection())
            {
                // The clicked object is handled through its own fields, so it is left out of the
                // parallel lists.
                if (editorObject == m_draggedObject)
                {
                    continue;
                }

                m_originLayer.Add(editorObject.GetLayers());
                editorObject.SetLayers(g.Constant.LayerIgnoreRaycast);
                _transformedObjects.Add(editorObject);
                m_pivotOffsets.Add(editorObject.EGlobalPosition - refPosition);
                m_originHeights.Add(TerrainUtil.GetNearestOffsetFromMask(g.World.Engine, editorObject.EGlobalPosition, HitMask));
                editorObject.GetAlignementParameters(EditorObjectPlacerUtil.Instance, out placeOnTerrain, out alignment);
                m_alignementParameters.Add(new Tuple<bool, float>(placeOnTerrain, alignment));
            }

            // Only the other selected objects lose their colliders. The clicked object is kept out
            // of raycasts by its layer change instead.
            DisableActiveColliders(_transformedObjects, _disabledColliders);
            // Sets m_draggedObjectHeight for the first time, and measures every height from the
            // pivot positions.
            UpdateOriginHeights();
        }


        private void SetDragCursor(bool settingAltitude)
        {
            if (settingAltitude)
            {
                SetCursor(YGUIEditor.Instance.TransYCursor);
            }
            else
            {
                SetCursor(YGUIEditor.Instance.TransCursor);
            }
        }

        /// <summary>
        /// Surfaces a drop can land on: terrain or buildings, plus static interactive objects while
        /// object snapping is on.
        /// </summary>
        private int HitMask
        {
            get
            {
                int mask = g.Constant.LayerTerrainOrBuildingMask;
                if (_editor.ObjectSnappingEnabled)
                    mask |= g.Constant.MaskAllStaticInteractive;
                return mask;
            }
        }

        /// <summary>
        /// Returns the point where the pivot should go and whether it is usable. Altitude mode
        /// always succeeds. Surface mode fails on a missed raycast, and free mode fails on a
        /// near-horizontal ray; both then give a point 1000 units along the ray with an up normal.
        /// </summary>
        private bool TestTerrainHit(Ray ray, out Vector3 hitPoint, out Vector3 hitNormal, bool settingAltitude)
        {
            if (settingAltitude)
            {
                float t;

                // Intersects the ray with a vertical plane through the pivot. It uses the z plane
                // when the ray runs more along z, so the division is by the larger direction part.
                // Only y changes; x and z stay at the pivot.
                if (Mathf.Abs(ray.direction.x) < Mathf.Abs(ray.direction.z))
                {
                    t = (m_draggedObject.PivotPosition.z - ray.origin.z) / ray.direction.z;
                }
                else
                {
                    t = (m_draggedObject.PivotPosition.x - ray.origin.x) / ray.direction.x;
                }

                hitPoint = m_draggedObject.PivotPosition;
                hitPoint.y = (ray.direction * t + ray.origin).y;
                hitNormal = Vector3.up;
                return true;
            }
            else
            {
                bool hit = false;
                if (_editor.CurrentVerticalMode == VerticalMode.SurfaceLevel)
                {
                    Vector3 start = ray.origin;
                    // The ray is lowered by the object's height above the surface and the hit is
                    // raised by it again. The pivot then lands at the same height above the
                    // surface it had when the drag began.
                    start.y -= m_draggedObjectHeight;

                    ray.origin = start;

                    RaycastHit raycastHit;
                    hit = Physics.Raycast(ray, out raycastHit, 10000.0f, HitMask);
                    if (hit)
                    {
                        hitPoint = raycastHit.point;
                        hitNormal = raycastHit.normal;
                    }
                    else
                    {
                        hitPoint = ray.origin + ray.direction * 1000;
                        hitNormal = Vector3.up;
                    }
                    hitPoint.y += m_draggedObjectHeight;

                }
                else if (Mathf.Abs(ray.direction.y) < .001)
                {
                    hitPoint = ray.origin + ray.direction * 1000;
                    hitNormal = Vector3.up;
                    hit = false;
                }
                else
                {
                    // Intersects with the horizontal plane at the origin height. Example: origin y
                    // 10, direction y -0.5 and plane y 2 give t = 16.
                    float t = (m_draggedObjectOriginPosition.y - ray.origin.y) / ray.direction.y;
                    hitPoint = ray.direction * t + ray.origin;
                    hitNormal = Vector3.up;
                    hit = true;
                }
                return hit;
            }
        }

        /// <summary>
        /// Returns true only when the drag was cancelled because a pivot transform is gone.
        /// Otherwise it returns false after updating the previews.
        /// </summary>
        public override bool ProcessInput(FrameInput input)
        {
            bool settingAltitude = input.GetState(ActionTrigger.EDITOR_SET_ALTITUDE);

            SetDragCursor(settingAltitude);

            // The stored mouse position is scaled by the render resolution factor before the
            // camera builds the ray. z is cleared because ScreenPointToRay reads it as a depth.
            Vector3 mousePosition = _editor.LastValidMousePosition * CvarGfxScreenResolutionScale.Value;
            mousePosition.z = 0;

            Ray ray = g.Camera.ScreenPointToRay(mousePosition);
            ray.origin -= m_dragOffset;

            Vector3 hitPoint;
            Vector3 hitNormal;
            m_validDragAndDropPosition = TestTerrainHit(ray, out hitPoint, out hitNormal, settingAltitude);

            if (_editor.TranslationGrid.Enabled)
            {
                hitPoint = ApplyGridToHitPoint(hitPoint, settingAltitude);
            }

            if (m_draggedObject.PivotTransform == null)
            {
                Cancel();
                return true;
            }

            bool hasHit;
            // Measured before UpdatePreviewPosition moves the pivot, so it is this frame's
            // altitude change. It is used at the end of the method.
            float deltaY = hitPoint.y - m_draggedObject.PivotPosition.y;

            UpdatePreviewPosition(m_draggedObject, hitPoint);
            AdjustAlignement(m_draggedObject, m_draggedObjectHeight, m_draggedObjectAlignementParameters, hitNormal);
            _newPositions.Clear();

            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                // Starting with each object's offset from the new pivot point, the group moves
                // rigidly. In altitude mode these positions are used as they are.
                _newPositions.Add(hitPoint + m_pivotOffsets[i]);
            }

            if (!settingAltitude)
            {
                for (int i = 0; i < _transformedObjects.Count; i++)
                {
                    if (_transformedObjects[i].PivotTransform == null)
                    {
                        Cancel();
                        return true;
                    }
                }

                var newPosition = _newPositions.GetData();

                for (int i = 0; i < _transformedObjects.Count; i++)
                {
                    // Outside altitude mode, each object keeps its current pivot height, and only
                    // x and z follow the cursor.
                    newPosition[i].y = _transformedObjects[i].PivotPosition.y;
                }

                if (_editor.CurrentVerticalMode == VerticalMode.SurfaceLevel)
                {
                    for (int i = 0; i < _transformedObjects.Count; i++)
                    {
                        Vector3 hitAxis;
                        // Each object is set on the nearest surface at its new x and z, raised by
                        // the height it had above that surface.
                        float groundOffset = TerrainUtil.GetNearestHitMaskPoint(newPosition[i], HitMask, out hitAxis, out hasHit).y;

                        AdjustAlignement(_transformedObjects[i], m_originHeights[i], m_alignementParameters[i], hitAxis);

                        if (hasHit)
                        {
                            newPosition[i].y = groundOffset + m_originHeights[i];
                        }
                        else
                        {
                            // One object with no surface under it makes the whole drop invalid. It
                            // falls back to the rigid offset position.
                            m_validDragAndDropPosition = false;
                            newPosition[i] = hitPoint + m_pivotOffsets[i];
                        }
                    }
                }
            }
            
            UpdatePreviewPosition(_transformedObjects, _newPositions, false);

            if (settingAltitude)
            {
                // Raises or lowers the free-mode plane by the altitude dragged, and measures the
                // surface heights again from the new pivots.
                m_draggedObjectOriginPosition.y += deltaY;
                UpdateOriginHeights();
            }

            return false;
        }

        /// <summary>
        /// Relies on m_originLayer being index-aligned with _transformedObjects.
        /// </summary>
        private void RevertGameObjectLayers()
        {
            m_draggedObject.SetLayers(m_draggedObjectOriginLayer);
            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                _transformedObjects[i].SetLayers(m_originLayer[i]);
            }
        }

        /// <summary>
        /// Altitude mode snaps only y to the grid, and horizontal mode snaps only x and z, so the
        /// axis not being dragged is left alone.
        /// </summary>
        private Vector3 ApplyGridToHitPoint(Vector3 hitPoint, bool settingAltitude)
        {
            if (settingAltitude)
            {
                hitPoint.y = ClampToGrid(hitPoint.y, _editor.TranslationGrid.Y);
            }
            else
            {
                hitPoint.x = ClampToGrid(hitPoint.x, _editor.TranslationGrid.X);
                hitPoint.z = ClampToGrid(hitPoint.z, _editor.TranslationGrid.Z);
            }
            return hitPoint;
        }

        private void UpdateOriginHeights()
        {
            m_draggedObjectHeight = TerrainUtil.GetNearestOffsetFromMask(g.World.Engine, m_draggedObject.PivotPosition, HitMask);

            for (int i = 0; i < m_originHeights.Count; i++)
            {
                m_originHeights[i] = TerrainUtil.GetNearestOffsetFromMask(g.World.Engine, _transformedObjects[i].PivotPosition, HitMask);
            }
        }

        /// <summary>
        /// Each pivot gets its committed global E position and orientation back, and
        /// OnPositionChanged is raised for every object. Colliders, layers and cursor are then
        /// restored.
        /// </summary>
        internal override void Cancel()
        {
            m_draggedObject.PivotPosition = m_draggedObject.EGlobalPosition;
            m_draggedObject.PivotEulerAngles = m_draggedObject.EGlobalOrientation;
            
            if (_editor.OnPositionChanged != null)
                _editor.OnPositionChanged(m_draggedObject);
            
            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                _transformedObjects[i].PivotPosition = _transformedObjects[i].EGlobalPosition;
                _transformedObjects[i].PivotEulerAngles = _transformedObjects[i].EGlobalOrientation;
                if (_editor.OnPositionChanged != null)
                    _editor.OnPositionChanged(_transformedObjects[i]);
            }

            EnableColliders(_disabledColliders);
            RevertGameObjectLayers();

            ResetCursor();
        }

        /// <summary>
        /// Pairs each object's E values with its pivot-local values. Once ConfirmImpl has run, both
        /// are equal, so this must be read before confirming to record a real move.
        /// </summary>
        internal override HistoryPoint CreateHistoryPoint()
        {
            List<HistoryAtomic> atomics = new List<HistoryAtomic>();
            atomics.Add(new MoveAtomic(m_draggedObject, m_draggedObject.EPosition, m_draggedObject.PivotLocalPosition));
            atomics.Add(new RotateAtomic(m_draggedObject, m_draggedObject.EOrientation, m_draggedObject.PivotLocalEulerAngles));
            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                atomics.Add(new MoveAtomic(_transformedObjects[i], _transformedObjects[i].EPosition, _transformedObjects[i].PivotLocalPosition));
                atomics.Add(new RotateAtomic(_transformedObjects[i], _transformedObjects[i].EOrientation, _transformedObjects[i].PivotLocalEulerAngles));
            }

            return new HistoryPoint("genesys.history.move", atomics);
        }

        protected override bool ConfirmImpl()
        {
            // An invalid last frame turns the confirm into a cancel, so nothing is committed.
            if (!m_validDragAndDropPosition)
            {
                Cancel();
                return false;
            }
            
            // The pivot-local values become the committed E position and orientation for the
            // clicked object and every other object.
            m_draggedObject.EPosition = m_draggedObject.PivotLocalPosition;            
            m_draggedObject.EOrientation = m_draggedObject.PivotLocalEulerAngles;
            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                _transformedObjects[i].EPosition = _transformedObjects[i].PivotLocalPosition;
                _transformedObjects[i].EOrientation = _transformedObjects[i].PivotLocalEulerAngles;
            }

            RevertGameObjectLayers();
            ResetCursor();
            EnableColliders(_disabledColliders);

            return true;
        }
    }
}
