namespace ylands
{
	/// <summary>
	/// What one use of an action takes from the active item; only the field of Type counts.
	/// </summary>
	[DataVersion(0)]
	public struct ItemActionUseCost
	{
		public ItemActionUseCostType Type;

		public int ConsumeCount;

		public DurabilityLoss DurablityLoss;

		public ChargeLoss ChargeLoss;
	}
}
