/*
 * Base MonoBehaviour for a trigger collider that turns physics contacts into enter and exit events
 * for an edit-time trigger zone definition. OnTriggerStay filters colliders by layer, then records
 * matching entities by Uid and matching plain GameObjects by instance ID in current-step sets.
 * While the game is running and _editTriggerZone is set, each FixedUpdate compares these sets with
 * the previous step's sets. It calls the abstract OnTrigger with the zone's OnEnter or OnExit
 * actions, then copies the current sets into the previous ones and clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts;

namespace ylands.scripts
{
    public abstract class CTriggerZone : MonoBehaviour
    {
        //  member
        private HashSet<int> _touchGOCurrentFrame;
        /// <summary>
        /// Instance IDs of plain GameObjects seen in the previous evaluated step, rebuilt from
        /// _touchGOCurrentFrame at the end of HandleNoEntityGameObjects.
        /// </summary>
        private HashSet<int> _touchGOLastFrame;
        private HashSet<Yuid> _touchEntitiesCurrentFrame;
        /// <summary>
        /// Start does not create this set. HandleEntities runs only after something assigns it, and
        /// until then entity contacts are collected but never evaluated.
        /// </summary>
        protected HashSet<Yuid> _touchEntitiesLastFrame;
        /// <summary>
        /// Supplies the behaviour, the trigger object filter and the action arrays; while it is
        /// null, contacts are ignored and no events fire.
        /// </summary>
        public EditTriggerZoneBase _editTriggerZone;
        /// <summary>
        /// The layer numbers are static and shared by every zone, and each Start reloads them from
        /// g.Constant.
        /// </summary>
        static private int _ignoreRaycastLayer;
        static private int _unitLayer;
        static private int _projectileLayer;
        //  abstract methods
        protected abstract void OnTrigger(
            EditScriptAction[] editScriptActions,
            Yuid entityID,
            EditorTriggerEvent triggerEvent);

        //  methods
        void Start()
        {
            _touchEntitiesCurrentFrame = new HashSet<Yuid>();
            _touchGOCurrentFrame = new HashSet<int>();
            _touchGOLastFrame = new HashSet<int>();
            _ignoreRaycastLayer = g.Constant.LayerIgnoreRaycast;
            _unitLayer = g.Constant.LayerUnits;
            _projectileLayer = g.Constant.LayerProjectile;
        }

        protected enum EditorTriggerEvent
        {
            OnEnter = 0,
            OnExit
        }

        void FixedUpdate()
        {
            // Unity runs FixedUpdate before the physics callbacks of the same step, so this
            // evaluates the contacts that OnTriggerStay gathered during the previous step.
            if (FireTriggerCheck())
            {
                if (_touchEntitiesLastFrame != null)
                {
                    HandleEntities();
                }
                HandleNoEntityGameObjects();
            }
        }

        /// <summary>
        /// Returns false outside the Running phase or when there is no zone. Nothing is cleared
        /// then, so contacts recorded meanwhile stay in the current sets until the next evaluated
        /// step.
        /// </summary>
        private bool FireTriggerCheck()
        {
            if (g._currentPhase != GameLifecyclePhase.Running)
                return false;
            if (_editTriggerZone == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void HandleEntities()
        {
            switch (_editTriggerZone.Behaviour)
            {
                // Per-object mode fires one OnEnter for each Uid that is new this step and one
                // OnExit for each Uid gone since the last step. For example, last {A,B} and
                // current {B,C} fires OnEnter for C and OnExit for A.
                case TriggerZoneBehaviour.FireEachTimeTriggerObjectEnter:
                    foreach (Yuid en in _touchEntitiesCurrentFrame)
                    {
                        if (!_touchEntitiesLastFrame.Contains(en))
                        {
                            OnTrigger(
                                _editTriggerZone.OnEnter,
                                en,
                                EditorTriggerEvent.OnEnter);
                        }
                    }
                    foreach (Yuid en in _touchEntitiesLastFrame)
                    {
                        if (!_touchEntitiesCurrentFrame.Contains(en))
                        {
                            OnTrigger(
                                _editTriggerZone.OnExit,
                                en,
                                EditorTriggerEvent.OnExit);
                        }
                    }
                    break;

                // Any other behaviour treats the zone only as occupied or empty. It fires one
                // event on the change from empty to occupied and one on the change from occupied
                // to empty, carrying whichever entity the set yields first; last {A} and current
                // {A,B} fires nothing.
                default:
                    if ((_touchEntitiesCurrentFrame.Count == 0)
                        && (_touchEntitiesLastFrame.Count > 0))
                    {
                        foreach (Yuid entity in _touchEntitiesLastFrame)
                        {
                            OnTrigger(
                                _editTriggerZone.OnExit,
                                entity,
                                EditorTriggerEvent.OnExit);
                            break;
                        }
                    }
                    else
                    {
                        if ((_touchEntitiesCurrentFrame.Count > 0)
                            && (_touchEntitiesLastFrame.Count == 0))
                        {
                            foreach (Yuid entity in _touchEntitiesCurrentFrame)
                            {
                                OnTrigger(
                                    _editTriggerZone.OnEnter,
                                    entity,
                                    EditorTriggerEvent.OnEnter);
                                break;
                            }
                        }
                    }

                    break;
            }

            //  the users state onzone handling has finished
            _touchEntitiesLastFrame.Clear();
            // The previous-step set becomes a copy of this step's contacts, and the current set is
            // emptied so OnTriggerStay can refill it.
            foreach (Yuid en in _touchEntitiesCurrentFrame)
            {
                _touchEntitiesLastFrame.Add(en);
            }
            _touchEntitiesCurrentFrame.Clear();
        }

        private void HandleNoEntityGameObjects()
        {
            switch (_editTriggerZone.Behaviour)
            {
                // Uses the same enter and exit rules as HandleEntities, keyed by GameObject
                // instance ID; the events carry Yuid.Empty because these objects have no entity.
                case TriggerZoneBehaviour.FireEachTimeTriggerObjectEnter:
                    foreach (int en in _touchGOCurrentFrame)
                    {
                        if (!_touchGOLastFrame.Contains(en))
                        {
                            OnTrigger(
                                _editTriggerZone.OnEnter,
                                Yuid.Empty,
                                EditorTriggerEvent.OnEnter);
                        }
                    }
                    foreach (int en in _touchGOLastFrame)
                    {
                        if (!_touchGOCurrentFrame.Contains(en))
                        {
                            OnTrigger(
                                _editTriggerZone.OnExit,
                                Yuid.Empty,
                                EditorTriggerEvent.OnExit);
                        }
                    }
                    break;

                default:
                    if ((_touchGOCurrentFrame.Count == 0)
                        && (_touchGOLastFrame.Count > 0))
                    {
                        OnTrigger(
                                _editTriggerZone.OnExit,
                                Yuid.Empty,
                                EditorTriggerEvent.OnExit);
                    }
                    else
                    {
                        if ((_touchGOCurrentFrame.Count > 0)
                            && (_touchGOLastFrame.Count == 0))
                        {
                            OnTrigger(
                                    _editTriggerZone.OnEnter,
                                    Yuid.Empty,
                                    EditorTriggerEvent.OnEnter);
                        }
                    }
                    break;
            }

            //  the users state onzone handling has finished
            _touchGOLastFrame.Clear();
            foreach (int en in _touchGOCurrentFrame)
            {
                _touchGOLastFrame.Add(en);
            }
            _touchGOCurrentFrame.Clear();
        }

        /// <summary>
        /// Called for every collider inside the trigger on each physics step. The HashSets collapse
        /// repeated contacts from one object, or from one entity's several colliders, into a single
        /// entry.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            //  take shortcut when player
            if (other.gameObject.layer == _ignoreRaycastLayer)
            {
                // On the ignore-raycast layer only the object named
                // g.Constant.RBInteractorObjectName passes; on any other layer the collider must
                // be on the unit or projectile layer.
                if (g.Constant.RBInteractorObjectName != other.gameObject.name)
                    return;
            }
            else
            if ((other.gameObject.layer != _unitLayer)
                && (other.gameObject.layer != _projectileLayer))
            {
                return;
            }

            if (_editTriggerZone == null)
                return;

            // GetComponentInParent searches the collider's object and its ancestors, so a child
            // collider counts as its entity.
            CEntityScript entityScript =
                other.gameObject.GetComponentInParent<CEntityScript>();
            if (entityScript != null)
            {
                if (this._editTriggerZone.TriggerObject.TestEntity(entityScript.Entity))
                {
                    _touchEntitiesCurrentFrame.Add(entityScript.Uid);
                }
            }
            else
            {
                // Colliders without an entity script go to TestNoEntityGameObject, which matches
                // nothing unless a filter overrides it.
                if (this._editTriggerZone.TriggerObject.TestNoEntityGameObject(other.gameObject))
                {
                    _touchGOCurrentFrame.Add(other.gameObject.GetInstanceID());
                }
            }
        }

    }

}
