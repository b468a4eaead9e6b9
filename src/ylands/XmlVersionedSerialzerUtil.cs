namespace ylands
{
    /// <summary>
    /// The name of the definition asset being read right now, so a failing read can say which
    /// asset it came from; null between reads.
    /// </summary>
    public static class XmlVersionedSerialzerUtil
    {
        [System.ThreadStatic]
        public static string CurrentlyDeserializedAssetName;
    }
}
