/*
 * A recipe with example items for its consumed group or class ingredients.
 */
namespace ylands
{
    public struct MinimalCraftInfo
    {
        public Recipe CraftedRecipe;
        public ItemCountPair[] NonDeterminedIngredients;

        public bool IsEmpty => CraftedRecipe == null;
    }
}
