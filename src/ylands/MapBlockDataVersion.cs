namespace ylands
{
    /// <summary>
    /// The version of one block of the explored map that the save has seen.
    /// </summary>
    public struct MapBlockDataVersion
    {
        public int Version;
    }
}
