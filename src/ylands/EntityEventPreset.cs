namespace ylands {
  /// <summary>
  /// Ids of the entity events that facets offer to the scripts by name.
  /// </summary>
  public static class EntityEventPreset {
    public static readonly AssetID ActivateTrap = new AssetID(16);
    public static readonly AssetID DeactivateTrap = new AssetID(17);
    public static readonly AssetID Switch = new AssetID(19);
    public static readonly AssetID SwitchOn = new AssetID(20);
    public static readonly AssetID SwitchOff = new AssetID(21);
  }
}
