using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Reading an entity's prototype id from a save. Ids are stored as an int; no id of this
    /// version's entity table has been renumbered, so the id is returned as stored for every
    /// format version.
    /// </summary>
    public static class EntityBinaryExts
    {
        public static AssetID ReadAndUpgradeEntityAssetId(this BinaryDeserializer bu, int formatVersion)
        {
            return new AssetID(bu.ReadInt());
        }
    }
}
