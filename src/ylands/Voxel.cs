/*
 * Data definition for one voxel kind, holding terraformer order, hardness, loot, material and
 * colour settings, plus translation hooks for its single translatable string, the name.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands {
[DataVersion(0)]
public class Voxel : DataDefinition
	, ITranslatableDataDefinition
{
	public enum TranslatableStringID
	{
		Name = 0,
	}
	public static readonly AssetID RockId = new AssetID(9); 
	
	public int TerraformerOrder;
	public VoxelTypes VoxelType;
	public int Hardness = 1;
	public ArtCategory ArtCategory;
	public VoxelLoot[] Loot;
	public MaterialReference Material;
	public VoxelColorData ColorData;
	public int ColorBlendingDistance = 4;	
	public bool ObsoleteDoNotShowInTerraformer;

	public const float Size = 0.75f; //One voxel is this big in, world coordinates.

	protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
		if (pa is SerializeAsReferenceAttribute) {
			return MakeReferenceXmlCodec(DataDefinitionType.VOXEL);
		}
		throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
	}
	
	public sealed override DataDefinitionType Type {
		get { return DataDefinitionType.VOXEL; }
	}


	public string NameTr
	{
		get
		{
			bool found;
			string translated = g.LangManager.GetVoxelTr(GetTranslatableID((int)TranslatableStringID.Name), out found);
			// Falls back to the untranslated Name when the language manager finds no entry.
			return found ? translated : Name;
		}
	}

	/// <summary>
	/// Only Name is translatable, so the count is 1 and GetTranslatableString ignores its id.
	/// </summary>
	public int	GetTranslatableStringCount()
	{
		return 1;
	}	


	public string GetTranslatableString(int stringID)
	{
		return Name;
	}

	public string GetTranslatableID(int stringID)
	{
		// The key embeds the definition ID and ignores stringID, matching the single-string count.
		return "Voxel=" + ID + ".Name";
	}
}
}
