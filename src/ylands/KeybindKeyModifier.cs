using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Keybind key modifiers, currently the gamepad left trigger
	/// </summary>
	public struct KeybindKeyModifier
	{
		public static readonly KeybindKeyModifier[] Modifiers;

		static KeybindKeyModifier()
		{
			// Array order fixes each mask and so each persisted value; reordering changes what
			// saved bindings mean.
			Modifiers = new KeybindKeyModifier[] {
				new KeybindKeyModifier { _abstractKeyCode = (ushort)new AbstractKeyCode(GamepadTrigger.LeftTrigger).AsCode() },
			};

			for(ushort i = 0; i < Modifiers.Length; i++)
			{
				// Each modifier gets its own bit by position, e.g. index 0 gets 1, index 1 gets 2;
				// the ushort holds 16 such bits.
				Modifiers[i]._mask = (ushort)(1 << i);
			}
		}

		private ushort _mask;
		private ushort _abstractKeyCode;

		/// <summary>
		/// The key for this modifier
		/// </summary>
		public AbstractKeyCode KeyCode { get { return new AbstractKeyCode((int)_abstractKeyCode); } }

		/// <summary>
		/// The value under which this modifier is persisted
		/// </summary>
		public int PersistentIndex { get { return _mask; } }

		public int Mask { get { return _mask; } }

		/// <summary>
		/// None keeps the default mask of 0, so it is the only invalid value.
		/// </summary>
		public bool IsValid { get { return _mask != 0; } }

		/// <summary>
		/// Returns the mask of potential modifiers based on keystate implicitly
		/// Only checks against registered modifiers
		/// </summary>
		public static int GetActiveModifierMask()
		{
			int mask = 0;
			for(int i = 0; i < Modifiers.Length; i++)
			{
				if (Modifiers[i].KeyCode.GetState())
					mask |= Modifiers[i].Mask;
			}
			return mask;
		}

		/// <summary>
		/// Returns the KeybindKeyModifier based on the provided KeyCode
		/// </summary>
		public static KeybindKeyModifier FromKeyCode(AbstractKeyCode code)
		{
			for(int i = 0; i < Modifiers.Length; i++)
			{
				if (Modifiers[i]._abstractKeyCode == code.AsCode())
					return Modifiers[i];
			}
			return None;
		}

		/// <summary>
		/// Returns the KeybindKeyModifier for a persisted index
		/// </summary>
		public static KeybindKeyModifier FromPersistentIndex(int index)
		{
			for(int i = 0; i < Modifiers.Length; i++)
			{
				// Persisted values are single masks, so 1 maps to the first modifier; 0 or
				// combined bits give None.
				if (index == 1 << i)
					return Modifiers[i];
			}
			return None;
		}

		public static KeybindKeyModifier None
		{
			get
			{
				return new KeybindKeyModifier();
			}
		}
		public static KeybindKeyModifier LeftTrigger { get { return Modifiers[0]; } }

		public static bool operator ==(KeybindKeyModifier a, KeybindKeyModifier b)
		{
			// Comparing both fields makes None equal a default-constructed modifier.
			return a._abstractKeyCode == b._abstractKeyCode && a._mask == b._mask;
		}
		public static bool operator !=(KeybindKeyModifier a, KeybindKeyModifier b)
		{
			return !(a == b);
		}
		public override bool Equals(object obj)
		{
			return obj is KeybindKeyModifier && this == (KeybindKeyModifier)obj;
		}
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
