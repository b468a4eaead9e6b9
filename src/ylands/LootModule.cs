namespace ylands {
  /// <summary>
  /// Loot that an entity holds until it is looted: Count items of the Loot prototype. The
  /// looting command takes it all and removes the module; LootFacet sets it up from the
  /// prototype, so there is nothing of its own to save.
  /// </summary>
  public class LootModule : EntityModule {
    const int BinaryFormatVersion = 0;

    public ItemPrototype Loot;
    public int LootStep;
    public int Count;
  }
}
