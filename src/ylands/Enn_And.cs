/*
 * Computes a two-input AND: the output is powered only when every input port carries positive
 * power.
 */
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
	public class Enn_And : InOutEnergyNode
	{
		public Enn_And()
		{
			base.Initialize(2, 1, -1f);
		}


		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			int i = 0;
			while (i < this._nInputs)
			{
				EnergyNetworkPort inputPort = this.GetInputPort(i);
				if (inputPort.Power <= 0f)
				{
					// Any unpowered input cuts the output, and the node then uses nothing while
					// needing -_mod.
					this.EnergyNeeded = -this._mod;
					this.EnergyUsed = 0f;
					this.GetOutputPort(0).Power = 0f;
					return;
				}
				i++;
			}
			this.EnergyNeeded = 0f;
			this.EnergyUsed = -this._mod;
			// Only inputs 0 and 1 are summed. For example, inputs 2 and 3 with _mod at -1 give an
			// output of 4.
			this.GetOutputPort(0).Power = this.GetInputPort(0).Power + this.GetInputPort(1).Power + this._mod;
		}

		private const int BinaryFormatVersion = 0;

		[global::EditorDisplayName("Energy And")]
		public class Designation : TrivialNetworkNodeDesignation<Enn_And>
		{
			public Designation()
			{
			}
		}
	}
}
