using System;
using System.Collections.Generic;

/// <summary>
/// Former names of a type, so that data saved under them still reads back as this type.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class AlternateTypeNamesAttribute : Attribute
{
	public readonly string[] Names;

	public AlternateTypeNamesAttribute(params string[] names)
	{
		Names = names;
	}

	static Dictionary<string, Type> _alternateNameToType;

	/// <summary>
	/// Each former name of the game's types mapped to its type.
	/// </summary>
	public static Dictionary<string, Type> AlternateNameToType
	{
		get
		{
			if (_alternateNameToType == null)
			{
				var map = new Dictionary<string, Type>();
				ReflectionUtil.ForEachLoadedType(type =>
				{
					var attribute = ReflectionUtil.GetAttribute<AlternateTypeNamesAttribute>(type, true);
					if (attribute != null)
						foreach (var name in attribute.Names)
							map[name] = type;
				});
				_alternateNameToType = map;
			}
			return _alternateNameToType;
		}
	}
}
