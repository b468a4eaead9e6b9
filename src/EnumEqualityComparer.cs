/*
 * Builds and caches one equality comparer per enum type from two compiled expression lambdas: one
 * converts a value to int for hashing, the other compares two values as integers. Get<T> casts the
 * untyped result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

public static class EnumEqualityComparer
{
	public static IEqualityComparer<T> Get<T>()
	{
		return (IEqualityComparer<T>)Get(typeof(T));
	}

	public static object Get(Type enumType)
	{
		// Non-enum types are rejected before anything is compiled or cached.
		if (!enumType.IsEnum)
			throw new System.ArgumentException(enumType.Name + "is not enum type");

		object result;

		// Each enum type is compiled only once; later calls return the same object from _cache.
		if (!_cache.TryGetValue(enumType, out result))
		{
			// Create a comparer type, bind parameters and generate code
			Type comparerType = typeof(DelegateEqualityComparer<>).MakeGenericType(enumType);
			object getHC      = CompileEnumGetHashCode(enumType);
			object eq         = CompileEnumEquals(enumType);

			result = Activator.CreateInstance(comparerType, eq, getHC);
			_cache[enumType] = result;
		}

		return result;
	}

	static object CompileEnumGetHashCode(Type enumType)
	{
		var param      = Expression.Parameter(enumType);
		var convert    = Expression.Convert(param, typeof(int));

		var ft = typeof(Func<,>);
		var ftype = ft.MakeGenericType(enumType, typeof(int));
		return Expression.Lambda(ftype, convert, param).Compile();
	}

	static object CompileEnumEquals(Type enumType)
	{
		var param1 = Expression.Parameter(enumType);
		var param2 = Expression.Parameter(enumType);

		// Enums backed by long or ulong compare at full width; smaller types such as byte or short
		// are widened to int, which holds all their values.
		Type intType = Enum.GetUnderlyingType(enumType);
		if (!(intType == typeof(long) || intType == typeof(ulong)))
			intType = typeof(int);

		var op1   = Expression.Convert(param1, intType);
		var op2   = Expression.Convert(param2, intType);
		var equal = Expression.Equal(op1, op2);

		var ft = typeof(Func<,,>);
		var ftype = ft.MakeGenericType(enumType, enumType, typeof(bool));
		return Expression.Lambda(ftype, equal, param1, param2).Compile();
	}

	private static readonly Dictionary<Type, object> _cache = new Dictionary<Type, object>(64);
}
