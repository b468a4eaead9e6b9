/*
 * Tracks which editor object lies under the screen reticle each frame and raises events when that
 * focus changes or is lost. GetCurrentFocusedObject casts a viewport ray against game-logic
 * colliders first. Only if no game-logic object was found does it cast against terrain,
 * interactive and energy-port layers, and in both passes it prefers an already selected object
 * over the closest hit. Update blanks focus over UI, while the placer is active or while the
 * camera rotates, filters out the player and objects outside an edited group, and drives the info
 * box. The component stays disabled until a player exists; its handlers are subscribed in OIAwake
 * and removed in OIDestroy.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;

using ylands.gui;

namespace ylands.scripts
{
    public class CEditorFocus : CSingleton<CEditorFocus>, IOrderlyInitialized
    {
        /// <summary>
        /// Limits what GetCurrentFocusedObject may return: OnlyEntities skips the game-logic pass
        /// and OnlyGameLogics skips the entity pass.
        /// </summary>
        public enum Mode
        {
            OnlyEntities,
            All,
            OnlyGameLogics
        }

        /// <summary>
        /// Empty default delegates let the events be invoked without null checks.
        /// </summary>
        public event Action<IEditorObject> OnFocusChanged = delegate(IEditorObject a) { };
        public event Action<IEditorObject> OnFocusableRemoved = delegate(IEditorObject a) { };

        /// <summary>
        /// Private variables
        /// </summary>
        Mode _focusable = Mode.All;
        IEditorObject _focused;
        Vector3 _focusHitPosition;
        /// <summary>
        /// Set by the editor's rotation events; while it is true Update treats the view as having
        /// no focus.
        /// </summary>
        bool _cameraRotating;
        GenesysEditor _editor;
        /// <summary>
        /// Reused buffer for overlap queries, sized in OIAwake to 10 colliders, so only the first
        /// 10 overlaps found at a point are examined.
        /// </summary>
        Collider[] _overlapSphereResults;

        /// <summary>
        /// Properties
        /// </summary>
        public Mode Focusable { set { _focusable = value; } }
        public Vector3 FocusHitPosition { get { return _focusHitPosition; } set { _focusHitPosition = value; } }
        public IEditorObject Focused { get { return _focused; } set { _focused = value; } }

        #region IOrderlyInitialized members

        public void OIAwake()
        {
            _focused = null;
            _cameraRotating = false;

            // When singleton initialization fails the method returns here, before any event is
            // subscribed.
            if (!SingletonInit(this, true, true))
                return;

            // Stays disabled, with no Update, until OnPlayerChanged sees a non-null player.
            enabled = false;

            LocalCallbacks.OnPlayerChange += OnPlayerChanged;

            _editor = CGameModeManager.Instance.EditMode.Editor;
            _editor.OnCameraRotationStart += OnCameraRotationStart;
            _editor.OnCameraRotationEnd += OnCameraRotationEnd;
            CGameModeManager.Instance.EditMode.OnFormChange += OnCharacterFormChanged;

            _overlapSphereResults = new Collider[10];
        }

        public void OIDestroy()
        {
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            // _editor is only assigned after a successful singleton init, hence the check.
            if (_editor != null)
            {
                _editor.OnCameraRotationStart -= OnCameraRotationStart;
                _editor.OnCameraRotationEnd -= OnCameraRotationEnd;
            }
            CGameModeManager.Instance.EditMode.OnFormChange -= OnCharacterFormChanged;
        }

        #endregion

        void OnCameraRotationStart()
        {
            _cameraRotating = true;
        }

        void OnCameraRotationEnd()
        {
            _cameraRotating = false;
        }

        void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            enabled = newPlayer != null;
        }

        public IEditorObject GetCurrentFocusedObject()
        {
            // Ray from the active camera through the reticle position given in viewport
            // coordinates.
            Ray viewportRay = g.CameraMgr.activeCamera.cameraComp.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
            RaycastHit hit;

            bool foundEGLO = false;

            // Try priority get EditGroupLogicObject
            if (Physics.Raycast(viewportRay, out hit, 100000.0f, g.Constant.LayerGameLogicMask) && _focusable != Mode.OnlyEntities)
            {
                // Closest game-logic object hit; it is returned at the end of this pass if no
                // overlapping object is selected.
                EditGameLogicObject alterntiveEditGameLogicObject = null;

                Collider coll = hit.collider;
                CEditGameLogicScript entity = coll.gameObject.GetComponent<CEditGameLogicScript>();

                if (entity == null)
                    entity = coll.gameObject.GetComponentInParent<CEditGameLogicScript>();

                if (entity != null)
                {
                    _focusHitPosition = hit.point;
                    foundEGLO = true;

                    alterntiveEditGameLogicObject = entity._eglo;
                    if (_editor.SelectionContains(alterntiveEditGameLogicObject))
                        return alterntiveEditGameLogicObject;
                }

                // We might raycast colliders that are placed on top of each other (e.g. 2 panels with display screens) and the interesting one is not the closest.
                int overlapCount = Physics.OverlapSphereNonAlloc(hit.point, 0.01f, _overlapSphereResults, g.Constant.LayerGameLogicMask);
                // Uses a 0.01 radius sphere around the hit point, and the first overlapping object
                // that is selected wins. foundEGLO set here also skips the entity pass, so if the
                // closest collider had no game-logic script, the result is null.
                for (int i = 0; i < overlapCount; ++i)
                {
                    coll = _overlapSphereResults[i];
                    entity = coll.gameObject.GetComponent<CEditGameLogicScript>();

                    if (entity == null)
                        entity = coll.gameObject.GetComponentInParent<CEditGameLogicScript>();

                    if (entity != null)
                    {
                        _focusHitPosition = hit.point;
                        foundEGLO = true;

                        if (_editor.SelectionContains(entity._eglo))
                            return entity._eglo;
                    }
                }

                if (alterntiveEditGameLogicObject != null)
                    return alterntiveEditGameLogicObject;
            }

            // Terrain is raycast only while the editor shows it, and a terrain hit ends the search
            // with null instead of reaching other layers.
            int layerMask = _editor.View.ShowTerrain ? g.Constant.LayerTerrainMask : 0;
            if (!foundEGLO && Physics.Raycast(viewportRay, out hit, 100000.0f, layerMask | g.Constant.MaskAllInteractive | g.Constant.LayerEnergyPortMask) && _focusable != Mode.OnlyGameLogics)
            {
                int layer = hit.collider.gameObject.layer;
                if (layer != g.Constant.LayerTerrain)
                {
                    Entity alternativeCandidate = null;

                    Collider coll = hit.collider;
                    // The entity script is searched in the hit collider's children first, then in
                    // its parents.
                    CEntityScript entity = coll.gameObject.GetComponentInChildren<CEntityScript>();

                    if (entity == null)
                        entity = coll.gameObject.GetComponentInParent<CEntityScript>();

                    if (entity != null)
                    {
                        _focusHitPosition = hit.point;
                        alternativeCandidate = entity.Entity;

                        if (_editor.SelectionContains(entity.Entity))
                            return entity.Entity;
                    }
                    else
                    {
                        Debug.LogError("This should not happen");
                    }

                    // We might raycast colliders that are placed on top of each other and the interesting one is not the closest.
                    int overlapCount = Physics.OverlapSphereNonAlloc(hit.point, 0.01f, _overlapSphereResults, g.Constant.MaskAllInteractive);
                    // Same stacking check as above, but the hit position only changes when a
                    // selected entity is returned; otherwise the closest entity, which may be
                    // null, is the result.
                    for (int i = 0; i < overlapCount; ++i)
                    {
                        coll = _overlapSphereResults[i];
                        entity = coll.gameObject.GetComponentInChildren<CEntityScript>();

                        if (entity == null)
                            entity = coll.gameObject.GetComponentInParent<CEntityScript>();

                        if (entity != null)
                        {
                            if (_editor.SelectionContains(entity.Entity))
                            {
                                _focusHitPosition = hit.point;

                                return entity.Entity;
                            }
                        }
                        else
                        {
                            Debug.LogError("This should not happen");
                        }
                    }

                    return alternativeCandidate;
                }

                return null;
            }

            return null;
        }

        void Update()
        {
            bool uiHover = EventSystem.current.IsPointerOverGameObject();
            // Any of these conditions blanks the focus for this frame.
            uiHover = uiHover || g.Placer.IsActive || _cameraRotating;

            IEditorObject currentFocus = uiHover ? null : GetCurrentFocusedObject();
            // The player's own object is never focused.
            if (currentFocus == g.Player)
                currentFocus = null;

            if (_editor.EditingGroupModeEnabled)
            {
                // While a group is being edited, only its members can hold focus.
                bool contains = _editor.EditedGroup.EditorObjects.Exists(x => x == currentFocus);
                if (!contains)
                    currentFocus = null;
            }

            // Fires before _focused changes, so handlers receive the object that lost focus.
            if (currentFocus == null && _focused != null)
                OnFocusableRemoved(_focused);

            if (currentFocus != _focused)
            {
                _focused = currentFocus;

                // Without the editor GUI the method returns after updating _focused, so
                // OnFocusChanged is not raised for this change.
                if (CSingleton<YGUIEditor>.Instance == null)
                    return;

                YGUIEditorFocusInfoBox infoBox = CSingleton<YGUIEditor>.Instance.InfoBox;
                if (_focused != null)
                    infoBox.Show(_focused);
                else
                    infoBox.Hide();

                OnFocusChanged(_focused);
            }
        }

        void OnCharacterFormChanged(bool characterForm)
        {
            if (CSingleton<YGUIEditor>.Instance == null)
                return;

            // Any form change hides the info box, whatever the new form is.
            CSingleton<YGUIEditor>.Instance.InfoBox.Hide();
        }
    }
}
