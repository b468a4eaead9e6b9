/*
 * Reflection helpers that decide how fields are persisted. RequiresDynamicHandling returns true
 * for object and for reference types that are not sealed, arrays, Dictionary or HashSet
 * constructions, and not marked HandleAsSealed. A field marked HandleAsSealed returns false
 * whatever its type. GetAutoSerializedFields picks a type's persisted fields and caches them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using DBG = UnityEngine.Debug;
using System.Linq;

namespace ylands.persistence
{
	public static class PersistenceUtil
	{
		public static bool RequiresDynamicHandling(Type type)
		{
			if (type == typeof(object))
				return true;

			if (
				type.IsPrimitive ||
				type.IsValueType ||
				type.IsSealed ||
				type.IsArray ||
				(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<, >)) ||
				(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.HashSet<>)) ||
				type.IsDefined(typeof(HandleAsSealedAttribute), false)
			)
				return false;

			return true;
		}

		public static bool RequiresDynamicHandling(FieldInfo field)
		{
			if (field.HasAttribute<HandleAsSealedAttribute>(inherit: false))
				return false;
			return RequiresDynamicHandling(field.FieldType);
		}

		public static FieldInfo[] GetAutoSerializedFields(Type type)
		{
			FieldInfo[] result;
			if (ms_Cache.TryGetValue(type, out result))
				return result;

			// Public fields are kept unless marked NoAutoSerialize, and non-public fields only if
			// they carry AutoSerialize or a SerializationBinding. For example, a private field
			// with no attribute is dropped.
			ms_Cache[type] = result = type.GetAllFields().Where(x =>
				x.IsPublic && !x.HasAttribute<NoAutoSerializeAttribute>(inherit: false)
				||
				!x.IsPublic && (
					x.HasAttribute<AutoSerializeAttribute>(inherit: false)
					||
					x.HasAttribute<SerializationBindingAttribute>(inherit: false)
				)
			).ToArray();

			result.SortByDeclarationOrder();
			return result;
		}

		/// <summary>
		/// The first call for a type computes and sorts the array; later calls return that same
		/// array instance.
		/// </summary>
		static Dictionary<Type, FieldInfo[]> ms_Cache = new Dictionary<Type, FieldInfo[]>();
	}
}
