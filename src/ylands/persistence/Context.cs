/*
 * Holds the state for one deserialization run: a type-name map, the collected warnings and errors,
 * a graph of value holders, the root object and a data-definition provider. MapToRuntimeType drops
 * any assembly qualification after the first comma, then tries the map, then Type.GetType, then
 * every loaded assembly. It caches each result in the map, null misses included.
 * PrintAndClearMessages logs all errors as one Unity error entry and then empties both lists, so
 * warnings are discarded without being printed.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.Diagnostics;

namespace ylands.persistence
{
	public class Context
	{
		public readonly Dictionary<string, Type> TypeMap;
		public List<string> Warnings = new List<string>();
		public List<string> Errors = new List<string>();
		public readonly List<ValueHolder> Graph = new List<ValueHolder>();
		public object RootObject;
		public readonly IDataDefinitionProvider DB;

		public Context(IDataDefinitionProvider db, Dictionary<string, Type> typeMap = null)
		{
			DB = db;
			// If no map is given, the shared AlternateTypeNamesAttribute map is used, so the
			// caching in MapToRuntimeType writes into that shared dictionary.
			TypeMap = typeMap ?? AlternateTypeNamesAttribute.AlternateNameToType;
		}

		public void LogWarning(string fmt, params object[] pars)
		{
			Warnings.Add(fmt.Fmt(pars));
		}

		public void LogError(string fmt, params object[] pars)
		{
			Errors.Add(fmt.Fmt(pars));
		}

		public void PrintAndClearMessages()
		{
			StringBuilder sb = null;
			if (Errors.Count > 0)
			{
				if (sb == null) sb = new System.Text.StringBuilder();
				else sb.Length = 0;

				sb.AppendLine("Xml Deserialization:");
				for (int i = 0; i < Errors.Count; i++)
					sb.AppendLine(Errors[i]);

				UnityEngine.Debug.LogError(sb.ToString());
			}

			ClearMessages();
		}

		public void ClearMessages()
		{
			Warnings.Clear();
			Errors.Clear();
		}

		public Type MapToRuntimeType(string typeString)
		{
			int trunc = typeString.IndexOf(',');
			if (trunc >= 0)
				typeString = typeString.Substring(0, trunc);

			Type type;

			if (!TypeMap.TryGetValue(typeString, out type))
			{
				//search like there's no tomorrow...
				type = Type.GetType(typeString);
				if (type == null) 
				{
					var list = AppDomain.CurrentDomain.GetAssemblies();
					for (int i = 0; i < list.Length; i++)
					{
						type = list[i].GetType(typeString, false, false);
						if (type != null)
							break;
					}
				}

				TypeMap[typeString] = type; //do this so as to remember the fail states
			}
			return type;
		}
	}
}
