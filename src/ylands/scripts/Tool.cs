/*
 * Base class for editor tools. Subclasses supply input handling, cancellation, history creation
 * and confirmation, while TryConfirm drives the shared primary-action sequence. On press, it
 * dissolves the combined meshes containing the selected entities. On release, it builds the
 * history point first, then confirms, records the point only if confirmation succeeded, and pops
 * the tool unless the subclass opts out. When the press ends outside group-edit mode, the
 * dissolved meshes are recombined. Helpers cover cursors, alignment easing, grid rounding,
 * collider toggling and smoothed preview movement.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;
using ylands.scripts.history;

namespace ylands.scripts
{
    public abstract class Tool
    {
        protected GenesysEditor _editor;
        protected List<IEditorObject> _transformedObjects;
        /// <summary>
        /// Static scratch lists for the single-object UpdatePreviewPosition; they are filled and
        /// cleared around each call.
        /// </summary>
        private static List<IEditorObject> _sUPP_scratch1 = new List<IEditorObject>();
        private static List<Vector3> _sUPP_scratch2 = new List<Vector3>();
        public abstract bool ProcessInput(FrameInput input);

        internal abstract void Cancel();

        internal abstract HistoryPoint CreateHistoryPoint();

        protected abstract bool ConfirmImpl();

        public Tool(GenesysEditor editor)
        {
            _editor = editor;
        }

        public virtual void OnGUIRender()
        {
        }

        public virtual bool NeedsOnGUIRender
        {
            get
            {
                return false;
            }
        }

        internal virtual bool CanCancel()
        {
            return true;
        }

        internal virtual void OnActiveChanged(bool active)
        {
        }

        public void TryConfirm(FrameInput input)
        {
            if (input.EvtPress(ActionTrigger.EDITOR_PRIMARY_ACTION))
            {
                CombinedMeshManager combinedMeshManager = g.World.Engine.GetCombinedMeshManager();
                var selectedEntities = new List<Entity>(this._editor.CurrentSelection().SelectMany(x => x.Entities()));
                combinedMeshManager.DissolveContainingMeshes(selectedEntities);
            }
            if (input.EvtUp(ActionTrigger.EDITOR_PRIMARY_ACTION))
            {
                // History is captured before ConfirmImpl runs. A null point or a false confirm
                // records nothing.
                HistoryPoint historyPoint = this.CreateHistoryPoint();
                if (this.ConfirmImpl() && historyPoint != null)
                {
                    this._editor.AddHistoryPoint(historyPoint);
                }
                if (this.PopToolAfterConfirm())
                {
                    this._editor.ToolManager.PopTool();
                }
            }
            if (input.EvtPressEnd(ActionTrigger.EDITOR_PRIMARY_ACTION) && !this._editor.EditingGroupModeEnabled)
            {
                CombinedMeshManager combinedMeshManager = g.World.Engine.GetCombinedMeshManager();
                combinedMeshManager.RecombineDissolved();
            }
        }

        protected virtual bool PopToolAfterConfirm()
        {
            return true;
        }

        protected void SetCursor(Texture2D texture)
        {
            // The hotspot is the texture center with integer division, so a 33x33 texture gives
            // (16, 16).
            Cursor.SetCursor(texture, new Vector2((float)(texture.width / 2), (float)(texture.height / 2)), CursorMode.Auto);
        }

        protected void ResetCursor()
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }

        protected void AdjustAlignement(IEditorObject editorObject, float objectHeight, Tuple<bool, float> alignmentParameters, Vector3 terrainNormal)
        {
            Quaternion to;
            if (this._editor.AdjustAlignement(editorObject, objectHeight, alignmentParameters, terrainNormal, out to))
            {
                // Slerps by deltaTime*7 each call, about 0.117 of the remaining rotation at 60
                // fps, so the object eases toward the target alignment.
                editorObject.PivotEulerAngles = Quaternion.Slerp(Quaternion.Euler(editorObject.PivotEulerAngles), to, Time.deltaTime * 7f).eulerAngles;
            }
        }

        public static float ClampToGrid(float value, float gridSize)
        {
            // Rounds to the nearest multiple of gridSize. For example, 2.6 on grid 0.5 gives
            // RoundToInt(5.2)=5, which is 2.5. Halves round to even, so 0.75 on grid 0.5 gives
            // 1.5, which rounds to 2, giving 1.0.
            return (float)Mathf.RoundToInt(value / gridSize) * gridSize;
        }

        protected void UpdatePreviewPosition(IEditorObject editorObject, Vector3 newPosition, bool forceNewPosition = false)
        {
            _sUPP_scratch1.Add(editorObject);
            _sUPP_scratch2.Add(newPosition);
            this.UpdatePreviewPosition(_sUPP_scratch1, _sUPP_scratch2, forceNewPosition);
            _sUPP_scratch1.Clear();
            _sUPP_scratch2.Clear();
        }
        /// <summary>
        /// Clears outColliders, gathers the active colliders of every object, and disables them;
        /// EnableColliders turns the same list back on.
        /// </summary>
        protected static void DisableActiveColliders(List<IEditorObject> objects, List<Collider> outColliders)
        {
            outColliders.Clear();
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].CollectActiveColliders(outColliders);
            }
            for (int j = 0; j < outColliders.Count; j++)
            {
                outColliders[j].enabled = false;
            }
        }

        protected static void EnableColliders(List<Collider> colliders)
        {
            for (int i = 0; i < colliders.Count; i++)
            {
                colliders[i].enabled = true;
            }
        }

        protected void UpdatePreviewPosition(List<IEditorObject> objects, List<Vector3> newPositions, bool forceNewPosition)
        {
            // Surface snapping applies only while the translation grid is off. It snaps y to the
            // nearest terrain or building point within 0.5 and writes the result back into the
            // caller's list. For example, y=10.3 over a surface at 10.0 becomes 10.0, while a
            // surface at 9.7 (0.6 away) leaves it unchanged.
            if (this._editor.SurfaceSnappingEnabled && !this._editor.TranslationGrid.Enabled)
            {
                for (int i = 0; i < newPositions.Count; i++)
                {
                    Vector3 position = newPositions[i];
                    Vector3 nearestTerraintOrBuildingPoint = TerrainUtil.GetNearestTerraintOrBuildingPoint(position);
                    if (Mathf.Abs(nearestTerraintOrBuildingPoint.y - position.y) < 0.5f)
                    {

                        position.y = nearestTerraintOrBuildingPoint.y;
                        newPositions[i] = position;

                    }
                }
            }
            if (forceNewPosition)
            {
                for (int j = 0; j < objects.Count; j++)
                {
                    objects[j].PivotPosition = newPositions[j];
                }
            }
            else
            {
                // Lerps by deltaTime*15 per call (about 0.25 at 60 fps). Once within 0.01 units
                // (0.0001 squared), the object is set exactly to the target, so the lerp does
                // finish.
                float t = Time.deltaTime * 15f;
                for (int k = 0; k < objects.Count; k++)
                {
                    if ((objects[k].PivotPosition - newPositions[k]).sqrMagnitude < 0.0001f)
                    {
                        objects[k].PivotPosition = newPositions[k];
                    }
                    else
                    {
                        objects[k].PivotPosition = Vector3.Lerp(objects[k].PivotPosition, newPositions[k], t);
                    }
                }
            }
            // Listeners are notified once per object, after all positions are set.
            if (this._editor.OnPositionChanged != null)
            {
                for (int l = 0; l < objects.Count; l++)
                {
                    this._editor.OnPositionChanged.Invoke(objects[l]);
                }
            }
        }
    }
}
