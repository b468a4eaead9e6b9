namespace ylands
{
	/// <summary>
	/// An action as an item or a command uses it: the action, its payload and what using it costs
	/// the active item.
	/// </summary>
	[DataVersion(0)]
	public struct ActionUse
	{
		[SerializeAsReference]
		[ReferenceEditor]
		public YAction Prototype;

		public object Payload;

		public ItemActionUseCost Cost;
	}
}
