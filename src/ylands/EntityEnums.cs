using System;
using System.Linq;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Bit 6 is declared before bits 2 to 5 but does not overlap them.
	/// </summary>
	public enum EntityActivationFlags : ushort
	{
		None = 0,

		// Collide with the ground and fade-in
		Fall = 1 << 0,

		// Bounce up - continous use (Collectable)
		Bounce = 1 << 1,

		// Flags for the different motion types (mask)
		Mask_SpawnMotion = Fall | Bounce,

		// Prevent the creature from losing height when resumed
		DoNotElevateInitPosition = 1 << 6,

		// Fade in
		FadeIn = 1 << 2,

		// Contact particle effects
		ContactParticles = 1 << 3,

		// Contact sound
		ContactSound = 1 << 4,

		// Falling arrow - Snap to terrain
		SnapDropPosition = 1 << 5,

		// Flags for contact effect
		Mask_ContactEffect = ContactParticles | ContactSound,

		// Names the callers use from other versions: the spawn motions and effects they stand for
		FallFlag = Fall,
		BounceFlag = Bounce,
		Fade = FadeIn,
		// dropped, thrown, unpacked or placed-to-fall objects fall to the ground
		DropToGround = Fall,
		Gravity = Fall,
		PHYSICS = Fall,
		Dynamic = Fall,
		UNPACKING = Fall,
		Constraints = Fall,
		EquipableCollider = Fall,
		IsSpawnedAsWU = Fall,
		IsOutOfRange = Fall,
		// objects a spawner drops land with contact particles and sound
		Spawner = Mask_ContactEffect
	}

	/// <summary>
	/// Handlers return a bool.
	/// </summary>
	public delegate bool EntityEventHandlerDelegate(string eventName, object eventData, object userdata);
	
	/// <summary>
	/// This enum has no Flags attribute, but its values are single bits.
	/// </summary>
	public enum EntityFlags
	{
		/// <summary>
		/// NotAttackable is the value 1.
		/// </summary>
		NotAttackable = 1 << 0,
        NotInteractable = 1 << 1,

        // NOTE: Bit #2 is unused as isLootable - "Lootable" may be added later
        Unused_Lootable = 1 << 2,

        Dead = 1 << 3,
		CantDie = 1 << 4,
        
        // NOTE: Bit #5 (32) is unused, only reserved - Entity may despawn by itself after timeout elapses
        Unused_DespawnOnTimeout = 1 << 5,

        /// <summary>
        /// Bits 2 and 5 are reserved; new flags should not reuse them.
        /// </summary>
        InGrid = 1 << 6,
		Ragdolled = 1 << 7,
		SimulateFall = 1 << 8,
		Disposed = 1 << 9,
	}

	/// <summary>
	/// Stored as a byte.
	/// </summary>
	public enum EntityLootType : byte
	{
		NONE = 0,
		INSTANCE = 1,
		PROTOTYPE = 2
	}
	
	/// <summary>
	/// Property identifiers for Entity
	/// </summary>
	public enum EntityProperties
	{
		/// <summary>
		/// _BEGIN and HP share the value 0; _COUNT is 2.
		/// </summary>
		_BEGIN = 0,

		/// <summary>
		/// Current entity HP value
		/// </summary>
		HP = 0,

		/// <summary>
		/// Maximum entity HP value
		/// </summary>
		HP_MAX,

		_END,

		_COUNT = _END
	}
	
	public enum EntitySpawnType
	{
		/// <summary>
		/// The values are explicit.
		/// </summary>
		LOOT=0,
		SPAWN_CHAIN=1
	}
} // namespace ylands
