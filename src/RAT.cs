using System;

/// <summary>
/// Which part of a member's value a recursive attribute applies to: the value itself (ToContext), the elements of
/// a collection (also named after what the elements are: PREFAB, Entity, Prototype, BiomeArea), or the keys or
/// values of a dictionary (Both for keys and values); Value names the values a member holds, an array's elements
/// as well as a dictionary's values.
/// </summary>
[Flags]
public enum RAT
{
	ToContext = 0,
	Element = 1,
	Elements = Element,
	DictionaryKey = 2,
	Key = DictionaryKey,
	Keys = DictionaryKey,
	DictionaryValue = 4,
	Value = Element | DictionaryValue,
	Values = Value,
	Both = DictionaryKey | DictionaryValue,
	PREFAB = Element,
	Entity = Element,
	Prototype = Element,
	BiomeArea = Element,
}
