/*
 * Implements opening and closing of door entities. DoorFacet adds a DoorModule to each new door
 * entity. The module keeps the open state in one float entity property and offers ActDoorOpen or
 * ActDoorClose as the entity's action. Those actions refuse while an attached lock is locked;
 * otherwise they send an "open" or "close" event, which the module handles by changing the
 * property, animating through OpenCloseDoorAspect and flushing the entity's property changes.
 * Clients replay the animation when the property bit changes, and the aspect rotates the child
 * whose name contains "Inside" while updating the collision structure.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public class ActDoorClose : YAction
    {
        public const int EcLocked = 1;

        public override ActionTargetFlags AllowedTargets
        {
            get { return ActionTargetFlags.ENTITY; }
        }
            
        public override void ChangeWorldState(ActionExecution ae)
        {
            // Delivers "close" as an entity event; DoorModule.HandleEvent acts on that string.
            ae.Target.Entity.HandleEvent("close", null);
        }
        
        /// <summary>
        /// Set when the action definition begins play and null before that. DoorFacet and
        /// DoorModule.SelectAction read it.
        /// </summary>
        public static ActDoorClose Instance { get; private set; }

        public override void OnBeginPlay()
        {
            Instance = this;
        }

        /// <summary>
        /// Returns EcLocked when the target's door reports locked, otherwise EcSuccess. The target
        /// entity is expected to carry a DoorModule.
        /// </summary>
        public override int CanPerform(Player player, ActionTarget target)
        {   
            var door = target.Entity.GetModule<DoorModule>();
            if (door.IsLocked)
            {
                return EcLocked;
            }

            return EcSuccess;
        }

        public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
        {
            // Only the locked code shows a warning here, and only on the local side.
            if (errorCode == EcLocked)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.objectLocked", false));
            }
        }
    }

    public class ActDoorOpen : YAction
    {
        public const int EcLocked = 1;

        public override ActionTargetFlags AllowedTargets
        {
            get { return ActionTargetFlags.ENTITY; }
        }

        public override void ChangeWorldState(ActionExecution ae)
        {
            // Same flow as the close action, but the event sent is "open".
            ae.Target.Entity.HandleEvent("open", null);
        }

        

        public static ActDoorOpen Instance { get; private set; }

        public override void OnBeginPlay()
        {
            Instance = this;
        }

        public override int CanPerform(Player player, ActionTarget target)
        {
            var door = target.Entity.GetModule<DoorModule>();
            if (door.IsLocked)
            {
                return EcLocked;
            }

            return EcSuccess;
        }

        public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
        {
            if (errorCode == EcLocked)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.objectLocked", false));
            }
        }
    }

    public class DoorFacet : EntityPrototypeFacet
    {
        
        
        
        public override void SetupInstance(Entity newObject)
        {
            newObject.AddModule(new DoorModule());
        }

        public override int ReservedPropertyCount
        {
            // Reserves one property slot: Properties._COUNT is _END minus _BEGIN, that is 1 minus
            // 0.
            get { return (int)DoorModule.Properties._COUNT; }
        }

        /// <summary>
        /// Lists three entity event definitions, by asset ID, for the editor.
        /// </summary>
        public override IEnumerable<EntityEvent> EventsListenedInEditor()
        {
            yield return g.DB.GetEntityEvent(new AssetID(11));
            yield return g.DB.GetEntityEvent(new AssetID(12));
            yield return g.DB.GetEntityEvent(new AssetID(22));
        }

        public override IEnumerable<YAction> ActionsListenedInEditor()
        {
            yield return ActDoorClose.Instance;
            yield return ActDoorOpen.Instance;
        }
    }

    [Script(Name = "Door", Description = "")]
    public class DoorModule : PermanentModuleBase, ILockableModule
    {
        private const int BinaryFormatVersion = 1;

        public OpenCloseDoorAspect Aspect;

        [Script(Name = "Is Open", Description = "")]
        public bool IsOpen
        {
            // Reinterpreting the real value as boolean, because:
            // 1. 0 is default value so door is default closed
            // 2. the less epsilon, the better, d'oh.
            get { return GetProperty((int)Properties.OPEN) != 0.0f; }
            // Stored as 1 or 0 in this module's OPEN property slot on the entity.
            private set { SetProperty((int)Properties.OPEN, value ? 1.0f : 0.0f); }
        }

        public ILockModule Lock { get; private set; }
        /// <summary>
        /// A door without an assigned lock is never locked.
        /// </summary>
        public bool IsLocked { get { return Lock != null && Lock.IsLocked; } }

        public Transform TurnableDoor;

        
        /// <summary>
        /// A door can only be locked while it is closed.
        /// </summary>
        bool ILockableModule.CanLock { get { return !IsOpen; } }

        void ILockableModule.AssignLock(ILockModule lockModule)
        {
            // A second assignment is logged as an error and then replaces the earlier lock.
            if (Lock != null)
            {
                Debug.LogErrorFormat("Duplicate lock assign door={0} lock={1} newLock={2}", Entity, Lock.Entity, lockModule.Entity);
            }

            Lock = lockModule;
        }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // Claims this module's range of entity properties starting at the current offset; the
            // OPEN slot sits at the start of that range.
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            bool isOpen = false;
            // Format version 0 stored no state, so doors from that data load closed.
            if (selfFormatVersion > 0)
            {
                isOpen = s.ReadBool();
            }

            // On save loads, RemoveModuleIfObsolete may remove the module, and in that case the
            // loaded state is not applied.
            if (!context.IsSaveLoad || !this.RemoveModuleIfObsolete<DoorFacet>(1))
            {
                IsOpen = isOpen;
            }
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            // Writes only the open flag, which is what DeserializeFromBinary reads for format
            // versions above 0.
            s.Write(IsOpen);
        }

        public override YAction SelectAction(Player player)
        {
            // Open doors offer closing and closed doors offer opening.
            return IsOpen ? (YAction)ActDoorClose.Instance : ActDoorOpen.Instance;
        }

        public override void OnGoAttached()
        {
            base.OnGoAttached();
            Aspect = Entity.GO.GetComponent<OpenCloseDoorAspect>();

            // The first direct child whose name contains "Inside" becomes the rotating part.
            // Deeper children are not searched.
            foreach (Transform _t in Entity.GO.transform)
            {
                if (_t.name.Contains("Inside"))
                {
                    TurnableDoor = _t;
                    break;
                }
            }

            if (!Aspect)
            {
                Debug.LogErrorFormat("Fixme: Expected OpenCloseDoorAspect on {0} or no door module on {1}", Entity.Prefab.Name, Entity.Prototype);
                return;
            }

            // Runs only when Aspect is present.
            Aspect.SynchronizeGO(this);
        }

        public override bool HandleEvent(string type, object data)
        {
            // "open_close" is turned into the opposite of the current state before the switch.
            if (type == "open_close")
            {
                if (IsOpen)
                {
                    type = "close";
                }
                else
                {
                    type = "open";
                }
            }
            switch (type)
            {
                case "open":
                {
                    if (!IsLocked)
                    {
                        // The property changes before the animation starts, and the entity's
                        // property changes are flushed afterwards.
                        IsOpen = true;
                        Aspect.OpenDoor(this);
                        Entity.FlushPropertyChanges(Entity);
                    }

                    // The event counts as handled even when the door is locked and nothing
                    // changed.
                    return true;
                }
                case "close":
                {
                    if (!IsLocked)
                    {
                        IsOpen = false;
                        Aspect.CloseDoor(this);
                        Entity.FlushPropertyChanges(Entity);
                    }

                    return true;
                }

                default:
                    return false;
            }
        }

        public override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
            // Tests the bit at this module's property offset, which is the OPEN slot. Example:
            // with offset 3, bit 3 of the flags decides whether the visuals update.
            if ((changedPropertyFlags >> _propertyBufferOffset & 1) != 0)
            {
                // Update visuals anyway even if we own the state
                if (IsOpen)
                {
                    Aspect.OpenDoor(this);
                }
                else
                {
                    Aspect.CloseDoor(this);
                }
            }
        }

        public enum Properties
        {
            /// <summary>
            /// OPEN takes the value of _BEGIN (0), so _END is 1 and _COUNT is 1.
            /// </summary>
            OPEN = _BEGIN,

            _END,
            _BEGIN = 0,
            _COUNT = _END - _BEGIN,
        }
    }

    public class OpenCloseDoorAspect : EntityScriptAspect
    {
        /// <summary>
        /// Open means a 90 degree turn about the local Y axis; closed is the identity rotation.
        /// </summary>
        Quaternion m_OpenDoorRotation = Quaternion.Euler(0, 90, 0);
        Quaternion m_ClosedDoorRotation = Quaternion.Euler(Vector3.zero);

        public void OpenDoor(DoorModule doorModule)
        {
            // Stopping the running animation lets a new request start from the door's current
            // rotation instead of finishing the old swing.
            this.StopAllCoroutines();
            StartCoroutine(ChangeDoorStateCoro(doorModule, m_OpenDoorRotation, 0.5f));
        }

        public void CloseDoor(DoorModule doorModule)
        {
            this.StopAllCoroutines();
            StartCoroutine(ChangeDoorStateCoro(doorModule, m_ClosedDoorRotation, 0.5f));
        }

        /// <summary>
        /// Disables the first collider found on the entity while moving. It calls
        /// SetBuildingMaterial with false at the start rotation, then lerps over the given time
        /// using real frame time. It snaps to the end rotation, calls SetBuildingMaterial with true
        /// there and re-enables the collider. Example: with a time of 0.5, after 0.25 s the door is
        /// halfway, 45 degrees toward open.
        /// </summary>
        System.Collections.IEnumerator ChangeDoorStateCoro(DoorModule doorModule, Quaternion endRotation, float time)
        {
            //DisableCollider
            Collider col = doorModule.Entity.GO.GetComponentInChildren<Collider>();
            if (col != null)
                col.enabled = false;

            var startRotation = doorModule.TurnableDoor.localRotation;
            float elapsedTime = 0;
            CCollisionStructure.Instance.SetBuildingMaterial(doorModule.Entity, doorModule.Entity.Orientation * startRotation, false);
            while (elapsedTime < time)
            {
                doorModule.TurnableDoor.localRotation = Quaternion.Lerp(startRotation, endRotation, (elapsedTime / time));
                elapsedTime += YTime.RealDt;
                yield return YieldersUtil.EndOfFrame;
            }
            doorModule.TurnableDoor.localRotation = endRotation;
            CCollisionStructure.Instance.SetBuildingMaterial(doorModule.Entity, doorModule.Entity.Orientation * endRotation, true);

            //EnableCollider
            if (col != null)
                col.enabled = true;
        }

        /// <summary>
        /// Applies the state at once without animation, called when the GameObject is attached.
        /// Open doors call SetBuildingMaterial with false at the entity orientation, then with true
        /// at the open rotation. Closed doors call it with true at the entity orientation.
        /// </summary>
        public void SynchronizeGO(DoorModule doorModule)
        {
            if (doorModule.IsOpen)
            {
                CCollisionStructure.Instance.SetBuildingMaterial(doorModule.Entity, doorModule.Entity.Orientation, false);
                doorModule.TurnableDoor.localRotation = m_OpenDoorRotation;
                CCollisionStructure.Instance.SetBuildingMaterial(doorModule.Entity, doorModule.Entity.Orientation* m_OpenDoorRotation, true);

            }
            else
            {
                CCollisionStructure.Instance.SetBuildingMaterial(doorModule.Entity, doorModule.Entity.Orientation, true);
                doorModule.TurnableDoor.localRotation = m_ClosedDoorRotation;
            }
        }
    }
}
