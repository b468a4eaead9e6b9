/*
 * Lock driven by energy events instead of keys. Once added to the world it registers with the
 * entity's lockable module; "energy_on" clears the locked flag and "energy_off" sets it, and an
 * LED child transform is moved to mirror the state. The flag lives in the entity's property buffer
 * and is persisted as a single bool.
 */
using ylands.persistence;
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class EnergyLockModule : PermanentModuleBase, ILockModule
    {
        const int BinaryFormatVersion = 0;

        public enum Properties { _BEGIN, LOCKED = _BEGIN, _END, _COUNT = _END }

        public ILockableModule LockedObject { get; private set; }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
        }

        public override void OnAddedToWorld()
        {
            LockedObject = Entity.GetModuleWithInterface<ILockableModule>();
            // The error is logged and AssignLock is skipped when no lockable module exists.
            if (LockedObject == null)
            {
                Debug.LogErrorFormat("no lockable module present on {0}", Entity);
                return;
            }

            LockedObject.AssignLock(this);
        }

        public override void OnGoAttached()
        {
            base.OnGoAttached();

            LEDLight = Entity.GO.transform.Find("ED_v2_Led");

            SynchronizeGOState();
        }

        /// <summary>
        /// Runs on attach and after every event; it does nothing while the entity has no
        /// "ED_v2_Led" child. Locked places the LED at y 1.35 and unlocked at y 1.285, leaving x
        /// and z untouched.
        /// </summary>
        private void SynchronizeGOState()
        {
            if (LEDLight)
            {
                if (!IsLocked)
                {
                    var loc = LEDLight.localPosition;
                    loc.y = 1.285f;
                    LEDLight.localPosition = loc;
                }
                else
                {
                    var loc = LEDLight.localPosition;
                    loc.y = 1.35f;
                    LEDLight.localPosition = loc;
                }
            }
        }

        [Script(Name = "Is Locked")]
        public bool IsLocked
        {
            get { return GetProperty((int)Properties.LOCKED) != Constants.FALSE; }
            private set { SetProperty((int)Properties.LOCKED, value ? Constants.TRUE : Constants.FALSE); }
        }

        private Transform LEDLight;

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            var locked = s.ReadBool();
            // The bool is always read so the stream stays positioned; it is applied unless this is
            // a save load and RemoveModuleIfObsolete<EnergyLockFacet>(1) returns true.
            if (!context.IsSaveLoad || !this.RemoveModuleIfObsolete<EnergyLockFacet>(1))
                IsLocked = locked;
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(IsLocked);
        }

        /// <summary>
        /// Other event types leave the flag alone but still resync the LED and are passed on to the
        /// base handler.
        /// </summary>
        public override bool HandleEvent(string type, object data)
        {
            if (type == "energy_on")
            {
                IsLocked = false;
            }
            else if (type == "energy_off")
            {
                IsLocked = true;
            }

            SynchronizeGOState();
            return base.HandleEvent(type, data);
        }
    }
}
