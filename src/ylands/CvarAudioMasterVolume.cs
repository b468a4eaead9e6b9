/*
 * Registers the network-protected master audio volume console variable, default 1.
 */
using UnityEngine;

namespace ylands
{
	public class CvarAudioMasterVolume : CvarBase<float, CvarAudioMasterVolume>
	{
		static CvarAudioMasterVolume()
		{
			Setup("audio.master.volume", 1.0f, networkProtected: true);
		}
	}
}
