/*
 * Port flags pair two type bits with two function bits, so TypeUniversal is 3 and
 * FunctionBitsInOut is 12. EnergySwitch declares a single toggle method.
 */
using UnityEngine;

namespace ylands
{
	[System.Flags]
	public enum EnergyNetworkPortFlags
	{
		None = 0,

		TypeInput = 1 << 0,
		TypeOutput = 1 << 1,
		TypeUniversal = (1 << 0 | 1 << 1),

		FunctionInput = 1 << 2,
		FunctionOutput = 1 << 3,
		FunctionBitsInOut = FunctionInput | FunctionOutput,
	}

	public interface EnergySwitch
	{
		void ToggleSwitch();
	}

}
