using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace ylands
{
    public static class Crafting
    {
        /// <summary>
        /// Applies cost associated with crafting.
        /// For example, crafting by consuming materials will remove the materials, crafting with tools
        /// (item ingredients) will damage the tools's durability.
        /// </summary>
        public static void ApplyCraftingCost(List<Component> components, Recipe recipe)
        {
            for (int i = 0; i < components.Count; ++i)
            {
                var component = components[i];
                var ingredient = recipe.Ingredients[component.IngredientIndex];
                switch (ingredient.CraftEffect)
                {
                case Recipe.IngredientCraftEffect.Consume:
                    component.Item.Count -= component.Count;
                    break;
                case Recipe.IngredientCraftEffect.DurabilityLossCustom:
                case Recipe.IngredientCraftEffect.DurabilityLossPreset:
                    component.Item.ApplyDurabilityLoss(ingredient.DurabilityDamage);
                    break;
                default:
                    CDebug.UnhandledCase(ingredient.CraftEffect);
                    break;
                }
            }
        }
        private static Dictionary<Tag, int> _classCountScratch = new Dictionary<Tag, int>(); // class -> count of items of that class
        private static Dictionary<ItemPrototype, int> _itemCountScratch = new Dictionary<ItemPrototype, int>(); // item -> count of that item
        private static Dictionary<CatalogItemGroup, int> _groupCountScratch = new Dictionary<CatalogItemGroup, int>(); // group -> count of that group
        private static List<Tuple<ItemPrototype, int>> _matlistScratch = new List<Tuple<ItemPrototype, int>>();
        private static void ClearScratchpads()
        {
            _classCountScratch.Clear();
            _itemCountScratch.Clear();
            _groupCountScratch.Clear();
            _matlistScratch.Clear();
        }
        private static void FillMaterialList(ItemArrayWrapper materials, List<Tuple<ItemPrototype, int>> matlist)
        {
            for (int i = 0; i < materials.Slots.Length; ++i)
                if (materials[i] != null && !materials[i].IsBroken)
                    matlist.Add(Tuple.Create(materials[i].Prototype, materials[i].Count));
        }
        /// <summary>
        /// For each recipe, counts the number of possible crafts with the materials passed in.
        /// Only recipes with a count greater than 0 are returned.
        /// If you preferably want to use one kind of material or the other then you need to order the materials list yourself.
        /// </summary>
        /// <param name="recipes">List of recipes to evaluate.</param>
        /// <param name="materials">List of item to use as materials for the calculation.</param>
        /// <returns>List of crafting options.</returns>
        public static List<Option> EvaluateRecipes(IEnumerable<Recipe> recipes, ItemArrayWrapper materials, WorkstationModule workstation)
        {
            if (workstation != null)
                recipes = recipes.Where(recipe => recipe.Workstations.Length > 0 &&
                    ArrayUtility.FindIndex(recipe.Workstations, z => z.Workstation == workstation.Model) >= 0);
            // Preparing scratchpads
            ClearScratchpads();
            FillMaterialList(materials, _matlistScratch);
            return recipes.Select(x => EvaluateRecipeInternal(x, _matlistScratch, _itemCountScratch, _classCountScratch, _groupCountScratch, workstation)).ToList();
        }
        /// <summary>
        /// Returns if an item fits/qualifies as an ingredient.
        /// For example, item is from an item group the ingredient wants, ingredient wants it class item class as the item.
        /// </summary>
        public static bool FitsIngredient(Recipe.Ingredient ingredient, ItemPrototype item)
        {
            switch (ingredient.Type)
            {
            case Recipe.IngredientType.ITEM_GROUP:
                return ArrayUtility.FindIndexReferenceEquals(ingredient.Group.ItemMembers, item) >= 0;

            case Recipe.IngredientType.ITEM_PROTOTYPE:
                return ingredient.Item == item;

            case Recipe.IngredientType.OBJECT_CLASS:
                return item.Class.Contains(ingredient.Class);

            default:
                CDebug.UnhandledCase(ingredient.Type);
                return false;
            }
        }
        /// <summary>
        /// Counts the number of possible crafts with the materials passed in.
        /// If you preferably want to use one kind of material or the other then you need to order the materials list yourself.
        /// </summary>
        /// <param name="recipe">Recipe to evaluate.</param>
        /// <param name="materials">List of item to use as materials for the calculation.</param>
        /// <returns>Crafting option.</returns>
        public static Option EvaluateRecipe(Recipe recipe, ItemArrayWrapper materials, WorkstationModule wsModule)
        {
            // Preparing scratchpads
            ClearScratchpads();
            FillMaterialList(materials, _matlistScratch);
            return EvaluateRecipeInternal(recipe, _matlistScratch, _itemCountScratch, _classCountScratch, _groupCountScratch, wsModule);
        }
        /// <summary>
        /// Counts the number of possible crafts with the materials passed in.
        /// If you preferably want to use one kind of material or the other then you need to order the materials list yourself.
        /// </summary>
        private static Option EvaluateRecipeInternal(Recipe recipe, List<Tuple<ItemPrototype, int>> matlist,
            Dictionary<ItemPrototype, int> countPerItem, Dictionary<Tag, int> countPerClass, Dictionary<CatalogItemGroup, int> countPerGroup,
            WorkstationModule workstation)
        {
            var r = new Option();
            r.Recipe = recipe;
            r.IsWorkstationSatisfied = WorkstationModule.SatisfiesRecipe(workstation, recipe);
            r.Count = int.MaxValue;
            IntScratchpad.Clear();
            countPerItem.Clear();
            countPerClass.Clear();
            countPerGroup.Clear();
            var itemProduct = recipe.ItemProduct.Item;
            for (int i = 0; i < recipe.Ingredients.Length; ++i)
            {
                var ingredient = recipe.Ingredients[i];
                int currentMatCount = 0;
                switch (ingredient.Type)
                {
                case Recipe.IngredientType.OBJECT_CLASS:
                    if (!countPerClass.TryGetValue(ingredient.Class, out currentMatCount))
                        countPerClass[ingredient.Class] = currentMatCount = matlist.Select(x => x.first.Class.Contains(ingredient.Class) && x._1 != itemProduct ? x.second : 0).Sum();
                    break;
                case Recipe.IngredientType.ITEM_PROTOTYPE:
                    if (!countPerItem.TryGetValue(ingredient.Item, out currentMatCount))
                        countPerItem[ingredient.Item] = currentMatCount = matlist.Select(x => x.first == ingredient.Item && x._1 != itemProduct ? x.second : 0).Sum();
                    break;
                case Recipe.IngredientType.ITEM_GROUP:
                    if (!countPerGroup.TryGetValue(ingredient.Group, out currentMatCount))
                    {
                        var members = ingredient.Group.ItemMembers;
                        for (int j = 0, jend = matlist.Count; j < jend; j++)
                        {
                            if (Array.IndexOf(members, matlist[j]._1) >= 0)
                                if (matlist[j]._1 != itemProduct)
                                    currentMatCount += matlist[j]._2;
                        }
                        countPerGroup[ingredient.Group] = currentMatCount;
                    }
                    break;
                }
                IntScratchpad.Add(currentMatCount);
                // How many of the item do we have in our inventory relative to how many we need to make one of this item?
                int numPossible;
                if (ingredient.Consumed)
                    numPossible = currentMatCount / ingredient.Count;
                else
                    numPossible = currentMatCount >= ingredient.Count ? int.MaxValue : 0;
                r.Count = Math.Min(r.Count, numPossible);
            }
            r.ComponentCounts = IntScratchpad.ToArray();
            return r;
        }
        public class Option
        {
            public Recipe Recipe;
            /// <summary>
            /// How many times can this recipe be crafted with the selected items?
            /// </summary>
            public int Count;
            /// <summary>
            /// Provides a mapping for each ingredient and how many of that ingredient that was found in the selection of materials.
            /// </summary>
            public int[] ComponentCounts;

            public bool IsWorkstationSatisfied;
            /// <summary>
            /// Is the option complete? (ready for crafting)
            /// </summary>
            public bool IsCraftable
            {
                get { return Count > 0 && IsWorkstationSatisfied; }
            }

            /// <summary>
            /// Check if the ingredient at index has enough resources for crafting.
            /// </summary>
            public bool IsIngredientSatisfied(int ingredientIdx)
            {
                return ComponentCounts[ingredientIdx] >= Recipe.Ingredients[ingredientIdx].Count;
            }

            public override string ToString()
            {
                return string.Format("{0} {1}", Recipe.Name, Count);
            }
        }
        private static readonly List<int> IntScratchpad = new List<int>();
        public struct Component
        {
            public int IngredientIndex;
            public Item Item;
            public int Count;
        }
        /// <summary>
        /// Auto-select needed materials from materials available in players inventory so that the recipe could be crafted.
        /// </summary>
        /// <param name="recipe"></param>
        /// <param name="materials"></param>
        /// <returns>
        /// False if not enough materials available to select.
        /// True otherwise, actual item refencred and how many to use stored into components parameter.
        /// </returns>
        public static bool AutoselectMaterial(Recipe recipe, ItemArrayWrapper materials, List<Component> components)
        {
            var matlist = materials.AllItems
                .Where(x => !x.IsBroken)
                .Select(x => Tuple.Create(x.Prototype, x.Count, x)).ToList();
            var candidateLst = new List<Tuple<ItemPrototype, int, Item>>();
            // Determine if a quorum is met and exit prematurely if not.
            for (int i = 0; i < recipe.Ingredients.Length; ++i)
            {
                var ingredient = recipe.Ingredients[i];
                int amount = ingredient.Count;
                candidateLst.Clear();
                switch (ingredient.Type)
                {
                case Recipe.IngredientType.ITEM_PROTOTYPE:
                    {
                        for (int j = 0; j < matlist.Count; ++j)
                            if (matlist[j]._1 == ingredient.Item)
                                candidateLst.Add(matlist[j]);
                    }
                    break;
                case Recipe.IngredientType.ITEM_GROUP:
                    {
                        var members = ingredient.Group.ItemMembers;
                        for (int j = 0; j < matlist.Count; ++j)
                            if (ArrayUtility.FindIndexReferenceEquals(members, matlist[j]._1) >= 0)
                                candidateLst.Add(matlist[j]);
                    }
                    break;
                case Recipe.IngredientType.OBJECT_CLASS:
                    {
                        for (int j = 0; j < matlist.Count; ++j)
                            if (matlist[j]._1.Class.Contains(ingredient.Class))
                                candidateLst.Add(matlist[j]);
                    }
                    break;
                }
                // Go over the candidates and try to eat them in order unless you've completed the amount required
                for (int j = 0; j < candidateLst.Count && amount > 0; ++j)
                {
                    var entry = candidateLst[j];
                    // We try to take as much of the stack at candidate[j] as possible for particular ingredient, 
                    int take = Math.Min(amount, entry._2);
                    // If ingredient does not affects the material, then we need to double check, because in case of
                    // repartition accross the differend material sources we may overuse the consumption.
                    if (ingredient.Consumed)
                        entry._2 -= take;
                    components.Add(new Component { IngredientIndex = i, Item = entry._3, Count = take });
                    int index = matlist.FindIndex(x => x._3 == entry._3);
                    // The entire stack was used, so we remove it from our list.
                    if (entry._2 == 0)
                        matlist.RemoveAtViaEndSwap(index);
                    else
                        matlist[index] = entry;
                    // How much we still need to gather to complete the ingredient
                    amount -= take;
                }
                // Ingredient was not qualfied.
                if (amount > 0)
                    return false;
            }
            return true;
        }

        private static Dictionary<EntityPrototype, Recipe> _entityRecipes = new Dictionary<EntityPrototype, Recipe>();
        public static Recipe GetRecipeFor(EntityPrototype proto)
        {
            Recipe r;
            if (!_entityRecipes.TryGetValue(proto, out r))
                _entityRecipes[proto] = r = g.DB.Recipes.FirstOrDefault(x => x.EntityProduct != null && x.EntityProduct == proto);
            return r;
        }
        private static Dictionary<Recipe, MinimalCraftInfo> _defaultInfos = new Dictionary<Recipe, MinimalCraftInfo>();
        public static MinimalCraftInfo GetDefaultMinimalCraftInfo(Recipe recipe)
        {
            MinimalCraftInfo info;
            if (!_defaultInfos.TryGetValue(recipe, out info))
            {
                var nonDeterminedIngredients = new List<ItemCountPair>();
                foreach (var ingredient in recipe.Ingredients)
                {
                    if (!ingredient.Consumed)
                        continue;
                    ItemPrototype proto = null;
                    switch (ingredient.Type)
                    {
                    case Recipe.IngredientType.ITEM_PROTOTYPE:
                        proto = null;
                        break;
                    case Recipe.IngredientType.ITEM_GROUP:
                        proto = ingredient.Group.ItemMembers.Length > 0 ? ingredient.Group.ItemMembers[0] : null;
                        break;
                    case Recipe.IngredientType.OBJECT_CLASS:
                        proto = g.DB.Items.FirstOrDefault(x => x.Class.Contains(ingredient.Class));
                        break;
                    default:
                        CDebug.UnhandledCase(ingredient.Type);
                        break;
                    }
                    if (proto != null)
                        nonDeterminedIngredients.Add(new ItemCountPair { Item = proto, Count = ingredient.Count });
                }
                _defaultInfos[recipe] = info = new MinimalCraftInfo
                {
                    CraftedRecipe = recipe,
                    NonDeterminedIngredients = nonDeterminedIngredients.ToArray(),
                };
            }
            return info;
        }
    }
}
