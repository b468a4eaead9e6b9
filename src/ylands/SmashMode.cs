/*
 * Smash terraforming mode: it reaches from 0 to 3 units, uses no projector, cannot target air, and
 * releases nothing on dispose.
 */
using Base;

namespace ylands
{
	internal class SmashMode : TerraformingModeContext
	{
		public override float TerraformMinDistance
		{
			get
			{
				return 0f;
			}
		}

		public override float TerraformMaxDistance
		{
			get
			{
				return 3f;
			}
		}

		public override bool IsUsingProjector
		{
			get
			{
				return false;
			}
		}

		public override void Dispose()
		{
		}

		public override bool CanHitAir
		{
			get
			{
				return false;
			}
		}
	}
}
