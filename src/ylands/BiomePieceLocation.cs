/*
 * Three location kinds with explicit int values 0, 1 and 2.
 */
namespace ylands
{
	public enum BiomePieceLocation : int
	{
		Land = 0,
		Sea = 1,
		Cave = 2,
	}

}
