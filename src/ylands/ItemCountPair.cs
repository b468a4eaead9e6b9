using System;

namespace ylands
{
	/// <summary>
	/// An item prototype and how many of it (a recipe's product, a loot or drop entry).
	/// </summary>
	[DataVersion(0)]
	public struct ItemCountPair
	{
		[SerializeAsReference]
		[ReferenceEditor]
		public ItemPrototype Item;

		public int Count;
	}
}
