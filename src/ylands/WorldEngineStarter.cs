/*
 * Builds and wires up the voxel world engine for one world. The constructor resets the object
 * pools and builds the voxel palette first, because WorldEngine.Create takes it. It then creates
 * the noise builder, the biome and heightmap generators, the terrain, fluid, cave, vein and entity
 * processors, and registers each with the engine. Finally it registers the generation pipeline,
 * build jobs and callbacks on the engine's user logic. Start must be called afterwards to begin
 * running.
 */
namespace ylands
{
    using System;
    using System.IO;
    using TerrainEngine;
    using UnityEngine;
    using ylands.mp;
    using ylands.persistence;
    using static ylands.persistence.SegmentedFile;

    class WorldEngineStarter
    {
        public WorldEngineStarter(WorldData world, bool withUi)
        {
            _withUi = withUi;
            GameObjectPool.Reset();
            PoolManager.Pool.Clear();
            _world = world;
            _settings = _world.Settings;

            CreatePalette(_settings);

            _engine = WorldEngine.Create(new GameObject("WorldEngine"), world.TerrainInfo, _palette);

            WorldVisibility worldVisibility = new WorldVisibility(_engine, _world, !withUi);
            YlandsWorldEngineExt.SetWorldVisibility(_engine, worldVisibility);
            YlandsWorldEngineExt.SetWorldModel(_engine, _world);

            _engineLogic = _engine.UserLogic;

            _noiseBuilder = new YlandNoiseBuildContext(_settings);
            YlandsWorldEngineExt.SetYlandNoiseBuilder(_engine, _noiseBuilder);

            BiomeGenerator biomeGen = BiomeGenerator.LoadFromSettings(_settings);
            if (_settings.NoGeneratedTerrain) { // this only applies to scenario editor mode
                _hmGen = TerrainEngine.EmptyHeightMapGenerator.Instance;
            } else {
                _hmGen = new YlandHeightMapGenerator(_settings, _noiseBuilder);
            }
            // The biome cache needs the heightmap generator, so it is initialized only after
            // _hmGen has been chosen.
            PersistentBiomeData.InitializeCache(_world, biomeGen, _hmGen);
            PersistentCaveBiomeData.InitializeCache();
            YlandsWorldEngineExt.SetHeightMapGenerator(_engine, _hmGen);

            _engine.LoadingStrategy = _loadStrat = new YlandsWorldLoadingStrategy(_settings, world.TerrainInfo);
            YlandsWorldEngineExt.SetYlandsLoadingStrategy(_engine, _loadStrat);

            GameObject pf = new GameObject("Chunk");
            pf.AddComponent<MeshCollider>();
            pf.hideFlags = HideFlags.HideInHierarchy;
            pf.layer = g.Constant.LayerTerrain;
            GameObjectPoolInfo chunkPoolInfo = new GameObjectPoolInfo("Chunk", pf);
            _terrainProcessor = new TerrainProcessor(_engine, chunkPoolInfo, g.WithUi);
            YlandsWorldEngineExt.SetTerrainProcessor(_engine, _terrainProcessor);

            _modInterface = _engine.RootGameObject.AddComponent<ITerrainModificationInterface>();
            _modInterface.Initialize(_engine, _terrainProcessor);
            YlandsWorldEngineExt.SetModificationInterface(_engine, _modInterface);

            // Assumes a scene object named "WaterReflection (Advanced)" with a "Tile" child. The
            // fluid processor receives that tile.
            GameObject reflectionTile = 
                GameObject.Find("WaterReflection (Advanced)")
                .transform.FindChild("Tile").gameObject;
            _fluidProcessor = new FluidProcessor(_engine, _palette.VTypeToVoxelType, reflectionTile);
            _fluidGenerator = _fluidProcessor.CreateGenerator();
            YlandsWorldEngineExt.SetFluidProcessor(_engine, _fluidProcessor );

            _caveGenerator = new CaveGenerator(_settings, _noiseBuilder);
            _veinGenerator = new VeinGenerator(_settings, _noiseBuilder);

            _entityProcessor = new EntityProcessor(_engine, _world);
            YlandsWorldEngineExt.SetEntityProcessor(_engine, _entityProcessor);

            CCollisionStructure CCollision = new CCollisionStructure(_world, _fluidProcessor);
            _engine.SetUserData (typeof(CCollisionStructure), CCollision);

            // The map processor is only created and registered when the game runs with a UI.
            if (g.WithUi) {
                MapProcessor map = new MapProcessor(_world, _engine);
                Engine.SetUserData(typeof(MapProcessor), map);
            }

            SetupWorldGenerator();
            SetupWorldBuilder();
            SetupCallbacks();
        }

        public WorldEngine Engine
        {
            get { return _engine; }
        }

        #region Threading

        public void Start()
        {
            _world.Engine = _engine;
            // Assigns the loading strategy again right before the task executor starts and the
            // engine runs.
            _engine.LoadingStrategy = _loadStrat;

            TaskExecutor.Start();
            WorldEngine.Run(_engine);
        }

        #endregion

        #region World Generation

        private void SetupWorldGenerator()
        {
            // Each block being generated gets its persistent biome and cave data attached as user
            // data. The generation steps read it from there.
            _engineLogic.Generate_Prepare += delegate(WorldBlockGenerationContext context) {
                PersistentBiomeData biomeData = PersistentBiomeData.Retrieve(context.Block.Coordinates, false);
                context.Block.SetUserData(typeof(PersistentBiomeData), biomeData);

                PersistentCaveBiomeData caveData = PersistentCaveBiomeData.Retrieve(context.Block.Coordinates);
                context.Block.SetUserData(typeof(PersistentCaveBiomeData), caveData);
            };

            // After a cancelled generation, or when a block unloads, only the biome data is
            // detached.
            _engineLogic.Generate_CleanupAfterCancel += delegate(WorldBlockGenerationContext context) {
                context.Block.RemoveUserData(typeof(PersistentBiomeData));
            };

            _engineLogic.OnBlockUnloaded += delegate(TerrainBlock block) {
                block.Voxels.RemoveUserData(typeof(PersistentBiomeData));
            };

            // In scenario editor mode there is no heightmap or vein step. Saved data, caves and
            // fluid initialization are applied onto the empty terrain.
            if (_settings.NoGeneratedTerrain) { // this only applies to scenario editor mode
                AddGenerator(CachePersistentBiomeDataStep.Generate);
                AddGenerator(ApplySavedDataGenerationStep.ApplySavedData);
                AddGenerator(_caveGenerator.GenerateCaves);
                AddGenerator(_fluidGenerator.InitializeFluidData);
                return;
            }

            ApplyYlandHeightmapGenerationStep step = new ApplyYlandHeightmapGenerationStep(_settings);
            AddGenerator(step.Generate);

            // The old vein step is added after the heightmap step, since its own comment says it
            // depends on biomes and the heightmap.
            VeinOldGeneratorConfig veinOldGenConfig = VeinOldGeneratorConfig.LoadByPath(_settings.DB, _settings.mVeinOldProcessorResourcePath);
            VeinOldGenerator veinOldGen = VeinOldGenerator.SetupYlandVeinGenerator(veinOldGenConfig, _noiseBuilder);
            AddGenerator(veinOldGen.Generate);

            if (_settings.mRandomEncounters.Count > 0) {
                RandomEncounterTerrainGenerator rndEncGen = new RandomEncounterTerrainGenerator(_settings.DB, _palette.VTypeToVoxelType);
                AddGenerator(rndEncGen.Generate);
            }

            AddGenerator(_fluidGenerator.GenerateOceanVoxels);
            AddGenerator(_caveGenerator.GenerateCaves);
            AddGenerator(_veinGenerator.GenerateVeins);
            AddGenerator(ApplySavedDataGenerationStep.ApplySavedData);
            AddGenerator(_fluidGenerator.InitializeFluidData);
        }

        private void AddGenerator(WorldEngineUserLogic.GenerateDelegate generator)
        {
            // Steps are added to the engine's array in call order. The sequence in
            // SetupWorldGenerator therefore defines the step list.
            _engineLogic.Generate_BackgroundJob = ArrayUtility.Add(_engineLogic.Generate_BackgroundJob, generator);
        }

        private void AddBuilder(WorldEngineUserLogic.BuildDelegate builder)
        {
            _engineLogic.Build_BackgroundJob = ArrayUtility.Add(_engineLogic.Build_BackgroundJob, builder);
        }

        private void AddBuildIntegrator(WorldEngineUserLogic.IntegrateBuildDelegate integrator)
        {
            _engineLogic.Build_IntegrateBackgroundJob = ArrayUtility.Add(_engineLogic.Build_IntegrateBackgroundJob, integrator);
        }

        private void SetupWorldBuilder()
        {
            AddBuilder(_terrainProcessor.BuildBlock);
            AddBuilder(_fluidProcessor.Build);

            // The terrain processor's begin-integrate, integrate and cancel-cleanup handlers are
            // registered alongside its build job.
            _engineLogic.Build_BeginIntegrateBackgroundJob += _terrainProcessor.BeginIntegrateBuild;
            AddBuildIntegrator(_terrainProcessor.IntegrateBuild);
            _engineLogic.Build_CleanupAfterCancel += _terrainProcessor.CleanupCanceledBuild;
        }

        #endregion

        #region Callbacks

        private void SetupCallbacks()
        {
            if (g.IsScenarioEditorMode) {
                _engineLogic.OnBlockTornDown += delegate(TerrainBlock block) {
                    g.Editor.OnTerrainUnityClose(block.Coordinates);
                };
            }

            if (MultiplayerWorldLoadDebug.Instance) {
                MultiplayerWorldLoadDebug.Instance.SetEngine(Engine);
            }
        }
        #endregion

        private void CreatePalette(YlandSettings settings)
        {
            DataSource db = settings.DB;

            int voxelTypeMax = -1;
            // The palette arrays are indexed directly by voxel ID, so their size is the largest ID
            // plus one. For example, a largest ID of 40 gives 41 entries. IDs with no voxel keep
            // default values.
            foreach (Voxel v in db.Voxels) {
                voxelTypeMax = Mathf.Max(voxelTypeMax, v.ID.m_Id);
            }

            // Voxel IDs must fit in a byte, because voxel data stores them as one.
            // VeinOldGenerator, for example, casts them to byte.
            if (voxelTypeMax > byte.MaxValue) {
                throw new Exception("You can not use voxel type with id greater than " + byte.MaxValue);
            }

            int voxelTypeSize = voxelTypeMax + 1;
            _palette = new VoxelPalette();
            _palette.VTypes = new int[voxelTypeSize];
            _palette.VTypeToVoxelType = new VoxelTypes[voxelTypeSize];
            _palette.VTypeToMaterial = new Material[voxelTypeSize];
            _palette.VTypeToSubmeshClass = new int[voxelTypeSize];
            _palette.SubmeshClassToMaterial = new Material[3];
            foreach (Voxel v in db.Voxels) {
                _palette.VTypes[v.ID.m_Id] = v.ID.m_Id;
                _palette.VTypeToVoxelType[v.ID.m_Id] = v.VoxelType;
                _palette.VTypeToMaterial[v.ID.m_Id] = v.Material.Material;
                // Voxel ID 2 alone uses submesh class 2. Every other voxel uses class 1, whose
                // material ends up being that of the last such voxel enumerated.
                if (v.ID.m_Id == 2) {
                    _palette.VTypeToSubmeshClass[v.ID.m_Id] = 2;
                    _palette.SubmeshClassToMaterial[2] = v.Material.Material;
                } else {
                    _palette.VTypeToSubmeshClass[v.ID.m_Id] = 1;
                    _palette.SubmeshClassToMaterial[1] = v.Material.Material;
                }
            }

            if (_withUi) {
                _palette.PostProcessor = new YlandsTerrainChunkColorGenerator(settings);
            } else {
                _palette.PostProcessor = TerrainEngine.EmptyChunkMeshPostProcessor.Instance;
            }
        }

        private bool _withUi;
        private WorldData _world;
        private YlandSettings _settings;
        private WorldEngineUserLogic _engineLogic;
        private WorldEngine _engine;
        private VoxelPalette _palette;
        private YlandNoiseBuildContext _noiseBuilder;
        private HeightMapGenerator _hmGen;
        private FluidProcessor _fluidProcessor;
        private FluidGenerator _fluidGenerator;
        private CaveGenerator _caveGenerator;
        private VeinGenerator _veinGenerator;
        private EntityProcessor _entityProcessor;
        private ITerrainModificationInterface _modInterface;
        private YlandsWorldLoadingStrategy _loadStrat;
        private TerrainProcessor _terrainProcessor;
        private MapProcessor _mapProcessor;
    }
}
