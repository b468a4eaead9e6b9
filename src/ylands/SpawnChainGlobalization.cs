/*
 * Exposes spawn chains that have a catalog name to the translation tools and looks up their
 * translated catalog names, both under a key built from the chain's ID.
 */
using System.Collections.Generic;

namespace ylands
{
    public static class SpawnChainGlobalization
    {
        /// <summary>
        /// Wraps one chain as a single translatable string; the index argument is ignored because
        /// there is only one string.
        /// </summary>
        class GlobalizedSpawnChainData : ITranslatableDataDefinition
        {
            public SpawnChain Chain;

            public int GetTranslatableStringCount()
            {
                return 1;
            }

            public string GetTranslatableString(int stringID)
            {
                return Chain.CatalogName;
            }

            public string GetTranslatableID(int stringID)
            {
                return MakeCatalogNameKey(Chain);
            }
        }

        public static IEnumerable<ITranslatableDataDefinition> EnumerateDefinitions()
        {
            foreach (SpawnChain sc in g.DB.SpawnChains)
            {
                if (sc.CatalogName != null && sc.CatalogName != string.Empty)
                {
                    yield return new GlobalizedSpawnChainData() { Chain = sc };
                }
            }
        }

        /// <summary>
        /// Returns false only for a null name and true otherwise. A missing translation falls back
        /// to the untranslated name prefixed with an underscore.
        /// </summary>
        public static bool TryGetLocalizedCatalogName(SpawnChain chain, out string name)
        {
            name = null;
            if (chain.CatalogName == null)
            {
                return false;
            }

            bool found;
            name = g.LangManager.GetSpawnChainTranslation(MakeCatalogNameKey(chain), out found);
            name = found ? name : ("_" + chain.CatalogName);
            return true;
        }

        private static string MakeCatalogNameKey(SpawnChain chain)
        {
            // A chain with ID 42 gives the key SpawnChain=42.CatalogName.
            return string.Format("SpawnChain={0}.CatalogName", chain.ID.ToString());
        }
    }
}
