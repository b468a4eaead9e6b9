/*
 * Implements a lamp that takes power from a single input and lights up when that input reaches its
 * threshold. The threshold and materials come from the designation and are handed to LampData.
 * LampData applies the lit or unlit look and reports the energy used or needed.
 */
using System.Runtime.CompilerServices;
using ylands.persistence;

namespace ylands
{
    public class Enn_Lamp : InOutEnergyNode
    {
        public Enn_Lamp()
        {
        }

        public sealed override void SettleFlow(EnergyNetworkFlowContext context)
        {
            EnergyNetworkPort inputPort = this.GetInputPort(0);
            // The lamp is lit when the input reaches the threshold held in LampData. The same flag
            // drives both the model's look and the energy report.
            this._bModelOn = (inputPort.Power >= (float)this._lampData.EnergyThreshold);
            this._lampData.SynchronizeGameObjectState(this.Owner.Script, this._bModelOn, false);
            this._lampData.UpdateEnergyUsedNeeded(this._bModelOn, ref this.EnergyUsed, ref this.EnergyNeeded);
        }

        public sealed override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            this._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
            // Configures the lamp from the prototype facet only when SetupInstance did not already
            // do so.
            if (!this._lampData.IsInitialized)
            {
                this._SetDesignation(parent.Prototype.GetFacet<Enn_Lamp.Designation>());
            }
        }

        public void _SetDesignation(Enn_Lamp.Designation d)
        {
            this._lampData.SetupInstance(d.LightOffMaterial, d.EmissiveMaterial, (int)d.PowerThreshold);
            // Sets one input and no outputs, and passes the truncated threshold negated. For
            // example, a PowerThreshold of 2.7 becomes -2.
            this.Initialize(1, 0, -(int)d.PowerThreshold);
        }

        public sealed override void OnGoAttached()
        {
            base.OnGoAttached();
            this._lampData.OnGoAttached(this.Owner.Script);
        }

        public sealed override void OnFocusChanged(bool focus)
        {
            // Reapplies the last computed state. The focus value itself is not used.
            this._lampData.SynchronizeGameObjectState(this.Owner.Script, this._bModelOn, false);
        }

        [global::EditorDisplayName("Energy Lamp")]
        public class Designation : EntityEnergyNetworkNodeDesignation
        {
            public Designation()
            {
            }

            public sealed override void SetupInstance(Entity newObject)
            {
                Enn_Lamp module = new Enn_Lamp();
                module._SetDesignation(this);
                newObject.AddModuleUnchecked(module);
            }

            public MaterialReference LightOffMaterial;

            public MaterialReference EmissiveMaterial;

            public float PowerThreshold;
        }

        private const int BinaryFormatVersion = 0;

        public LampData _lampData;

        private bool _bModelOn;
    }
}
