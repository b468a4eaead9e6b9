/*
 * Passes power only when exactly one of its two inputs is powered; the output is then the stronger
 * input plus _mod, and otherwise it is zero.
 */
using UnityEngine;

namespace ylands
{
	public class Enn_Xor : InOutEnergyNode
	{
		[EditorDisplayName("Energy Xor")]
		public class Designation : TrivialNetworkNodeDesignation<Enn_Xor>
		{

		}

		private const int BinaryFormatVersion = 0;

		public Enn_Xor()
		{
			// Two inputs, one output and a modifier of -1, so the node consumes one unit of power
			// while passing.
			Initialize(2, 1, -1);
		}

		public override void SettleFlow(EnergyNetworkFlowContext context)
		{
			var inputPort0 = GetInputPort(0);
			var inputPort1 = GetInputPort(1);
			
			var hasPower0 = inputPort0.Power > 0;
			var hasPower1 = inputPort1.Power > 0;
			if ((hasPower0 && !hasPower1) || (!hasPower0 && hasPower1))
			{
				// Example: inputs 0 and 4 give an output of 4 + (-1) = 3 and an EnergyUsed of 1.
				GetOutputPort(0).Power = Mathf.Max(inputPort0.Power, inputPort1.Power) + _mod;
				EnergyUsed = -_mod;
				EnergyNeeded = 0;
			}
			else
			{
				GetOutputPort(0).Power = 0;
				EnergyUsed = 0;
				EnergyNeeded = -_mod;
			}
		}
	}
}
