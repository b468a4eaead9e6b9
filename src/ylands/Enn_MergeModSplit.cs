/*
 * Defines a configurable node that sums all its inputs, applies a fixed loss and splits what
 * remains evenly across its connected outputs. The designation supplies the input count, output
 * count and loss. A node built from the designation, or one attached without it, takes those
 * values through _SetDesignation.
 */
using System.Runtime.CompilerServices;
using ylands.persistence;

namespace ylands
{
    [global::EditorDisplayName("Energy GenericNode")]
    public class EnnDesignation_GenericNode : EntityEnergyNetworkNodeDesignation
    {
        public float PowerLost;
        public int InputCount;
        public int OutputCount;


        public EnnDesignation_GenericNode() : base()
        {
        }

        public sealed override void SetupInstance(Entity newObject)
        {
            Enn_MergeModSplit module = new Enn_MergeModSplit();
            module._SetDesignation(this);
            newObject.AddModuleUnchecked(module);
        }
    }

    public sealed class Enn_MergeModSplit : InOutEnergyNode
    {
        private const int BinaryFormatVersion = 0;

        public EnnDesignation_GenericNode _designation;

        public Enn_MergeModSplit() : base()
        {
        }

        public sealed override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            base.OnAttach(parent, ref propertyBufferOffset);
            // Reads the prototype facet only when SetupInstance did not already set the
            // designation.
            if (this._designation == null)
            {
                this._SetDesignation(parent.Prototype.GetFacet<EnnDesignation_GenericNode>());
            }
        }

        public void _SetDesignation(EnnDesignation_GenericNode gn)
        {
            this._designation = gn;
            // The third argument is the loss, truncated and negated. For example, a PowerLost of
            // 1.5 gives -1.
            this.Initialize(gn.InputCount, gn.OutputCount, -(int)gn.PowerLost);
        }

        public sealed override void SettleFlow(EnergyNetworkFlowContext context)
        {
            float totalPower = 0f;
            for (int i = 0; i < this._nInputs; i++)
            {
                totalPower += this.GetInputPort(i).Power;
            }
            // Clamped at zero. For example, inputs 3 and 2 with _mod at -1 give a total of 4.
            totalPower = UnityEngine.Mathf.Max(0f + totalPower + this._mod, 0f);
            // Energy counts as used only when some power is left after the loss.
            if (totalPower > 0f)
            {
                this.EnergyUsed = -this._mod;
                this.EnergyNeeded = 0f;
            }
            else
            {
                this.EnergyUsed = 0f;
                this.EnergyNeeded = -this._mod;
            }
            int connectedOutputs = 0;
            for (int j = 0; j < this._nOutputs; j++)
            {
                if (this.GetOutputPort(j).IsConnected)
                {
                    connectedOutputs++;
                }
            }
            // For example, 4 units over two connected outputs gives 2 each. With no output
            // connected, the quotient is never stored.
            float powerPerOutput = totalPower / (float)connectedOutputs;
            for (int k = 0; k < this._nOutputs; k++)
            {
                EnergyNetworkPort outputPort = this.GetOutputPort(k);
                if (outputPort.IsConnected)
                {
                    // Unconnected outputs are not written, so they keep their previous power.
                    outputPort.Power = powerPerOutput;
                }
            }
        }
    }
}
