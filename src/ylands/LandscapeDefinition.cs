/*
 * Data definition for a landscape that stores Shape, Land and Sea as strings. It is serialized by
 * reference under LANDSCAPE_DEFINITION and exposes one translatable string, its name.
 */
using System;
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public class LandscapeDefinition : DataDefinition, ITranslatableDataDefinition
	{
		public const int HillSideID = 2;

		public bool OnlyInExplore;

		public enum TranslatableStringID
		{
			Name = 0
		}

		public string Shape;
		public string Land;
		public string Sea;

		public LandscapeDefinition()
		{
		}

		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
				return MakeReferenceXmlCodec(DataDefinitionType.LANDSCAPE_DEFINITION);

			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}

		public sealed override DataDefinitionType Type => DataDefinitionType.LANDSCAPE_DEFINITION;

		public string NameTr
		{
			get
			{
				// Looks up the translation by the key from GetTranslatableID and falls back to the
				// untranslated Name when the lookup reports failure.
				string translated = g.LangManager.GetBiomeTr(GetTranslatableID((int)TranslatableStringID.Name), out bool trOk);
				return trOk ? translated : Name;
			}
		}

		public int GetTranslatableStringCount() => 1;
		public string GetTranslatableString(int stringID) => Name;
		/// <summary>
		/// Only string 0 exists, so the key ignores stringID.
		/// </summary>
		public string GetTranslatableID(int stringID) => $"Landscape={ID}.Name";
	}
}
