/*
 * At type initialization, builds a table of every concrete IBinarySerializable type in this
 * assembly with the value of its static BinaryFormatVersion field, sorted by full name. It also
 * builds a reverse map from each type to its index in that table. WriteModuleMap and ReadModuleMap
 * store and load such tables as a count followed by name and version pairs, and reading resolves
 * names through a legacy map before trying Type.GetType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public struct SerializedTypeInfo
	{
		public Type Type;
		public int BinaryFormatVersion;

		public static readonly SerializedTypeInfo[] CurrentRuntimeTypes;
		public static readonly Dictionary<Type, int> CurrentRuntimeTypes_TypeToCode;
		// This map is used when deserializing old binary formats which serialized the type name
		public static readonly Dictionary<string, Type> LegacyTypeMap = new Dictionary<string, Type>();

		static SerializedTypeInfo()
		{
			// Gather all IBinarySerializable classes
			List<SerializedTypeInfo> typeInfos = new List<SerializedTypeInfo>();
			Type serializableIface = typeof(IBinarySerializable);
			Assembly assetsAssembly = typeof(SerializedTypeInfo).Assembly;
			foreach (Type t in assetsAssembly.GetTypes())
			{
				if (!t.IsAbstract && serializableIface.IsAssignableFrom(t))
				{
					typeInfos.Add(new SerializedTypeInfo() { Type = t, BinaryFormatVersion = 0 });
				}
			}
			// All IBinarySerializable must have a BinaryFormatVersion field
			for (int i = 0; i < typeInfos.Count;)
			{
				// DeclaredOnly means an inherited field does not count. The field may be public or
				// non-public but must be static and of type int.
				FieldInfo fi = typeInfos[i].Type.GetField("BinaryFormatVersion", BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				if (fi == null || fi.FieldType != typeof(int))
				{
					Debug.LogErrorFormat("IBinarySerializable class '{0}' must have a public static BinaryFormatVersion int field", typeInfos[i].Type.Name);
					// Here i is not advanced, so whatever now sits at index i is checked on the
					// next pass.
					typeInfos.RemoveAtViaEndSwap(i);
				}
				else
				{
					typeInfos[i] = new SerializedTypeInfo
					{
						BinaryFormatVersion = (int)fi.GetValue(null),
						Type = typeInfos[i].Type
					};
					++i;
				}
			}
			// Sorting by full name makes the indices independent of the order GetTypes returns.
			typeInfos.SortBy(x => x.Type.FullName);
			CurrentRuntimeTypes = typeInfos.ToArray();
			CurrentRuntimeTypes_TypeToCode = new Dictionary<Type, int>();
			for (int i = 0; i < CurrentRuntimeTypes.Length; ++i)
			{
				if (CurrentRuntimeTypes[i].Type != null)
				{
					// A type's code is its position in the sorted array; for example, the third
					// type alphabetically gets code 2.
					CurrentRuntimeTypes_TypeToCode[CurrentRuntimeTypes[i].Type] = i;
				}
			}
		}

		/// <summary>
		/// Each entry is written as the full type name and then the version, the order
		/// ReadModuleMap reads.
		/// </summary>
		public static void WriteModuleMap(SerializedTypeInfo[] array, BinarySerializer bs)
		{
			int count = array.Length;
			bs.Write(count);
			foreach (var sti in array)
			{
				bs.Write(sti.Type.FullName);
				bs.Write(sti.BinaryFormatVersion);
			}
		}

		public static SerializedTypeInfo[] ReadModuleMap(BinaryDeserializer ds, Dictionary<string, Type> typenameMap)
		{
			int count = ds.ReadInt();
			var arr = new SerializedTypeInfo[count];
			for (int i = 0; i < count; ++i)
			{
				string typeName = ds.ReadString();
				// A name found in the map takes priority. A name that neither the map nor
				// Type.GetType resolves leaves Type null, because Type.GetType returns null on
				// failure.
				if (!typenameMap.TryGetValue(typeName, out arr[i].Type))
				{
					arr[i].Type = Type.GetType(typeName);
				}
				arr[i].BinaryFormatVersion = ds.ReadInt();
			}
			return arr;
		}

		public static SerializedTypeInfo[] ReadModuleMap(BinaryDeserializer ds)
		{
			return ReadModuleMap(ds, LegacyTypeMap);
		}
	}
}
