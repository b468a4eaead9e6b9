/*
 * Groups a Priority and BiomeCondition list with weighted biotope choices.
 */
namespace ylands
{
    [DataVersion(0)]
    public class BiotopeRule
    {
        public int Priority;
        public BiomeCondition[] Conditions;
        public BiotopePercentagePair[] Biotopes;
    }
}
