/*
 * Gives every new instance of the prototype a LootModule holding this facet's loot item and count,
 * with a loot step of one.
 */
namespace ylands {
  public class LootFacet : EntityPrototypeFacet {
    public ItemCountPair Loot;

    public override void SetupInstance(Entity newObject) {
      newObject.AddModuleUnchecked(new LootModule {
        Loot = Loot.Item,
        LootStep = 1,
        Count = Loot.Count
      });
    }
  }
}
