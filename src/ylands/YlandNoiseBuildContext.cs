/*
 * Noise build context seeded from the settings' GetIntSeed, keeping those settings in a public
 * field.
 */
using LibNoise;
using UnityEngine;

namespace ylands
{
	public class YlandNoiseBuildContext : NoiseBuildContext
	{
		public readonly YlandSettings Settings;
		public YlandNoiseBuildContext(YlandSettings settings) : base(settings.GetIntSeed())
		{
			Settings = settings;
		}
	}
}
