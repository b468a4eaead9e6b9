using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// Reflection over the game's own assemblies: attributes, public members, methods marked with an attribute.
/// </summary>
public static class ReflectionUtil
{
	static Assembly[] _gameAssemblies;

	/// <summary>
	/// The assemblies that hold the game's code.
	/// </summary>
	public static Assembly[] GameAssemblies
	{
		get
		{
			if (_gameAssemblies == null)
				_gameAssemblies = new[] { typeof(ReflectionUtil).Assembly };
			return _gameAssemblies;
		}
	}

	public static void ForEachLoadedType(Action<Type> action)
	{
		foreach (var assembly in GameAssemblies)
			foreach (var type in assembly.GetTypes())
				action(type);
	}

	/// <summary>
	/// The assembly's types that load; one whose dependency is missing is left out instead of failing the whole scan.
	/// </summary>
	public static Type[] GetLoadableTypes(this Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			return e.Types.Where(t => t != null).ToArray();
		}
	}

	public static T GetAttribute<T>(this MemberInfo member, bool ignoreBaseClass = false) where T : Attribute
	{
		var attributes = member.GetCustomAttributes(typeof(T), !ignoreBaseClass);
		return attributes.Length > 0 ? (T)attributes[0] : null;
	}

	public static T[] GetAttributes<T>(this MemberInfo member, bool inherit = true) where T : Attribute
	{
		return member.GetCustomAttributes(typeof(T), inherit).Cast<T>().ToArray();
	}

	public static bool HasAttribute<T>(this MemberInfo member, bool inherit = true) where T : Attribute
	{
		return member.IsDefined(typeof(T), inherit);
	}

	public static ConstructorInfo GetEmptyArgumentConstructor(this Type type)
	{
		return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
	}

	public static FieldInfo[] GetPublicFields(Type type)
	{
		return type.GetFields(BindingFlags.Instance | BindingFlags.Public);
	}

	/// <summary>
	/// Every instance field, public or not, of the type and its base classes.
	/// </summary>
	public static FieldInfo[] GetAllFields(this Type type)
	{
		var fields = new List<FieldInfo>();
		for (; type != null; type = type.BaseType)
			fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
		return fields.ToArray();
	}

	/// <summary>
	/// Public instance fields and properties.
	/// </summary>
	public static MemberInfo[] GetPublicMembers(Type type)
	{
		return type.GetMembers(BindingFlags.Instance | BindingFlags.Public)
			.Where(x => x is FieldInfo || x is PropertyInfo)
			.ToArray();
	}

	/// <summary>
	/// Sorts members in the order their class declares them, base class members first.
	/// </summary>
	public static void SortByDeclarationOrder<T>(this T[] members) where T : MemberInfo
	{
		Array.Sort(members, (a, b) =>
		{
			int da = Depth(a.DeclaringType), db = Depth(b.DeclaringType);
			if (da != db)
				return da.CompareTo(db);
			return a.MetadataToken.CompareTo(b.MetadataToken);
		});
	}

	static int Depth(Type type)
	{
		int depth = 0;
		for (; type != null; type = type.BaseType)
			depth++;
		return depth;
	}

	/// <summary>
	/// The methods of type carrying attributeType whose return and parameter types match, each with its attribute.
	/// A null name matches every name.
	/// </summary>
	public static List<Tuple<MethodInfo, Attribute>> ListMethods(Type type, bool staticOnly, string name, Type attributeType, Type returnType, Type[] parameterTypes)
	{
		var result = new List<Tuple<MethodInfo, Attribute>>();
		var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		if (!staticOnly)
			flags |= BindingFlags.Instance;
		foreach (var method in type.GetMethods(flags))
		{
			if (name != null && method.Name != name)
				continue;
			if (!method.HasSignature(returnType, parameterTypes))
				continue;
			var attributes = method.GetCustomAttributes(attributeType, false);
			if (attributes.Length > 0)
				result.Add(Tuple.Create(method, (Attribute)attributes[0]));
		}
		return result;
	}

	/// <summary>
	/// True when the method returns returnType and takes exactly parameterTypes, in order (by-ref-ness included).
	/// </summary>
	public static bool HasSignature(this MethodInfo method, Type returnType, Type[] parameterTypes)
	{
		if (method.ReturnType != returnType)
			return false;
		var parameters = method.GetParameters();
		if (parameters.Length != parameterTypes.Length)
			return false;
		for (int i = 0; i < parameters.Length; i++)
			if (parameters[i].ParameterType != parameterTypes[i])
				return false;
		return true;
	}

	/// <summary>
	/// A formatter that prints an object's type and the given members under the given names.
	/// </summary>
	public static Func<T, string> CompileToStringImplementationSlow<T>(this Type type, IEnumerable<Tuple<MemberInfo, string>> members)
	{
		var list = members.ToArray();
		return obj =>
		{
			var sb = new StringBuilder(type.Name);
			sb.Append(" {");
			for (int i = 0; i < list.Length; i++)
			{
				var member = list[i]._1;
				object value = member is PropertyInfo ? ((PropertyInfo)member).GetValue(obj, null) : ((FieldInfo)member).GetValue(obj);
				sb.Append(i == 0 ? " " : ", ").Append(list[i]._2).Append(": ").Append(value);
			}
			return sb.Append(" }").ToString();
		};
	}
}
