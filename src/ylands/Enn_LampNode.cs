/*
 * Implements a lamp placed in line between two ports. It lights when its input reaches the
 * threshold and passes on whatever remains after the threshold and its own 1-unit loss. LampData
 * holds the threshold and materials from the designation, and it applies the model's look and the
 * energy report.
 */
using System.Runtime.CompilerServices;
using ylands.persistence;

namespace ylands
{
    public class Enn_LampNode : PassthroughNetworkNode
    {
        public Enn_LampNode()
        {
            this._mod = -1f;
        }

        public sealed override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            base.OnAttach(parent, ref propertyBufferOffset);
            // Runs after the base attach step. The prototype facet is read only when SetupInstance
            // did not already configure LampData.
            if (!this._lampData.IsInitialized)
            {
                this._SetDesignation(parent.Prototype.GetFacet<Enn_LampNode.Designation>());
            }
        }

        public void _SetDesignation(Enn_LampNode.Designation gn)
        {
            this._lampData.SetupInstance(gn.LightOffMaterial, gn.EmissiveMaterial, gn.EnergyThreshold);
        }

        public sealed override void SettleFlow(EnergyNetworkFlowContext context)
        {
            // The lamp stays unlit when the input and output ports cannot be resolved.
            this._bModelOn = false;
            EnergyNetworkPort output;
            EnergyNetworkPort input;
            if (base.GetOutInPorts(out output, out input))
            {
                this._bModelOn = (input.Power >= (float)this._lampData.EnergyThreshold);
                // For example, threshold 2 and input 5 give output 2 and a lit lamp. Input 2.5
                // with threshold 3 leaves the lamp unlit and clamps the output to 0.
                output.Power = UnityEngine.Mathf.Max(0f, input.Power - (float)this._lampData.EnergyThreshold + this._mod);
            }
            this._lampData.SynchronizeGameObjectState(this.Owner.Script, this._bModelOn, false);
            this._lampData.UpdateEnergyUsedNeeded(this._bModelOn, ref this.EnergyUsed, ref this.EnergyNeeded);
        }

        public sealed override void OnGoAttached()
        {
            base.OnGoAttached();
            this._lampData.OnGoAttached(this.Owner.Script);
        }

        public sealed override void OnFocusChanged(bool focus)
        {
            // Reapplies the last computed state without settling the network again.
            this._lampData.SynchronizeGameObjectState(this.Owner.Script, this._bModelOn, false);
        }

        private const int BinaryFormatVersion = 0;

        private LampData _lampData;

        private bool _bModelOn;

        public class Designation : EntityEnergyNetworkNodeDesignation
        {
            public Designation()
            {
            }

            public sealed override void SetupInstance(Entity target)
            {
                Enn_LampNode module = new Enn_LampNode();
                module._SetDesignation(this);
                target.AddModuleUnchecked(module);
            }

            public int EnergyThreshold;

            public MaterialReference LightOffMaterial;

            public MaterialReference EmissiveMaterial;
        }
    }
}
