/*
 * Turns AnimatorNameHash values into Animator.StringToHash ids once, at class initialization, so
 * the Animator extension overloads pass cached ints instead of hashing strings on each call.
 */
using System;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Animator parameters by AnimatorNameHash: each name is the parameter's name in the animator,
	/// hashed once.
	/// </summary>
	public static class AnimatorExts
	{
		static readonly int[] _hashes = CreateHashes();

		static int[] CreateHashes()
		{
			// The array is indexed by enum value up to _COUNT, so each real parameter must have a
			// value below _COUNT.
			var hashes = new int[(int)AnimatorNameHash._COUNT];
			// By name: _BEGIN shares its value with the first parameter.
			foreach (string name in Enum.GetNames(typeof(AnimatorNameHash)))
			{
				// Underscore names are range markers, and hashing them would replace the real
				// parameter's hash at the shared slot, while _COUNT would fall outside the array.
				if (!name.StartsWith("_"))
					hashes[(int)Enum.Parse(typeof(AnimatorNameHash), name)] = Animator.StringToHash(name);
			}
			return hashes;
		}

		public static int ToInt(this AnimatorNameHash name)
		{
			// This is a plain array lookup, so a value outside 0 to _COUNT minus 1 throws
			// IndexOutOfRangeException.
			return _hashes[(int)name];
		}

		public static void SetBool(this Animator animator, AnimatorNameHash name, bool value)
		{
			animator.SetBool(name.ToInt(), value);
		}

		public static bool GetBool(this Animator animator, AnimatorNameHash name)
		{
			return animator.GetBool(name.ToInt());
		}

		public static void SetFloat(this Animator animator, AnimatorNameHash name, float value)
		{
			animator.SetFloat(name.ToInt(), value);
		}

		public static float GetFloat(this Animator animator, AnimatorNameHash name)
		{
			return animator.GetFloat(name.ToInt());
		}

		public static void SetInteger(this Animator animator, AnimatorNameHash name, int value)
		{
			animator.SetInteger(name.ToInt(), value);
		}

		public static int GetInteger(this Animator animator, AnimatorNameHash name)
		{
			return animator.GetInteger(name.ToInt());
		}

		public static void SetTrigger(this Animator animator, AnimatorNameHash name)
		{
			animator.SetTrigger(name.ToInt());
		}

		public static void ResetTrigger(this Animator animator, AnimatorNameHash name)
		{
			animator.ResetTrigger(name.ToInt());
		}
	}
}
