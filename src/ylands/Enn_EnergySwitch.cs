/*
 * Implements a switch that passes power from its input to its output when on and cuts it when off,
 * while drawing the fixed amount set by _mod. The on state lives in the module's one reserved
 * property, so it is saved, seen by clients and changed through events or player actions. Every
 * change queues the network to settle again and turns the lever child of the game object to match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
    [Script(Name = "Switch", Description = "")]
    public class Enn_EnergySwitch : PassthroughNetworkNode
    {
        public Enn_EnergySwitch()
        {
            // Makes the switch draw 1 unit, because SettleFlow reports -_mod as used or needed.
            this._mod = -1f;
        }

        [Script(Name = "On", Description = "")]
        public bool On
        {
            get
            {
                return this.GetProperty(0) != 0f;
            }
            private set
            {
                this.SetProperty(0, value ? 1f : 0f);
            }
        }

        public sealed override void SettleFlow(EnergyNetworkFlowContext context)
        {
            this.EnergyUsed = 0f;
            // These defaults stand when the ports cannot be resolved: nothing is used, 1 unit is
            // needed, and the output is left untouched.
            this.EnergyNeeded = -this._mod;
            EnergyNetworkPort output;
            EnergyNetworkPort input;
            if (base.GetOutInPorts(out output, out input))
            {
                if (this.On)
                {
                    // For example, input 3 gives output 2 and uses 1. An input below 1 uses
                    // nothing and reports 1 as needed.
                    output.Power = input.Power + this._mod;
                    this.EnergyUsed = ((input.Power >= -this._mod) ? (-this._mod) : 0f);
                    this.EnergyNeeded = ((input.Power < -this._mod) ? (-this._mod) : 0f);
                    return;
                }
                // When the switch is off, the output is cut but the 1-unit need set by the
                // defaults remains.
                output.Power = 0f;
            }
        }

        public sealed override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // Reserves one property slot, which holds On.
            base._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 1);
            this.EnergyNeeded = -this._mod;
        }

        public sealed override bool HandleEvent(string type, object data)
        {
            // Returns true for the three switch events it handles, and false for a null type or
            // any other type.
            if (type != null)
            {
                if (!(type == "switch"))
                {
                    if (!(type == "switch_on"))
                    {
                        if (!(type == "switch_off"))
                        {
                            return false;
                        }
                        this.SetActive(false);
                    }
                    else
                    {
                        this.SetActive(true);
                    }
                }
                else
                {
                    // A plain "switch" event toggles the current state.
                    this.SetActive(!this.On);
                }
                return true;
            }
            return false;
        }

        private void SetActive(bool active)
        {
            // Does nothing when the state already matches. Repeated switch_on events therefore
            // neither queue a settle nor flush property changes.
            if (active == this.On)
            {
                return;
            }
            this.On = active;
            // The new state only affects power once the network settles again, so a settle is
            // queued here.
            base.Network.Simulation.SettleFlowLater(base.Network);
            this.SynchronizeGameObjectState();
            Entity.FlushPropertyChanges(base.Entity);
        }

        public sealed override void SerializeToBinary(global::ylands.persistence.BinarySerializer s, ObjectWriteContext context)
        {
            base.SerializeToBinary(s, context);
            // Written after the base data, so DeserializeFromBinary must read it in the same
            // order.
            s.Write(this.On);
        }

        public sealed override void DeserializeFromBinary(global::ylands.persistence.BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            base.DeserializeFromBinary(s, context, selfFormatVersion);
            this.On = s.ReadBool();
        }

        public sealed override void ClientOnPropertiesChanged(ulong changedPropertyFlags)
        {
            // Tests the bit for this module's property, found at its buffer offset in the
            // changed-flags mask.
            if ((1U & (changedPropertyFlags >> this._propertyBufferOffset)) != 0UL)
            {
                base.Network.Simulation.SettleFlowLater(base.Network);
                this.SynchronizeGameObjectState();
            }
        }

        public sealed override YAction SelectAction(Player player)
        {
            if (!this.On)
            {
                // Offers the action that flips the current state.
                return ActSwitchOn.Instance;
            }
            return ActSwitchOff.Instance;
        }

        public sealed override void OnGoAttached()
        {
            base.OnGoAttached();

            // Takes the first direct child whose name contains "_Lever". Only direct children are
            // searched.
            foreach (UnityEngine.Transform child in Owner.GO.transform)
            {
                if (child.name.Contains("_Lever"))
                {
                    this._lever = child;
                    break;
                }
            }

            this.SynchronizeGameObjectState();
        }

        private void SynchronizeGameObjectState()
        {
            if (Owner.GO)
            {
                // Rotates the lever 315 degrees about Z when on and back to zero when off. This is
                // skipped when the game object is missing or destroyed.
                this._lever.localEulerAngles = this.On ? new UnityEngine.Vector3(0, 0, 315) : UnityEngine.Vector3.zero;
            }
        }

        private UnityEngine.Transform _lever;

        protected enum Properties
        {
            _BEGIN,
            ENABLED = 0,
            _END,
            _COUNT = 1
        }

        [global::EditorDisplayName("Energy Switch")]
        public class Designation : TrivialNetworkNodeDesignation<Enn_EnergySwitch>
        {
            public Designation()
            {
            }

            /// <summary>
            /// Matches the one slot reserved in OnAttach.
            /// </summary>
            public override int ReservedPropertyCount
            {
                get
                {
                    return 1;
                }
            }

            public override IEnumerable<EntityEvent> EventsListenedInEditor()
            {
                yield return g.DB.GetEntityEvent(new AssetID(19));
                yield return g.DB.GetEntityEvent(new AssetID(20));
                yield return g.DB.GetEntityEvent(new AssetID(21));
            }

            public override IEnumerable<YAction> ActionsListenedInEditor()
            {
                yield return ActSwitchOn.Instance;
                yield return ActSwitchOff.Instance;
                yield break;
            }
        }

        private const int BinaryFormatVersion = 1;
    }
}
