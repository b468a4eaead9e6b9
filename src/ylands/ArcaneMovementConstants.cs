namespace ylands
{

	public static class ArcaneMovementConstants
	{
		/// <summary>
		/// Speed at which the player character starts to fall
		/// </summary>
		public const float STARTING_FALL_VELOCITY = -4f;

		/// <summary>
		/// Maximum player speed in meters per second
		/// </summary>
		public const float MOVEMENT_SPEED_MAX = 17f / 3.6f; 

		/// <summary>
		/// Minimum player speed in meters per second
		/// </summary>
		public const float MOVEMENT_SPEED_MIN = 2f / 3.6f; 

		/// <summary>
		/// Walking movement speed of the player in meters per second
		/// </summary>
		public const float MOVEMENT_SPEED_WALK_MAX = 7f / 3.6f;

		// used when moving backwards
		public const float MOVEMENT_SPEED_FALL = 2f;
		/// <summary>
		/// These constants are floats; the names do not state their units.
		/// </summary>
		public const float MOVEMENT_FALL_SPEED_TRESHOLD = 10f;

		/// <summary>
		/// Dividing by 3.6 converts km/h to m/s: for example, 15 / 3.6 is about 4.17.
		/// </summary>
		public const float MOVEMENT_SPEED_DELTA = 15f / 3.6f;

		/// <summary>
		/// Jump height ranges from 0.8 to 1.2, matching OBSTACLE_CLIMB_MAX_HEIGHT.
		/// </summary>
		public const float JUMP_HEIGHT_MIN = 0.8f;
		public const float JUMP_HEIGHT_MAX = 1.2f;

		public const float MOVEMENT_DIVING_ELEVATION_SPEED = 1.5f;
		public const float MOVEMENT_DIVING_ELEVATION_FAST_UP_SPEED = 6f;

		public const float OBSTACLE_CLIMB_MAX_HEIGHT = 1.2f;
		public const float SAIL_SPEED = 6.5f;
	}

	
} // namespace ylands
