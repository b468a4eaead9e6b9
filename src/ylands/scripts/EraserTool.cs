/*
 * Brush eraser. Holding the primary action sphere-casts along the camera ray through the screen
 * reticle, then collects and fades every entity hit. Releasing deletes everything collected and
 * records one history point for the whole batch. The enlarge and shrink actions resize the brush.
 * Cancel removes the fade and forgets the collection without deleting anything.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class EraserTool : Tool
    {
        private const float MinRadius = 0.5f;
        private const float MaxRadius = 25f;
        private const float ObjectsToDeleteFadeFactor = .5f;

        /// <summary>
        /// SphereCastNonAlloc fills at most these 100 slots, so more hits in one frame are dropped
        /// for that frame.
        /// </summary>
        private RaycastHit[] m_HitResults;
        /// <summary>
        /// A set, so an object swept over again is not added or faded twice.
        /// </summary>
        private HashSet<IEditorObject> m_ObjectsToDelete;
        private float m_Radius;

        public EraserTool(GenesysEditor editor) : base(editor)
        {
            m_ObjectsToDelete = new HashSet<IEditorObject>();
            m_Radius = 5;
            m_HitResults = new RaycastHit[100];
        }

        public override bool ProcessInput(FrameInput input)
        {
            // Modify eraser radius
            if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_ENLARGE))
            {
                // The radius changes by 10 units per second. Example: from the start value of 5,
                // holding enlarge reaches the 25 cap after 2 seconds. Returning early skips
                // erasing for that frame.
                m_Radius += Time.deltaTime * 10;
                m_Radius = Mathf.Clamp(m_Radius, MinRadius, MaxRadius);
                return true;
            }
            if (input.GetState(ActionTrigger.TERRAMORPH_SHAPE_SHRINK))
            {
                m_Radius -= Time.deltaTime * 10;
                m_Radius = Mathf.Clamp(m_Radius, MinRadius, MaxRadius);
                return true;
            }

            // Over the GUI, the release is not handled either, so the collected objects stay faded
            // until the next release over the world.
            bool overGui = EventSystem.current.IsPointerOverGameObject();
            if (overGui)
            {
                return false;
            }

            // Delete objects in that radius
            if (input.EvtUp(ActionTrigger.EDITOR_PRIMARY_ACTION) && m_ObjectsToDelete.Count > 0)
            {
                // The set is copied and cleared, and the fade is cancelled before the history
                // point is made and the objects are deleted.
                List<IEditorObject> l = m_ObjectsToDelete.ToList();
                m_ObjectsToDelete.Clear();
                CancelFadeFactor(l);
                _editor.AddHistoryPoint(GenesysEditor.CreateHistoryPointForDeletingObjects(l));
                for (int i = 0; i < l.Count; i++)
                {
                    l[i].Delete();
                }
                return true;
            }
            else if (input.GetState(ActionTrigger.EDITOR_PRIMARY_ACTION))
            {
                Ray ray = g.Camera.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
                int hitCount = Physics.SphereCastNonAlloc(ray, m_Radius, m_HitResults, float.MaxValue, g.Constant.MaskAllInteractive);
                for (int i = 0; i < hitCount; i++)
                {
                    CEntityScript entityScript = m_HitResults[i].collider.GetComponentInParent<CEntityScript>();
                    // Add returns false for an entity already collected, so each entity is faded
                    // once.
                    if (entityScript != null && m_ObjectsToDelete.Add(entityScript.Entity))
                    {
                        entityScript.Fade(ObjectsToDeleteFadeFactor);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Goes into groups recursively to reach their entities. Other object types are skipped.
        /// </summary>
        private void CancelFadeFactor(List<IEditorObject> editorObjects)
        {
            foreach (IEditorObject editorObject in editorObjects)
            {
                switch(editorObject.Type)
                {
                    case EditorObjectType.Entity:
                        Entity e = editorObject as Entity;
                        e.Script.CancelFade();
                        break;
                    case EditorObjectType.Group:
                        EditorGroupObject g = editorObject as EditorGroupObject;
                        CancelFadeFactor(g.EditorObjects);
                        break;
                }
            }
        }

        protected override bool PopToolAfterConfirm()
        {
            return false;
        }

        internal override void Cancel()
        {
            CancelFadeFactor(m_ObjectsToDelete.ToList());
            m_ObjectsToDelete.Clear();
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            return null;
        }

        protected override bool ConfirmImpl()
        {
            return true;
        }
    }
}
