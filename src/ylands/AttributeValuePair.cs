/*
 * Pairs a player attribute with an integer amount to add, as data version 0.
 */
namespace ylands
{
	[DataVersion(0)]
	public struct AttributeValuePair
	{
		public PlayerAttribute Attribute;

		public int ValueToAdd;
	}
	
	
} // namespace ylands
