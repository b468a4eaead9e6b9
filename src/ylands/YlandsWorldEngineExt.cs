/*
 * Typed accessors that store and fetch engine-wide services in the WorldEngine's user data. Each
 * setter passes typeof its service type as the key, and the matching getter asks GetUserData for
 * that same type. Getters are extension methods, but setters are plain static methods and must be
 * called as YlandsWorldEngineExt.SetX(engine, value).
 */
using Base;
using TerrainEngine;


namespace ylands
{
  public static class YlandsWorldEngineExt
  {
    public static ITerrainModificationInterface GetModificationInterface(this WorldEngine engine)
    {
      return engine.GetUserData<ITerrainModificationInterface>();
    }

    /// <summary>
    /// Unlike its getter, this is not an extension method, so it cannot be called on an engine
    /// instance.
    /// </summary>
    public static void SetModificationInterface(WorldEngine engine, ITerrainModificationInterface modInterface)
    {
      engine.SetUserData(typeof(ITerrainModificationInterface), modInterface);
    }

    public static YlandNoiseBuildContext GetYlandNoiseBuilder(this WorldEngine engine)
    {
      return engine.GetUserData<YlandNoiseBuildContext>();
    }

    public static void SetYlandNoiseBuilder(WorldEngine engine, YlandNoiseBuildContext builder)
    {
      engine.SetUserData(typeof(YlandNoiseBuildContext), builder);
    }
 
    public static HeightMapGenerator GetHeightMapGenerator(this WorldEngine engine)
    {
      return engine.GetUserData<HeightMapGenerator>();
    }

    public static void SetHeightMapGenerator(WorldEngine engine, HeightMapGenerator hmgen)
    {
      engine.SetUserData(typeof(HeightMapGenerator), hmgen);
    }

    /// <summary>
    /// The world model is stored under typeof(WorldData), which is the type this getter requests.
    /// </summary>
    public static WorldData GetWorldModel(this WorldEngine engine)
    {
      return engine.GetUserData<WorldData>();
    }

    public static void SetWorldModel(WorldEngine engine, WorldData worldModel)
    {
      engine.SetUserData(typeof(WorldData), worldModel);
    }

    public static FluidProcessor GetFluidProcessor(this WorldEngine engine)
    {
      return engine.GetUserData<FluidProcessor>();
    }

    public static void SetFluidProcessor(WorldEngine engine, FluidProcessor fluidProcessor)
    {
      engine.SetUserData(typeof(FluidProcessor), fluidProcessor);
    }

    public static TerrainProcessor GetTerrainProcessor(this WorldEngine engine)
    {
      return engine.GetUserData<TerrainProcessor>();
    }

    public static void SetTerrainProcessor(WorldEngine engine, TerrainProcessor terrainProcessor)
    {
      engine.SetUserData(typeof(TerrainProcessor), terrainProcessor);
    }

    public static EntityProcessor GetEntityProcessor(this WorldEngine engine)
    {
      return engine.GetUserData<EntityProcessor>();
    }

    public static void SetEntityProcessor(WorldEngine engine, EntityProcessor entityProcessor)
    {
      engine.SetUserData(typeof(EntityProcessor), entityProcessor);
    }

    /// <summary>
    /// The key is the concrete YlandsWorldLoadingStrategy type, not the IWorldLoadingStrategy
    /// interface it implements, so GetYlandsLoadStrategy must request the same concrete type.
    /// </summary>
    public static void SetYlandsLoadingStrategy(WorldEngine engine, YlandsWorldLoadingStrategy loadStrat)
    {
      engine.SetUserData(typeof(YlandsWorldLoadingStrategy), loadStrat);
    }

    public static YlandsWorldLoadingStrategy GetYlandsLoadStrategy(this WorldEngine engine)
    {
      return engine.GetUserData<YlandsWorldLoadingStrategy>();
    }

    /// <summary>
    /// Stored under typeof(CombinedMeshManager), the type GetCombinedMeshManager requests.
    /// </summary>
    public static void SetCombinedMeshManagerManager(WorldEngine engine, CombinedMeshManager combineManager)
    {
      engine.SetUserData(typeof(CombinedMeshManager), combineManager);
    }

    public static CombinedMeshManager GetCombinedMeshManager(this WorldEngine engine)
    {
      return engine.GetUserData<CombinedMeshManager>();
    }

    /// <summary>
    /// Stored under typeof(WorldVisibility); the matching getter requests the same type.
    /// </summary>
    public static void SetWorldVisibility(WorldEngine engine, WorldVisibility visiblity)
    {
      engine.SetUserData(typeof(WorldVisibility), visiblity);
    }

    public static WorldVisibility GetWorldVisibility(this WorldEngine engine)
    {
      return engine.GetUserData<WorldVisibility>();
    }
  }
}
