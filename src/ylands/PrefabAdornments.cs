using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Stores additional characteristics of prefabs such as colors.
	/// Will not do anything by itself but stores the appropriate settings.
	/// </summary>
	public struct PrefabAdornments // 8 bytes
	: System.IEquatable<PrefabAdornments>
	{
		/// <summary>
		/// An adornment consisting of all defaults.
		/// </summary>
		public static readonly PrefabAdornments Empty = default(PrefabAdornments);

		public PrefabAdornments(ETextureColors color)
		{
			_high = 0;
			// Only the low byte holds the colour. Color and DoAdorn cast through byte, so higher
			// bits of _low are ignored there but still count in Equals.
			_low = (byte)color;
			Enabled = true;
		}

		public bool Enabled
		{
			// Any nonzero _high reads as enabled, while the setter stores only 0 or 1. Empty is
			// therefore disabled.
			get { return _high != 0; }
			set { _high = value ? (uint)1 : (uint)0; }
		}

		/// <summary>
		/// Sets the adornment on the specified prefab if the adornment is Enabled.
		/// </summary>
		/// <param name="go">Prefab GameObject.</param>
		public void AdornIfEnabled(GameObject go)
		{
			if (Enabled) {
				var cos = go.GetComponent<ColorableObjectScript>();
				if(cos) {
					DoAdorn(cos);
				}
				else {
					Debug.LogErrorFormat("trying to adorn {0}, which has no ColorableObjectScript", go.name);
				}
			}
		}

		/// <summary>
		/// Color / texture for the prefab
		/// </summary>
		public ETextureColors Color { get { return (ETextureColors)(byte)_low; } }

		/// <summary>
		/// Sets the adornment on the specified prefab.
		/// </summary>
		public void DoAdorn(ColorableObjectScript cos) {
			// Applies the colour even when Enabled is false.
			cos.ApplyColor((ETextureColors)(byte)_low);
		}
			
		#region GetHashCode / Equals
		public override int GetHashCode()
		{
			// Equal values hash equally; for example, _low 3 and _high 1 give 2.
			return (int)(_low ^ _high);
		}

		public override bool Equals(object obj)
		{
			return obj is PrefabAdornments && Equals((PrefabAdornments)obj);
		}

		public bool Equals(PrefabAdornments other)
		{
			return (_low == other._low) && (_high == other._high);
		}
		#endregion	
		
		public uint _low;
		public uint _high;
	}
}
