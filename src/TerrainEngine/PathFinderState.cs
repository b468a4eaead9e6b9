/*
 * Outcome of a path search: failed, succeeded, or still searching.
 */
namespace TerrainEngine
{
	public enum PathFinderState {
		Failed,
		Succeeded,
		Searching
	}

}
