/*
 * Mutable triangle record for decimation: Id is its position in the shared triangle list, Index1
 * to Index3 are vertex node positions, and Collapsed marks it replaced.
 */
namespace TerrainEngine
{
	public class TriangleNode
	{
	
		public int Id;
	
		public int Index1;
	
		public int Index2;
	
		public int Index3;

		public bool Collapsed;

		public TriangleNode(int id, int index1, int index2, int index3)
		{
			Id = id;
			Index1 = index1;
			Index2 = index2;
			Index3 = index3;
			Collapsed = false;
		}
	}
}
