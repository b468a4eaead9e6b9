/*
 * Groups a destination object, a path of value holders and a debug root context.
 */
namespace ylands
{
	public struct PatchEntry
	{
		public object RootContext_Debug;

		public object Destination;

		public ValueHolder[] Path;
	}
}
