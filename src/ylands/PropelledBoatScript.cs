/*
 * Boat script for a propelled boat. It lowers the swim offset, allows movement once control
 * starts, and uses PropelledBoatControls.
 */
using UnityEngine;

namespace ylands
{
	public class PropelledBoatScript : BoatScript
	{
		protected new void Awake()
		{
			base.Awake();
			base.Motion.SwimYOffset = -0.2f;
		}

		public override void StartControlAnimation(Player player)
		{
			base.StartControlAnimation(player);
			base.Boat.CanMove = true;
		}

		public override void UpdateVehicleControls()
		{
			base.Boat.VehicleControls = new PropelledBoatControls(base.Boat);
		}

		protected override Vector2 SetSailorSpeedValues()
		{
			Vector2 facingRelativeTravelVelocity = base.Boat.FacingRelativeTravelVelocity;
			// Doubles the travel velocity, so (0.5, 0) becomes (1, 0).
			return facingRelativeTravelVelocity * 2f;
		}
	}
}
