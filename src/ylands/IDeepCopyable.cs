/*
 * Lets an object return a deep copy of itself, typed as object.
 */
namespace ylands
{
	public interface IDeepCopyable
	{
		object DeepClone();
	}
}
