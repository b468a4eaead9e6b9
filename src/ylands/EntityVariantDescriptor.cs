using System;

namespace ylands
{
	/// <summary>
	/// Which of a prototype's looks an entity has: the index of its world prefab and its colour. Negative values
	/// (Random) ask for a random look.
	/// </summary>
	public struct EntityVariantDescriptor : IEquatable<EntityVariantDescriptor>
	{
		public short _prefabIndex;
		public short _colorVariant;

		public static readonly EntityVariantDescriptor Random = new EntityVariantDescriptor { _prefabIndex = -1, _colorVariant = -1 };

		public EntityVariantDescriptor(int prefabIndex, ETextureColors colors)
		{
			_prefabIndex = (short)prefabIndex;
			_colorVariant = (short)colors;
		}

		public int PrefabIndex
		{
			get { return _prefabIndex; }
		}

		public ETextureColors Colors
		{
			get { return (ETextureColors)_colorVariant; }
		}

		/// <summary> Prefab index and colour packed in one number, the prefab index in the high half. </summary>
		public int Code
		{
			get { return (_prefabIndex << 16) | (ushort)_colorVariant; }
		}

		public bool IsRandom
		{
			get { return _prefabIndex < 0; }
		}

		public bool Equals(EntityVariantDescriptor other)
		{
			return _prefabIndex == other._prefabIndex && _colorVariant == other._colorVariant;
		}

		public override bool Equals(object obj)
		{
			return obj is EntityVariantDescriptor && Equals((EntityVariantDescriptor)obj);
		}

		public override int GetHashCode()
		{
			return Code;
		}

		public static bool operator ==(EntityVariantDescriptor a, EntityVariantDescriptor b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(EntityVariantDescriptor a, EntityVariantDescriptor b)
		{
			return !a.Equals(b);
		}
	}
}
