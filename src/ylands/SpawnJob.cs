using System.Runtime.InteropServices;
namespace ylands {
	/// <summary>
	/// This represents a job to spawn an entity.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SpawnJob {
		/// <summary>
		/// The entity to spawn.
		/// </summary>
		public Entity Entity;

		/// <summary>
		/// A variable that's sent to the client along with another important data when the entity is initialized on the client.
		/// </summary>
		public uint UserData;

		public EntityActivationFlags Flags;

		public SpawnJobType Type;

		/// <summary>
		/// Returns bool value indicating if the object should start falling at once or if someone controls it.
		/// </summary>
		public bool Fall {
			// Each flag property reads and writes one bit of Flags and leaves the other bits
			// unchanged.
			get { return ((Flags & EntityActivationFlags.FallFlag) != 0); }
			set {
				if (value)
					Flags |= EntityActivationFlags.FallFlag;
				else
					Flags &= ~EntityActivationFlags.FallFlag;
			}
		}

		public bool Bounce {
			get { return ((Flags & EntityActivationFlags.BounceFlag) != 0); }
			set {
				if (value)
					Flags |= EntityActivationFlags.BounceFlag;
				else
					Flags &= ~EntityActivationFlags.BounceFlag;
			}
		}
		public bool DoNotElevateInitPosition {
			get { return ((Flags & EntityActivationFlags.DoNotElevateInitPosition) != 0); }
			set {
				if (value)
					Flags |= EntityActivationFlags.DoNotElevateInitPosition;
				else
					Flags &= ~EntityActivationFlags.DoNotElevateInitPosition;
			}
		}
		public bool FadeIn {
			get { return ((Flags & EntityActivationFlags.FadeIn) != 0); }
			set {
				if (value)
					Flags |= EntityActivationFlags.FadeIn;
				else
					Flags &= ~EntityActivationFlags.FadeIn;
			}
		}

		/// <summary>
		/// Starts with no flags, zero user data and an individual spawn type.
		/// </summary>
		public SpawnJob(Entity instance) {
			Entity = instance;
			Flags = EntityActivationFlags.None;
			UserData = 0;
			Type = SpawnJobType.Individual;
		}

		public override string ToString() {
			return "{0}: [{1}] {2}".Fmt(Type, Entity, UserData);
		}
	}
}
