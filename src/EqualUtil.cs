/*
 * Static equality helpers that return true for the same reference, false when only one side is
 * null, and otherwise compare contents. Memberwise compiles and caches a comparer of public
 * instance fields for each type. The other helpers compare arrays, lists, sets and dictionaries by
 * length or count first, then element by element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

public static class EqualUtil
{
	// http://stackoverflow.com/questions/8813663/equality-comparer-for-structs
	// This does a memberwise equality compare on T and its member fields.
	public static bool Memberwise(object a, object b)
	{
		if (Object.ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		Type type = a.GetType();
		Func<object, object, bool> func;
		// The cache is keyed only on a's runtime type, so each type's comparer is compiled once
		// and reused; b's type is checked inside the compiled lambda.
		if (!ms_Cache.TryGetValue(type, out func))
			ms_Cache[type] = func = MakeEqualsMethod(type);
		return func(a, b);
	}

	//http://www.codeproject.com/Articles/18721/Array-Fast-Compare-with-Binary-Compare
	public static bool Array<T>(T[] a, T[] b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		if (a.Length != b.Length)
			return false;
		// T's default comparer uses IEquatable<T> when T implements it.
		var comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < a.Length; i++)
		{
			if (!comparer.Equals(a[i], b[i]))
				return false;
		}
		return true;
	}

	public static bool Set<T>(HashSet<T> a, HashSet<T> b)
	{
		if (object.ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		if (a.Count != b.Count)
			return false;
		// The counts already match, so finding every element of a in b (using b's comparer) means
		// both sets hold the same members.
		foreach (var t in a)
		{
			if (!b.Contains(t))
				return false;
		}
		return true;
	}


	///this like a.Equals(b), but if it's detected to be an array instance, it will do deep comparision
	public static bool ConsiderArray(object a, object b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;

		if (a.GetType().IsArray)
		{
			// If b is not an array, b as Array is null and the overload below returns false;
			// elements are compared with object.Equals, so nested arrays match only by reference.
			return Array(a as Array, b as Array);
		}
		else
		{
			return a.Equals(b);
		}
	}
	public static bool Array(Array a, Array b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		if (a.Length != b.Length)
			return false;
		for (int i = 0; i < a.Length; i++)
		{
			if (!object.Equals(a.GetValue(i), b.GetValue(i)))
				return false;
		}
		return true;
	}

	public static bool List<T>(List<T> a, List<T> b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		if (a.Count != b.Count)
			return false;
		for (var i = 0; i < a.Count; i++)
		{
			if (!EqualityComparer<T>.Default.Equals(a[i], b[i]))
				return false;
		}
		return true;
	}

	public static bool Dictionary<K, V>(Dictionary<K, V> a, Dictionary<K, V> b)
	{
		if (ReferenceEquals(a, b))
			return true;
		if (a == null || b == null)
			return false;
		// Except compares key/value pairs, so a = {1:"x"} and b = {1:"y"} have equal counts but
		// leave one pair over, giving false.
		return a.Count == b.Count && !a.Except(b).Any();
	}

	private static Func<object, object, bool> MakeEqualsMethod(Type type)
	{
		var x = Expression.Parameter(typeof(object), "x");
		var y = Expression.Parameter(typeof(object), "y");
		var xx = Expression.Convert(x, type);
		var yy = Expression.Convert(y, type);

		// Combine all the field checks
		Expression body = null;
		foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			var fieldCheck = Expression.Equal(Expression.Field(xx, field), Expression.Field(yy, field));
			// The checks are joined with AndAlso, so the lambda stops at the first unequal field.
			body = body == null ? (Expression)fieldCheck : Expression.AndAlso(body, fieldCheck);
		}

		if (body == null)
			body = Expression.Constant(true);

		// When y is not of the type, the result falls back to reference equality, which Memberwise
		// has already found false.
		body = Expression.Condition(Expression.TypeIs(y, type), body, Expression.ReferenceEqual(x, y));

		// Return lambda (from "object x" and "object y" to the body expression)
		return Expression.Lambda<Func<object, object, bool>>(body, x, y).Compile();
	}

	private static Dictionary<Type, Func<object, object, bool>> ms_Cache = new Dictionary<Type, Func<object, object, bool>>();
}
