/*
 * Implements a two-input OR that sums both inputs, subtracts its own loss and clamps the result at
 * zero.
 */
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
	public class Enn_Or : InOutEnergyNode
	{
		public Enn_Or()
		{
			base.Initialize(2, 1, -1f);
		}

		public sealed override void SettleFlow(EnergyNetworkFlowContext context)
		{
			EnergyNetworkPort outputPort = this.GetOutputPort(0);
			outputPort.Power = UnityEngine.Mathf.Max(0f, this.GetInputPort(0).Power + this.GetInputPort(1).Power + this._mod);
			// For example, with _mod at -1, inputs 1 and 0 give 0 and the node still needs 1.
			// Inputs 2 and 0 give 1.
			if (outputPort.Power <= 0f)
			{
				this.EnergyNeeded = -this._mod;
				this.EnergyUsed = 0f;
				return;
			}
			this.EnergyNeeded = 0f;
			this.EnergyUsed = -this._mod;
		}

		[global::EditorDisplayName("Energy Or")]
		public class Designation : TrivialNetworkNodeDesignation<Enn_Or>
		{
			public Designation() : base()
			{
			}
		}

		private const int BinaryFormatVersion = 0;
	}
}
