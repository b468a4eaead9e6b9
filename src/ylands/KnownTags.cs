/*
 * Holds shared Tag values in static fields and fills them all in one pass: Load resolves each
 * field from its fixed upper-case name through Tag.FromName. Until Load has run, every field keeps
 * its default value, so any code that reads these tags depends on Load having been called first.
 */
using ylands.persistence;

namespace ylands
{
    public static class KnownTags
    {
        public static Tag BuildingMaterials;
        public static Tag WeaponRanged;
        public static Tag GameLogic;
        public static Tag Flora;
        public static Tag Blueprint;
        public static Tag PlacedItem;
        public static Tag Weapon;
        public static Tag Trap;
        public static Tag AnyLighter;
        public static Tag BurningTorch;
        public static Tag Essence;
        public static Tag PotionIngredient;
        public static Tag Plant;
        public static Tag Tree;
        public static Tag Empty;
        public static Tag EasterEgg;
        public static Tag DummyObject;
        public static Tag KeyItem;

        /// <summary>
        /// Assigns all eighteen fields. Calling it again resolves every name once more and
        /// overwrites the fields.
        /// </summary>
        public static void Load()
        {
            BuildingMaterials = Tag.FromName("BUILDING MATERIALS");
            WeaponRanged = Tag.FromName("WEAPON RANGED");
            GameLogic = Tag.FromName("GAME LOGIC");
            Flora = Tag.FromName("FLORA");
            Blueprint = Tag.FromName("BLUEPRINT");
            PlacedItem = Tag.FromName("PLACED ITEM");
            Weapon = Tag.FromName("WEAPON");
            Trap = Tag.FromName("TRAP");
            AnyLighter = Tag.FromName("ANY LIGHTER");
            BurningTorch = Tag.FromName("BURNING TORCH");
            Essence = Tag.FromName("ESSENCE");
            PotionIngredient = Tag.FromName("POTION INGREDIENT");
            Plant = Tag.FromName("PLANT");
            Tree = Tag.FromName("TREE");
            EasterEgg = Tag.FromName("EASTER EGG");
            DummyObject = Tag.FromName("DUMMY OBJECT");
            Empty = Tag.FromName("EMPTY");
            KeyItem = Tag.FromName("KEY ITEM");
        }
    }
}
