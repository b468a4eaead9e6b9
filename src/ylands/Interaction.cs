namespace ylands
{
	/// <summary>
	/// An action that an entity offers to a player holding an item of SupportedClass; with no valid
	/// class it is offered for any item.
	/// </summary>
	[DataVersion(0)]
	public struct Interaction
	{
		[SerializeAsReference]
		[ReferenceEditor]
		public YAction Action;

		public Tag SupportedClass;

		public object Payload;

		public ItemActionUseCost Cost;

		public ActionUse ActionUse
		{
			get { return new ActionUse { Prototype = Action, Payload = Payload, Cost = Cost }; }
		}
	}
}
