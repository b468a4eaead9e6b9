namespace TerrainEngine
{
    public static class BlockHelper
    {
        /// <summary>
        /// The offsets of the 26 blocks around a block.
        /// </summary>
        public static readonly VectorI3[] direction = CreateDirections();

        static VectorI3[] CreateDirections()
        {
            var result = new VectorI3[26];
            int i = 0;
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    for (int z = -1; z < 2; z++)
                    {
                        if (x != 0 || y != 0 || z != 0)
                        {
                            result[i++] = new VectorI3(x, y, z);
                        }
                    }
                }
            }
            return result;
        }
    }
}
