/*
 * Exposes the translatable text of items, entities and spawn chains to the localization system,
 * and looks up translated names with fallbacks. Three private proxies wrap a definition and report
 * how many strings it has, each source string, and the key it is stored under.
 * EnumerateEntityDefinitions yields one proxy per enabled definition. The GetLocalized methods
 * rebuild the same keys through the proxies' static builders and query g.LangManager, so both
 * sides share one key format. Some entity keys come from a lazily loaded text asset that maps
 * asset ids to other keys.
 */
using System.Collections.Generic;
using System.IO;
using Base.Assets;
using UnityEngine;
using ylands;
using ylands.legacy;

public class EntityGlobalization
{
    // Proxy for globalizing spawn chains.
    private class GlobalizedSpawnChainProxy : ITranslatableDataDefinition
    {
        public SpawnChain Chain;

        /// <summary>
        /// One string per link, so string ID n always refers to Chain.Links[n].
        /// </summary>
        public int GetTranslatableStringCount() { return Chain.Links.Length; }

        public string GetTranslatableString(int stringID)
        {
            return Chain.Links[stringID].Prototype.Name;
        }

        /// <summary>
        /// Built from the chain id and the link id; GetLocalizedName(EntityPrototype) rebuilds this
        /// key from an entity's ParentLink.
        /// </summary>
        public static string BuildTranslationKey(AssetID chainId, string linkid)
        {
            return "YSpawnChain=" + chainId + ".name.Links=" + linkid + ".Name";
        }

        public string GetTranslatableID(int stringID)
        {
            return BuildTranslationKey(Chain.ID, Chain.Links[stringID].ID);
        }

        /// <summary>
        /// Falls back to the link prototype's untranslated name when the key has no translation.
        /// </summary>
        public string GetLocalizedLinkName(int index)
        {
            bool ok;
            string result = g.LangManager.GetEntityTr(GetTranslatableID(index), out ok);
            return ok ? result : Chain.Links[index].Prototype.Name;
        }
    }

    // Proxy for globalizing entity prototypes.
    private class GlobalizedEntityPrototype : ITranslatableDataDefinition
    {
        public EntityPrototype Entity;

        public enum TranslatableStringID { Name }

        /// <summary>
        /// Uses the key listed in the ScEntityLocalizationKeys map when the id appears there,
        /// otherwise the EntityPrototype=&lt;id&gt;.Name form.
        /// </summary>
        public static string BuildTranslationKey(AssetID protoId)
        {
            string key;
            if (!GetOldScEntityIdMap().TryGetValue(protoId, out key))
                key = "EntityPrototype=" + protoId + ".Name";
            return key;
        }

        public int GetTranslatableStringCount() { return 1; }

        public string GetTranslatableString(int stringID) { return Entity.Name; }

        public string GetTranslatableID(int stringID)
        {
            return BuildTranslationKey(Entity.ID);
        }
    }

    // Proxy for globalizing item prototypes.
    private class GlobalizedItemPrototype : ITranslatableDataDefinition
    {
        public ItemPrototype Item;

        /// <summary>
        /// These enum values double as the string IDs 0 and 1 passed through the interface.
        /// </summary>
        public enum TranslatableStringID { Name, Description }

        public int GetTranslatableStringCount() { return 2; }

        public string GetTranslatableString(int stringID)
        {
            switch ((TranslatableStringID)stringID)
            {
                case TranslatableStringID.Name:
                    return Item.Name;
                case TranslatableStringID.Description:
                    return Item.Description;
                default:
                    Debug.LogError("Unknown stringID " + stringID);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Keys use the pre-26 item id when the reverse map lists one for this prototype, otherwise
        /// the current id unchanged; an unknown stringID logs an error and yields an empty key.
        /// </summary>
        public static string BuildTranslationKey(int stringID, AssetID prototypeId)
        {
            AssetID oldItemId;
            if (!LegacyAssetIdMap.GetPre26ItemIdReverseMap().TryGetValue(prototypeId, out oldItemId))
                oldItemId = prototypeId;

            switch ((TranslatableStringID)stringID)
            {
                case TranslatableStringID.Name:
                    return "ItemPrototype=" + oldItemId + ".Name";
                case TranslatableStringID.Description:
                    return "ItemPrototype=" + oldItemId + ".Description";
                default:
                    Debug.LogError("Unknown stringID " + stringID);
                    return string.Empty;
            }
        }

        public string GetTranslatableID(int stringID)
        {
            return BuildTranslationKey(stringID, Item.ID);
        }
    }

    /// <summary>
    /// Items are yielded first, then entities, then spawn chains, and each pass skips disabled
    /// definitions.
    /// </summary>
    public static IEnumerable<ITranslatableDataDefinition> EnumerateEntityDefinitions()
    {
        foreach (ItemPrototype item in DataSource.Instance.Items)
        {
            if (item.Disabled)
                continue;
            yield return new GlobalizedItemPrototype { Item = item };
        }

        foreach (EntityPrototype entity in DataSource.Instance.Entities)
        {
            // Entities that belong to a spawn chain are covered by the chain proxy, and those with
            // an ItemPrototype facet by the item proxy, so each text is reported under one key
            // only.
            if (entity.Disabled || entity.ParentLink != null || entity.GetFacet<ItemPrototype>() != null)
                continue;
            yield return new GlobalizedEntityPrototype { Entity = entity };
        }

        foreach (SpawnChain spawnChain in DataSource.Instance.SpawnChains)
        {
            if (spawnChain.Disabled)
                continue;
            yield return new GlobalizedSpawnChainProxy { Chain = spawnChain };
        }
    }

    /// <summary>
    /// Returns the translation, or the prototype's own Name when none is defined.
    /// </summary>
    public static string GetLocalizedName(ItemPrototype proto)
    {
        string result;
        TryGetLocalizedName(proto, out result);
        return result;
    }

    private static bool TryGetLocalizedName(ItemPrototype proto, out string name)
    {
        string key = GlobalizedItemPrototype.BuildTranslationKey((int)GlobalizedItemPrototype.TranslatableStringID.Name, proto.ID);

        bool defined;
        string translatedName = g.LangManager.GetEntityTr(key, out defined);

        name = defined ? translatedName : proto.Name;
        return defined;
    }

    public static string GetLocalizedDescription(ItemPrototype proto)
    {
        string key = GlobalizedItemPrototype.BuildTranslationKey((int)GlobalizedItemPrototype.TranslatableStringID.Description, proto.ID);

        bool defined;
        string translatedDesc = g.LangManager.GetEntityTr(key, out defined);

        return defined ? translatedDesc : proto.Description;
    }

    /// <summary>
    /// Lookup order: a spawn-chain link key when the entity has a ParentLink; otherwise the item
    /// key if an ItemPrototype facet exists and that key is defined, and then the entity key. If
    /// the last lookup is undefined, proto.GetName() is returned instead.
    /// </summary>
    public static string GetLocalizedName(EntityPrototype proto)
    {
        bool defined;
        string name = null;

        if (proto.ParentLink != null)
        {
            string key = GlobalizedSpawnChainProxy.BuildTranslationKey(proto.ParentLink.Chain.ID, proto.ParentLink.ID);
            name = g.LangManager.GetEntityTr(key, out defined);
        }
        else
        {
            ItemPrototype itemProto = proto.GetFacet<ItemPrototype>();
            if (itemProto != null)
            {
                if (TryGetLocalizedName(itemProto, out name))
                    return name;
            }

            string key = GlobalizedEntityPrototype.BuildTranslationKey(proto.ID);
            name = g.LangManager.GetEntityTr(key, out defined);
        }

        if (!defined)
            return proto.GetName();
        return name;
    }

    /// <summary>
    /// Loaded on first use and kept from then on; null means it has not been loaded yet.
    /// </summary>
    private static Dictionary<AssetID, string> _oldScEntityToId;
    private static Dictionary<AssetID, string> GetOldScEntityIdMap()
    {
        if (_oldScEntityToId != null)
            return _oldScEntityToId;

        TextAsset asset = AssetManager.Instance.Load<TextAsset>("Definitions/ScEntityLocalizationKeys");

        using (StringReader reader = new StringReader(asset.text))
        {
            _oldScEntityToId = new Dictionary<AssetID, string>();

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Each line must hold an integer asset id and a key separated by whitespace. A
                // blank or malformed line makes int.Parse or the index throw, and a repeated id
                // keeps the last key.
                string[] kvp = line.Split();
                _oldScEntityToId[new AssetID(int.Parse(kvp[0]))] = kvp[1];
            }
        }
        return _oldScEntityToId;
    }
}
