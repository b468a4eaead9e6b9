using System;
using ylands.legacy;

namespace ylands
{
	/// <summary>
	/// A prototype with one of its looks: what a catalog entry or a loadout slot names. Eight bytes, so that it can
	/// share its storage with an instance uid (YItemReference).
	/// </summary>
	public struct EntityVariantId : IEquatable<EntityVariantId>
	{
		public AssetID PrototypeId;
		public EntityVariantDescriptor Variant;

		public EntityVariantId(AssetID prototypeId, EntityVariantDescriptor variant)
		{
			PrototypeId = prototypeId;
			Variant = variant;
		}

		/// <summary>
		/// Reads the 32-bit catalog id that formats before 32 stored: the prototype id in the low 16 bits, then the
		/// prefab index and the colour in a byte each. The id is brought up to date from the file's format.
		/// </summary>
		public static EntityVariantId ReadFromLegacyCatalogId(uint data, int formatVersion)
		{
			var id = new AssetID((int)(data & 0xFFFF));
			id = formatVersion < 26 ? LegacyAssetIdMap.UpgradePre26LegacyItemId(id) : LegacyAssetIdMap.UpgradeEntityId(id, formatVersion);
			var variant = new EntityVariantDescriptor((int)((data >> 16) & 0xFF), (ETextureColors)((data >> 24) & 0xFF));
			return new EntityVariantId(id, variant);
		}

		public bool Equals(EntityVariantId other)
		{
			return PrototypeId == other.PrototypeId && Variant.Equals(other.Variant);
		}

		public override bool Equals(object obj)
		{
			return obj is EntityVariantId && Equals((EntityVariantId)obj);
		}

		public override int GetHashCode()
		{
			return PrototypeId.GetHashCode() * 397 ^ Variant.GetHashCode();
		}

		public static bool operator ==(EntityVariantId a, EntityVariantId b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(EntityVariantId a, EntityVariantId b)
		{
			return !a.Equals(b);
		}
	}
}
