using System;

/// <summary>
/// Which part of a member's value a recursive attribute applies to: the value itself (ToContext), the elements of
/// a collection, the keys or values of a dictionary (Both for keys and values), or a named part of a compound value.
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
	Value = DictionaryValue,
	Values = DictionaryValue,
	Both = DictionaryKey | DictionaryValue,
	PREFAB = 8,
	Entity = 16,
	Prototype = 32,
	BiomeArea = 64,
}
