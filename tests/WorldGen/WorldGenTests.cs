using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TerrainEngine;
using UnityEngine;
using Xunit;
using ylands;

// World generation as the yland creator and the play scene run it: a new yland's settings, its
// height map from the shipped terrain noises, the biome analysis and the generation steps that
// WorldEngineStarter registers.
[Collection("Engine")]
public class WorldGenTests
{
    static YlandSettings NewYlandSettings(int biomeArea = 1)
    {
        return CMapGenerator.CreateSettings("new", 0.75f, 3f, "seed", 0, 0, 1, biomeArea, 1,
            new DateTime(2020, 1, 1, 8, 0, 0), 1, false, Guid.NewGuid());
    }

    static void WithShippedDefinitions(Action run, string extra = null)
    {
        string resources = DefinitionsTests.ShippedResources();
        Resources.Folders.Add(resources);
        if (extra != null)
            Resources.Folders.Add(extra);
        try
        {
            DataSource.Reload();
            run();
        }
        finally
        {
            Resources.Folders.Remove(resources);
            if (extra != null)
            {
                Resources.Folders.Remove(extra);
                Directory.Delete(extra, true);
            }
        }
    }

    [Fact]
    public void ShippedTerrainNoisesRaiseLandAroundTheYlandCentre()
    {
        WithShippedDefinitions(() =>
        {
            var settings = NewYlandSettings();
            var heights = new YlandHeightMapGenerator(settings, new YlandNoiseBuildContext(settings));

            Assert.Single(settings.mYlandCenters);
            Assert.Equal("LandHeightMap", settings.mYlandCenters[0].LandHeightMapPrefabPath);
            // Any folder in the path is dropped: both name Definitions/TerrainNoises/ShapeMap.
            Assert.True(TerrainNoiseFactory.LoadByPath("Prefabs/Terrain/ShapeMap").GeneratesSameNoise(TerrainNoiseFactory.LoadByPath(settings.mShapeMapResourcePath)));
            Vector2 centre = settings.mYlandCenters[0].Position / 0.75f;
            Assert.True(heights.GetRealHeight(centre.x, centre.y) > 0f);
            Assert.True(heights.GetRealHeight(centre.x + 3000f, centre.y) < 0f);
        });
    }

    // A steep voxel takes its biotope's rock biotope, whatever its id (each of the three ids is kept in 12 bits).
    [Fact]
    public void PackedBiotopeInfoKeepsARockBiotopeIdAbove255()
    {
        var info = new PackedBiotopeInfo(1, 3, 300);

        Assert.Equal(300, info.RockBiotope);
        Assert.Equal(3, info.BeachBiotope);
    }

    [Fact]
    public void MapGeneratorMakesThePreviewAndBiotopesOfANewYland()
    {
        WithShippedDefinitions(() =>
        {
            var settings = NewYlandSettings();

            CMapGenerator generator = CMapGenerator.GenerateMapInBackground(settings);
            MapGenerationResult result = generator.GetResult();
            CMapGenerator.StoreResultToSettings(result, settings);

            Assert.True(generator.IsDone);
            Assert.InRange(result.area, 1.0, result.areaWithWater - 1.0);
            Assert.Equal(result.imageWidth, settings.mTexture2D.width);
            Assert.Equal(result.imageWidth * result.imageHeight, result.mapTextureColors.Length);
            Assert.NotEmpty(settings.mBiotopePiecesLand);
            Assert.NotEmpty(settings.mBiotopePiecesSea);
            Assert.All(settings.mBiotopePiecesLand, site => Assert.Equal(1, (int)site.biotopeID));
        });
    }

    // A block's biome data asked for a main biotope just past its edge generates the neighbouring block's data and reads it
    // there.
    [Fact]
    public void MainBiotopePastTheBlockEdgeIsReadFromTheNeighbour()
    {
        WithShippedDefinitions(() =>
        {
            var settings = NewYlandSettings();
            CMapGenerator.StoreResultToSettings(CMapGenerator.GenerateMapInBackground(settings).GetResult(), settings);
            PersistentBiomeData.InitializeCache(new WorldData(settings), BiomeGenerator.LoadFromSettings(settings),
                new YlandHeightMapGenerator(settings, new YlandNoiseBuildContext(settings)));
            try
            {
                PersistentBiomeData own = PersistentBiomeData.Retrieve(new VectorI3(0, 0, 0), true, GameTaskThread.Instance);

                int biotope = own.GetMainBiotope(-1, 64);

                PersistentBiomeData neighbour = PersistentBiomeData.Retrieve(new VectorI3(-1, 0, 0), false);
                Assert.True(neighbour.IsGenerated);
                Assert.Equal(neighbour.GetMainBiotopeFast(127, 64), biotope);
            }
            finally
            {
                PersistentBiomeData.ClearCachedData();
            }
        });
    }

    // A biome area whose higher-priority rule gives pieces reaching above height 5 the HIGH biome
    // (biotope 2); the unconditional rule gives the rest the default biome (biotope 1).
    static string HighGroundBiomeArea()
    {
        string extra = Path.Combine(Path.GetTempPath(), "WorldGenDefs" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "Biotopes"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "Biomes"));
        Directory.CreateDirectory(Path.Combine(extra, "Definitions", "BiomeAreas"));
        File.WriteAllText(Path.Combine(extra, "Definitions", "Biotopes", "_High.xml"),
            "<object type=\"ylands.Biotope\"><ID>2</ID><Name>HIGH</Name><TopLayer>3</TopLayer><BottomLayer>1</BottomLayer><VoxelColors><pairs size=\"0\"></pairs></VoxelColors></object>");
        File.WriteAllText(Path.Combine(extra, "Definitions", "Biomes", "_High.xml"),
            "<object type=\"ylands.Biome\"><ID>2</ID><Name>HIGH</Name><DefaultBiotop>2</DefaultBiotop></object>");
        string shipped = File.ReadAllText(Path.Combine(DefinitionsTests.ShippedResources(), "Definitions", "BiomeAreas", "_Default.xml"));
        string rule = "<entry><object type=\"ylands.BiomeRule\"><Priority>1</Priority><Conditions><entries size=\"1\"><entry><object type=\"ylands.BiomeCondition\">" +
            "<Type>HeightMax</Type><Operator>GreaterThan</Operator><Value>5</Value></object></entry></entries></Conditions>" +
            "<Biomes><entries size=\"1\"><entry><object type=\"ylands.BiomePercentagePair\"><Biome>2</Biome></object></entry></entries></Biomes></object></entry>";
        string area = shipped.Replace("<ID>1</ID><Name>DEFAULT</Name>", "<ID>2</ID><Name>HIGHLANDS</Name>")
            .Replace("<Rules><entries size=\"1\">", "<Rules><entries size=\"2\">" + rule);
        File.WriteAllText(Path.Combine(extra, "Definitions", "BiomeAreas", "_Highlands.xml"), area);
        return extra;
    }

    [Fact]
    public void BiomeRulesCascadeByPriority()
    {
        WithShippedDefinitions(() =>
        {
            var settings = NewYlandSettings(biomeArea: 2);
            var heights = new YlandHeightMapGenerator(settings, new YlandNoiseBuildContext(settings));
            var biomes = new BiomeGenerator();

            biomes.AnalyzeBiomes(settings, heights);

            var land = biomes.m_biotopeSitesLand;
            var high = land.Where(site => (int)site.biotopeID == 2).ToList();
            var low = land.Where(site => (int)site.biotopeID == 1).ToList();
            Assert.NotEmpty(high);
            Assert.NotEmpty(low);
            Assert.Equal(land.Count, high.Count + low.Count);
            Func<BiomePieceData, float> height = site => heights.GetRealHeight(site.center.x, site.center.y);
            Assert.True(high.Average(height) > low.Average(height));
            Assert.True(low.Min(height) < 5f);
        }, HighGroundBiomeArea());
    }

    sealed class Blocks : IAreaOfInterest
    {
        readonly LongSet _blocks = new LongSet();
        public Blocks(VectorI3[] blocks) { foreach (var block in blocks) _blocks.Add(BlockCoordinatePacker.Pack(block)); }
        public LongSet GetBlocks() { return _blocks; }
        public void AssignBlockPriorities(List<VectorI3> blocks, List<float> outPriorities) { foreach (var block in blocks) outPriorities.Add(1f); }
    }

    static int[] Column(TerrainBlock block, int x, int z)
    {
        return Enumerable.Range(0, TerrainInformation.kVoxelsPerBlock).Select(y => (int)block.GetByte(x, y, z)).ToArray();
    }

    // The world engine as WorldEngineStarter builds it for a new yland of the given scenario (with
    // the water reflection tile the play scene gives it) generates the blocks an area of interest
    // asks for.
    internal static void WithGeneratedBlocks(Guid scenario, Func<YlandSettings, VectorI3[]> blocksOf, Action<YlandSettings, WorldEngine> check)
    {
        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        Start.Program.Setup(new[] { "-persistentdatapath:" + folder, "-datapath:" + folder, "-resources:" + DefinitionsTests.ShippedResources() });
        UnityEngine.SceneManagement.SceneManager.RegisterScene("WorldGenTests", () =>
        {
            var reflection = new GameObject("WaterReflection (Advanced)");
            new GameObject("Tile", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(reflection.transform, false);
        });
        EngineLoop.Start("WorldGenTests", typeof(Commandline).Assembly);
        try
        {
            DataSource.Reload();
            var settings = CMapGenerator.CreateSettings("new", 0.75f, 3f, "seed", 0, 0, 1, 1, 1, new DateTime(2020, 1, 1, 8, 0, 0), 1, false, scenario);
            CMapGenerator.StoreResultToSettings(CMapGenerator.GenerateMapInBackground(settings).GetResult(), settings);
            Type starterType = typeof(StartUp).Assembly.GetType("ylands.WorldEngineStarter");
            object starter = Activator.CreateInstance(starterType, new WorldData(settings), false);
            var engine = (WorldEngine)starterType.GetProperty("Engine").GetValue(starter);
            VectorI3[] blocks = blocksOf(settings);
            engine.GetYlandsLoadStrategy().AddAreaOfInterest(new Blocks(blocks));
            BudgetedFrameUpdate.Startup();
            starterType.GetMethod("Start").Invoke(starter, null);
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 30000 && !blocks.All(b => engine.GetBlockFromCoordinates(b) != null))
            {
                BudgetedFrameUpdate.ProcessUpdates();
                System.Threading.Thread.Sleep(1);
            }
            check(settings, engine);
        }
        finally
        {
            BudgetedFrameUpdate.Teardown();
            TaskExecutor.Shutdown();
            foreach (GameObject go in Resources.FindObjectsOfTypeAll<GameObject>())
                if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
            Commandline.Set(new string[0]);
        }
    }

    [Fact]
    public void GenerationStepsFillBlocksWithGroundOreAndSea()
    {
        VectorI3 land = new VectorI3(0, 0, 0), underLand = new VectorI3(0, -1, 0), sea = new VectorI3(3, -1, 0), herd = default(VectorI3);
        WithGeneratedBlocks(Guid.NewGuid(), settings => new[] { land, underLand, sea, herd = settings.mAnimalOccurences.Keys.First() }, (settings, engine) =>
        {
            // Stone up to the height map's ground, air above it, ore veins near the surface; below
            // the land block the ground is solid.
            int[] landColumn = Column(engine.GetBlockFromCoordinates(land), 64, 64);
            Assert.Equal(1, landColumn[0]);
            Assert.Equal(0, landColumn[landColumn.Length - 1]);
            Assert.Equal(landColumn.Length, landColumn.TakeWhile(v => v != 0).Count() + landColumn.SkipWhile(v => v != 0).Count(v => v == 0));
            TerrainBlock ground = engine.GetBlockFromCoordinates(land);
            Assert.Contains(Enumerable.Range(0, 128 * 128).SelectMany(i => Column(ground, i / 128, i % 128)), v => v == 3);
            Assert.All(Column(engine.GetBlockFromCoordinates(underLand), 64, 64), v => Assert.NotEqual(0, v));
            // Out at sea the ocean's water lies on the sea floor up to the sea level (the block's top).
            int[] seaColumn = Column(engine.GetBlockFromCoordinates(sea), 64, 64);
            Assert.Equal(1, seaColumn[0]);
            Assert.Equal(2, seaColumn[seaColumn.Length - 1]);
            // The population step gives the land block's ground the entities its biotope's spawn
            // definitions name (the shipped berries).
            WorldBlockData landData = engine.GetBlockFromCoordinates(land).GetWorldBlockData();
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < 30000 && !landData.bGeneratedSpawnsProcessed)
                BudgetedFrameUpdate.ProcessUpdates();
            Assert.Contains(landData._entities.Values, e => (int)e.Prototype.ID == 801);
            // The map generator puts the land biotope's animals (the shipped deer) on land, none at sea; the population
            // step gives the block of the first one its animal.
            Assert.All(settings.mAnimalOccurences.Values.SelectMany(animals => animals), animal => Assert.True(animal.position.y > 0f));
            WorldBlockData herdData = engine.GetBlockFromCoordinates(herd).GetWorldBlockData();
            while (clock.ElapsedMilliseconds < 30000 && !herdData.bGeneratedSpawnsProcessed)
                BudgetedFrameUpdate.ProcessUpdates();
            Assert.Contains(herdData._entities.Values, e => e is Animal && (int)e.Prototype.ID == 800);
        });
    }

    // Generates the blocks of the first shape in the yland's cave or vein data and checks each
    // voxel sampled in the shape's free space (distance 0); some of them lie under the height
    // map's ground.
    static void CheckFirstShapeInterior(Guid scenario, Func<YlandSettings, CaveData> shapesOf, Action<TerrainBlock, int, int, int> check)
    {
        ICaveShape shape = null;
        var blocks = new HashSet<VectorI3>();
        WithGeneratedBlocks(scenario, settings =>
        {
            shape = shapesOf(settings).GetCaveShape(1);
            shape.GetContainingBlocks(new Vector3(settings.BlockSizeX, settings.BlockSizeY, settings.BlockSizeZ), blocks);
            return blocks.ToArray();
        }, (settings, engine) =>
        {
            var position = new Vector3[1];
            var distance = new float[1];
            int underground = 0;
            HeightMapGenerator heights = engine.GetHeightMapGenerator();
            foreach (VectorI3 coordinates in blocks)
            {
                TerrainBlock block = engine.GetBlockFromCoordinates(coordinates);
                for (int x = 0; x < 128; x++)
                    for (int y = 0; y < 128; y++)
                        for (int z = 0; z < 128; z++)
                        {
                            position[0] = (coordinates * 128 + new VectorI3(x, y, z)) * 0.75f;
                            shape.DistanceToSurface(position, distance, 0);
                            if (distance[0] == 0f)
                            {
                                check(block, x, y, z);
                                if (heights.GetHeight(coordinates.x * 128 + x, coordinates.z * 128 + z) > coordinates.y * 128 + y + 1)
                                    underground++;
                            }
                        }
            }
            Assert.True(underground > 0);
        });
    }

    // A creative yland gets the biome area's caves from the map generator, and the cave step
    // empties the ground inside them.
    [Fact]
    public void CavesOfACreativeYlandAreCarvedOutOfTheGround()
    {
        CheckFirstShapeInterior(ylands.persistence.YSaveManager.CreativeGuid, settings => settings.mCaves,
            (block, x, y, z) => Assert.Equal(0f, block.GetFloat(x, y, z)));
    }

    // The map generator lays out the biome area's veins, and the vein step fills them with the
    // vein's voxel.
    [Fact]
    public void VeinsAreFilledWithTheirVoxel()
    {
        CheckFirstShapeInterior(Guid.NewGuid(), settings => settings.mVeins,
            (block, x, y, z) => Assert.Equal(3, (int)block.GetByte(x, y, z)));
    }
}
