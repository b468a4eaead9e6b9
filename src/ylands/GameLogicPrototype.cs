/*
 * Data definition of type GAME_LOGIC holding a class name and a GUI prefab, with its name as its
 * only translatable string. NameTr looks the name up under the ID "GameLogic=<ID>.Name" and falls
 * back to the untranslated Name when no entry is found.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	[DataVersion(0)]
	public class GameLogicPrototype : DataDefinition, ITranslatableDataDefinition
	{
		public string ClassName;

		public PrefabReference GuiPrefab;

		/// <summary>
		/// References to this definition use a GAME_LOGIC reference codec; any other binding
		/// attribute throws.
		/// </summary>
		protected static XmlCodec GetCustomXmlCodec( SerializationBindingAttribute pa )
		{
			if (pa is SerializeAsReferenceAttribute)
			{
				return MakeReferenceXmlCodec( DataDefinitionType.GAME_LOGIC );
			}
			throw new Exception( "no codec for binding of type " + pa.GetType() );
		}


		public override sealed DataDefinitionType Type
		{
			get { return DataDefinitionType.GAME_LOGIC; }
		}


		public override string GetNameTr()
		{
			return NameTr;
		}

		public string NameTr
		{
			get
			{
				bool found;
				string tr = g.LangManager.GetScriptTr(GetTranslatableID((int) TranslatableStringID.Name), out found);
				return found ? tr : Name;
			}
		}

		public enum TranslatableStringID
		{
			Name,
		}

		public int GetTranslatableStringCount()
		{
			return 1;
		}

		/// <summary>
		/// stringID is ignored because Name is the only string.
		/// </summary>
		public string GetTranslatableString(int stringID)
		{
			return Name;
		}

		public string GetTranslatableID(int stringID)
		{
			return "GameLogic=" + ID + ".Name";
		}
	}
}
