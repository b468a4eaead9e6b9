using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Script of a boat's object, the base of the sail boat, the propelled boat and the ship: it
	/// drives the sailor's animation from the boat's motion and gives the hooks through which the
	/// boat tells its object about damage, missing parts and what is stored on deck.
	/// </summary>
	public class BoatScript : VehicleScript
	{
		/// <summary>
		/// While the boat moves, its hull's water sound plays once per this many seconds.
		/// </summary>
		const float MOVING_SOUND_INTERVAL = 1f;

		/// <summary>
		/// Animates sails, flag and rudder; set up by the boats that have them.
		/// </summary>
		protected BoatAnimation _boatAnimation;

		float _nextMovingSoundTime;

		public Boat Boat
		{
			get { return (Boat) Vehicle; }
		}

		/// <summary>
		/// The sailor leans with the boat's speed; coasting by inertia he stands still.
		/// </summary>
		internal virtual void UpdateSailor(bool inertia = false)
		{
			Player sailor = Boat.ControllingPlayer;
			if (sailor == null)
				return;

			Vector2 speed = inertia ? Vector2.zero : SetSailorSpeedValues();
			sailor.Script.Animations.SetFloatParam(AnimatorNameHash.DirHorizontal, speed.x);
			sailor.Script.Animations.SetFloatParam(AnimatorNameHash.DirVertical, speed.y);
		}

		/// <summary>
		/// The sailor's animation speeds: sideways in x, forward in y.
		/// </summary>
		protected virtual Vector2 SetSailorSpeedValues()
		{
			return Boat.FacingRelativeTravelVelocity;
		}

		/// <summary>
		/// The sound of the voxel the boat is in (the water's, afloat) while it moves.
		/// </summary>
		protected void HandleSounds()
		{
			if (!Motion.bMoving || Time.time < _nextMovingSoundTime)
				return;
			_nextMovingSoundTime = Time.time + MOVING_SOUND_INTERVAL;
			CUnitSounds sounds = GetComponent<CUnitSounds>();
			if (sounds != null)
				sounds.PlayStepSound();
		}

		/// <summary>
		/// Keeps the type of the voxel at the boat's origin: fluid afloat, opaque when aground.
		/// </summary>
		protected void UpdateCurrentVoxel()
		{
			m_CurrentVoxelType = TerrainUtil.GetVoxelType(Boat.World.Engine, transform.position);
		}

		/// <summary>
		/// Called when the boat's HP changes; boats with damage models show them.
		/// </summary>
		internal virtual void UpdateHealth()
		{
		}

		/// <summary>
		/// Called when someone tries to sail a boat that lacks parts.
		/// </summary>
		internal virtual void NotifyAboutMissingParts()
		{
		}

		public virtual void OnEntityStored(Entity entity)
		{
		}

		public virtual void RemoveEntityFromSurface(Entity entity)
		{
		}

		public virtual void RecalculateObjectsOnSurface()
		{
		}
	}
}
