/*
 * Adds objects to a collection one at a time and returns that collection as object.
 */
namespace ylands.persistence
{
	public interface ICollectionAdder
	{
		void Add(object obj);

		object GetCollection();
	}
}
