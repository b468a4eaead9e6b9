using System;
using UnityEngine;

namespace ylands
{
	public abstract class CSystemComponentBase<T> : CSingleton<T>, IOrderlyInitialized where T : CSystemComponentBase<T>
	{
		protected CSystemComponentBase() : base() { }

		/// <summary>
		/// Initialize runs only when this instance becomes the singleton; any other instance leaves
		/// the existing one untouched.
		/// </summary>
		void IOrderlyInitialized.OIAwake()
		{
			// Initialize runs only when SingletonInit reports success for this instance.
			if (SingletonInit(this as T, true, true))
				Initialize();

		}

		void IOrderlyInitialized.OIDestroy()
		{
			// Teardown runs only when SingletonDestroy confirms this instance was released.
			if (SingletonDestroy())
				Teardown();
		}

		// Called when object is removed from Unity hase hierarchy (is destroyed)
		private void OnDestroy()
		{

			// Only if the object being destroyed is currently active singleton
			if (Instance == this)
			{
				(this as IOrderlyInitialized).OIDestroy();
			}
		}

		#region System initialization implementation
		/// <summary>
		/// Perform all initialization of the system at this point.
		/// Because implementation may not use a constructor, all the initialization of fields ignored by the MonoBehavuour must be performed here
		/// </summary>
		protected virtual void Initialize()
		{

		}

		/// <summary>
		/// Perform all tear-down of the system at this point
		/// </summary>
		/// <remarks>
		/// Default decative the enabled property and stops all coroutines
		/// </remarks>
		protected virtual void Teardown()
		{
			// Disabling first stops Update callbacks before coroutines are halted.
			enabled = false;
			StopAllCoroutines();
		}
		#endregion

		#region Object overrides
		//
		// Summary:
		//     Gets the hash code of this object.
		//
		// Returns:
		//     The hash code of this object.
		public sealed override int GetHashCode()
		{
			// Sealed so subclasses cannot change identity semantics that singleton comparisons
			// depend on.
			return base.GetHashCode();
		}
		//
		// Summary:
		//     Returns a string that represents the current object.
		//
		// Returns:
		//     A string that represents the current object.
		public sealed override string ToString()
		{
			// Output looks like "TypeName (hash)", using the sealed hash for identity.
			return string.Format("{0} ({1})", typeof(T).Name, GetHashCode());
		}

		//
		// Summary:
		//     Determines whether the specified object is equal to this one.
		//
		// Parameters:
		//   o:
		//     The object to compare with this object.
		//
		// Returns:
		//     true if the objects are equal; false if they aren't.
		public sealed override bool Equals(object o)
		{
			return base.Equals(o);
		}

		#endregion
	}
}
