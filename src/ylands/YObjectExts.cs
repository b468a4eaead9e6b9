/*
 * Extension helpers that fetch an item's YMap, YReplicator or YUltraTerraformer module, returning
 * null for a null item, and that read and write sign post text on an entity.
 */
namespace ylands
{
    public static class YObjectExts
    {
        public static bool IsLootable(Entity target)
        {
            return CmdLootEntity.IsLootable(target);
        }


        public static YMap GetMap(this Item item)
        {
            return item != null ? item.Object.GetModule<YMap>() : null;
        }

        public static YReplicator GetReplicator(this Item item)
        {
            return item != null ? item.Object.GetModule<YReplicator>() : null;
        }

        public static YUltraTerraformer GetUltraTerraformer(this Item item)
        {
            return item != null ? item.Object.GetModule<YUltraTerraformer>() : null;
        }
        
        /// <summary>
        /// Returns an empty string when the entity has no sign module.
        /// </summary>
        public static string GetSignPostText(this Entity entity)
        {
            SignPostModule sign = entity.GetModule<SignPostModule>();
            return sign != null ? sign.Text : string.Empty;
        }

        /// <summary>
        /// Adds a sign module if the entity lacks one, so setting text always succeeds.
        /// </summary>
        public static void SetSignPostText(this Entity entity, string text)
        {
            SignPostModule sign = entity.GetOrAddModule<SignPostModule>();
            sign.Text = text;
        }
    }
}
