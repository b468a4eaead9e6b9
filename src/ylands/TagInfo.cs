/*
 * Data definition for one tag, with an optional parent tag, an optional prefab and a translatable
 * name.
 */
using ylands.persistence;
using System;
using ylands;
using UnityEngine;

namespace ylands
{
	public sealed class TagInfo : DataDefinition, ITranslatableDataDefinition
	{
		[SerializeAsReference]
		[ReferenceEditor( Optional = true )]
		public TagInfo Parent;
		[OptionalEditor]
		public PrefabReference Prefab;

		[HideInEditor]
		[NoAutoSerialize]
		public Tag Tag;

		public TagInfo()
		{
		}

		public override DataDefinitionType Type
		{
			get { return DataDefinitionType.TAG; }
		}

		private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
			{
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.TAG);
			}

			throw new Exception(string.Format("no codec for binding of type {0}", pa.GetType()));
		}

		public string NameTr
		{
			// Uses the translation found for "Tag={ID}.Name"; with none, it returns the raw name
			// with an underscore in front, for example "_Wood" for the name Wood.
			get { return g.LangManager.GetTagTr(GetTranslatableID((int)TranslatableStringID.Name), out var tr) ? tr : "_" + Name; }
		}

		public enum TranslatableStringID
		{
			Name,
		}

		public int GetTranslatableStringCount()
		{
			// The enum has one member, so the count is 1; the two methods below ignore stringID.
			return Enum.GetNames(typeof(TranslatableStringID)).Length;
		}

		public string GetTranslatableString(int stringID)
		{
			return Name;
		}

		public string GetTranslatableID(int stringID)
		{
			return $"Tag={ID}.Name";
		}
	}
}
