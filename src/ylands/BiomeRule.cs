/*
 * Groups a Priority and BiomeCondition list with weighted biome choices.
 */
namespace ylands
{
    [DataVersion(0)]
    public class BiomeRule
    {
        public int Priority;
        public BiomeCondition[] Conditions;
        public BiomePercentagePair[] Biomes;
    }
}
