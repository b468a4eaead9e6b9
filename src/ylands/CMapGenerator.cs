/*
 * Builds the settings for a new world and generates its preview map on a worker thread.
 * GenerateMapInBackground picks a sample granularity from the world's size, starts a thread
 * running MapAnalyzer.AnalyzeYlandsMap and returns a handle; callers poll IsDone and
 * GetProgressString, block in GetResult, or set the shared abort flag that the analysis checks.
 * StoreResultToSettings then turns the result into a texture and copies its biome data into the
 * settings. CreateSettings and CreateExploreSettings seed Unity's random from the seed string, so
 * the yland layout follows it.
 */
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using ylands;

namespace ylands {
public sealed class CMapGenerator
{

    /// <summary>
    /// Set by the worker to the analysis result; stays null if the analysis was aborted or threw.
    /// </summary>
    object _result;
    /// <summary>
    /// Starts as an empty string, so GetProgressString never returns null before the first progress
    /// report.
    /// </summary>
    object _lastProgress = string.Empty;
    Thread _workerThread;
    /// <summary>
    /// Nonzero once Abort is called; passed by reference into the analysis, which reads it between
    /// rows and returns null when it is set.
    /// </summary>
    int _abort;


    public CMapGenerator()
    {
    }

    
    public bool IsDone
    {
        // False after an abort even if a result arrived, so pollers should also check Aborted.
        get { return Volatile.Read(ref _result) != null && _abort == 0; }
    }

    public MapGenerationResult GetResult()
    {
        // Blocks on the worker when no result is ready; after an abort or an exception in the
        // worker the join ends and null is returned.
        if (!IsDone)
        {
            _workerThread.Join();
        }
        return (MapGenerationResult)Volatile.Read(ref _result);
    }

    public string GetProgressString()
    {
        return (string)Volatile.Read(ref _lastProgress);
    }

    public void Abort(bool block)
    {
        // The worker reads this through the field reference it holds and stops at its next check,
        // not at once.
        _abort = 1;
        // Without block the call returns immediately and the worker may still be running.
        if (block)
        {
            System.Threading.Thread.MemoryBarrier();
            _workerThread.Join();
        }
    }

    public bool Aborted
    {
        get { return _abort != 0; }
    }

    public static CMapGenerator GenerateMapInBackground(YlandSettings settings)
    {
        // Construct heihgt map generator manually
        HeightMapGenerator hmGen = TerrainEngine.EmptyHeightMapGenerator.Instance;
        BiomeGenerator biom = new BiomeGenerator();
        // With no generated terrain the analysis runs over the empty height map generator.
        if (!settings.NoGeneratedTerrain)
        {
            YlandNoiseBuildContext yNoiseBuildContext = new YlandNoiseBuildContext(settings);
            hmGen = new global::YlandHeightMapGenerator(settings, yNoiseBuildContext);
        }

        // Calc granularity
        int maxGranularity = 30;
        float minSizeForMaxGranularity = 1f;
        int minGranularity = 5;
        float sizeForMinGranularity = 5f;
        int granuality = 10;
        // Granularity is sample pixels per 100-unit analysis square, falling linearly from 30 at
        // total size 1 to 5 at size 5: size 3 gives t = 0.5 and (int)(30 - 25 * 0.5) = 17,
        // truncated from 17.5; explore worlds of size 1 with 8 to 12 ylands get 5.
        float vsize = settings.mSize * settings.mYlandCount;
        if (vsize >= sizeForMinGranularity)
        {
            granuality = minGranularity;
        }
        else if (vsize <= minSizeForMaxGranularity)
        {
            granuality = maxGranularity;
        }
        else
        {
            float t = (vsize - minSizeForMaxGranularity) / (sizeForMinGranularity - minSizeForMaxGranularity);
            granuality = (int)(maxGranularity - (maxGranularity - minGranularity) * t);
        }

        // Load colors
        MapPreviewColors colorGenerator = g.LoadResource<MapPreviewColors>("Prefabs/Terrain/MapPreviewColors");

        CMapGenerator rv = new CMapGenerator();

        rv._workerThread = new Thread(
            new ThreadStart(
                delegate
                {
                    try
                    {
                        // Runs on the worker; the string reference is replaced whole, so a reader
                        // sees either the old or the new string.
                        Action<string> progressReport = delegate (string newProgress)
                        {
                            // Read through Volatile.Read in GetProgressString from another thread.
                            rv._lastProgress = newProgress;
                        };
                        {
                            rv._result = MapAnalyzer.AnalyzeYlandsMap(settings, biom, hmGen, colorGenerator, ref rv._abort, progressReport, granuality);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception is only logged; _result stays null, so IsDone stays false
                        // and GetResult returns null after the join.
                        Debug.LogError(ex.Message + " " + ex.StackTrace);
                    }
                }
            ));
        rv._workerThread.Start();
        return rv;
    }

    // IMPORTANTLY THIS HAS TO BE CALLED FROM MAIN UNITY THREAD!
    public static Texture2D CreateMapTexture(MapGenerationResult result)
    {
        // The colour array must hold imageWidth * imageHeight entries row by row; Apply uploads
        // them to the GPU.
        Texture2D texTexture = new Texture2D(result.imageWidth, result.imageHeight, TextureFormat.RGBA32, false);
        texTexture.SetPixels32(result.mapTextureColors);
        texTexture.Apply();
        return texTexture;
    }

    // This also has to be called from MAIN THREAD!!!
    public static void StoreResultToSettings(MapGenerationResult result, YlandSettings settings)
    {
        settings.mTexture2D = CreateMapTexture(result);
        // The screenshot is the same texture object as the map.
        settings.mScreenshot = settings.mTexture2D;
        settings.mBiotopePiecesLand = result.biomeExportData.BiotopeSitesLand;
        settings.mBiotopePiecesSea = result.biomeExportData.BiotopeSitesSea;
        settings.mAnimalOccurences = result.biomeExportData.AnimalOccurences;
        settings.mSeaBlockBounds = result.seaBlockBounds;
        settings.mRandomEncounters = result.biomeExportData.RandomEncounters;
        settings.mCaves = result.biomeExportData.Caves;
        settings.mVeins = result.biomeExportData.Veins;
    }

    public static YlandSettings CreateSettings(string name,
        float ysize, float height,
        string seed,
        double lat, double longit,
        int count, int biomeID, int landscapeID,
        DateTime date, int randomEnc, bool multipleBiomes, Guid scenarioGuid)
    {

        YlandSettings settings = new YlandSettings();

        settings.mSettingsVersion = 0;

        settings.mGeneratorVersion = 3;

        // Later Unity random draws here and in CreateYlandCenters follow from this state, so the
        // same seed string gives the same pucker scale and yland layout as long as nothing else
        // draws in between.
        UnityEngine.Random.InitState(seed.GetHashCode());

        settings.mPuckerScale = UnityEngine.Random.Range(1f, 3f);
        settings.mLatitude = lat;

        LandscapeDefinition landscape = g.DB.GetLandscape(new AssetID(landscapeID));
        settings.mShapeMapResourcePath = landscape.Shape;
        settings.mLandHeightMapResourcePath = landscape.Land;
        settings.mSeaHeightMapResourcePath = landscape.Sea;
        settings.mLandscapeDefinition = landscapeID;

        settings.mRandomEncounterDensity = randomEnc;

        settings.mInitialGameTimeScale = 30;

        settings.mVeinOldProcessorResourcePath = "Definitions/VeinGenerators/3-VeinProcessor5";
        settings.mEntityProcessorResourcePath = "Prefabs/Terrain/6-EntityProcessor";

        settings.mName = name;
        settings.mSize = ysize;
        settings.mHeight = height;

        int seaLevel = 500; // Meters
        // Height 2 gives 545, height 4 gives 515, and 1 or any other value gives 530.
        switch ((int) settings.mHeight) //  islands
        {
        case 1:
        default:
            seaLevel = 530;
            break;

        case 2:
            seaLevel = 545;
            break;

        case 4:
            seaLevel = 515;
            break;
        }


        settings.mSeaWaterLevel = seaLevel;
        settings.mVoxelsInChunk = new VectorI3(18, 20, 18);
        settings.mChunksInBlock = new VectorI3(6, 8, 6);
        // The bias is the sea level's offset from 500, for example 15 for height 4.
        settings.mHeightmapRangeBias = seaLevel - 500;

        settings.mSeaWaterLevel = 0;
        settings.mVoxelsInChunk = new VectorI3(16, 16, 16);
        settings.mChunksInBlock = new VectorI3(8, 8, 8);

        settings.mSeed = seed;
        settings.mLatitude = lat;
        settings.mLongitude = longit;
        settings.mTimeZoneAdjustment = CWorldCoordinates.GetTimeZoneAdjustment((float) longit);

        settings.mFractality = 3.0f;
        settings.mYlandCount = count;
        settings.mBiomeAreaID = new AssetID(biomeID);
        settings.mMultipleBiomes = multipleBiomes;
        settings.mGlobalAIDefinitionID = new AssetID(1);
        settings.mCreativeMode = false;
        settings.mYlandDateTime = date;
        settings.mAuthorSelrovelId = Credentials.Id;
        settings.mGuid = Guid.NewGuid();
        settings.mScenarioGuid = scenarioGuid;
        // Must come after the fields CreateYlandCenters reads (count, size, biome area, multiple
        // biomes), and continues the seeded random sequence.
        settings.mYlandCenters = CreateYlandCenters(settings, landscape);
        return settings;
    }

    /// <summary>
    /// Metres between the centres of two neighbouring ylands of size 1.
    /// </summary>
    const float YlandSpacing = 2000f;

    /// <summary>
    /// Places the ylands on a square grid from the origin, spaced by their size, drawing from
    /// Unity's random seeded by CreateSettings. With one biome every yland has the settings' biome
    /// area and landscape; with multiple biomes the first yland has a starting biome, the next the
    /// mandatory ones, the rest any biome area, each with one of its valid landscapes. Each yland
    /// has a theme that allows its biome area (else the default theme) and a height multiplier
    /// from its biome area's range.
    /// </summary>
    static YlandCenter[] CreateYlandCenters(YlandSettings settings, LandscapeDefinition landscape)
    {
        var centers = new YlandCenter[settings.mYlandCount];
        var biomes = g.DB.BiomeAreas.Where(x => !x.Disabled).ToList();
        var starting = biomes.Where(x => x.StartingBiomeInExplore).ToList();
        var mandatory = biomes.Where(x => x.MandatoryInExplore).ToList();
        // Ten ylands give side 4, so yland 9 sits at column 1, row 2, that is (2000, 4000) times
        // the size.
        int side = Mathf.CeilToInt(Mathf.Sqrt(centers.Length));
        float spacing = YlandSpacing * settings.mSize;
        for (int i = 0; i < centers.Length; i++)
        {
            var center = new YlandCenter(new Vector2(i % side, i / side) * spacing);
            BiomeArea biome = g.DB.GetBiomeArea(settings.mBiomeAreaID);
            center.Landscape = landscape;
            if (settings.mMultipleBiomes)
            {
                // Yland 0 takes a starting biome if any exists, ylands 1 up to the mandatory count
                // take the mandatory biomes in list order, and the rest, or yland 0 without
                // starting biomes, draw from all enabled areas.
                if (i == 0 && starting.Count > 0)
                    biome = starting[UnityEngine.Random.Range(0, starting.Count)];
                else if (i > 0 && i <= mandatory.Count)
                    biome = mandatory[i - 1];
                else
                    biome = biomes[UnityEngine.Random.Range(0, biomes.Count)];
                if (biome.ValidLandscapes != null && biome.ValidLandscapes.Length > 0)
                    center.Landscape = biome.ValidLandscapes[UnityEngine.Random.Range(0, biome.ValidLandscapes.Length)];
                else if (biome.DefaultLandscape != null)
                    center.Landscape = biome.DefaultLandscape;
            }
            center.Biome = biome.ID;
            var themes = g.DB.YlandThemes.Where(x => x.ValidBiomes != null && x.ValidBiomes.Contains(biome)).ToList();
            // With no theme listing this biome area, the default theme ID is used.
            center.Theme = themes.Count > 0 ? themes[UnityEngine.Random.Range(0, themes.Count)].ID : new AssetID(YlandTheme.DefaultYlandThemeID);
            // Unity's float Range includes both ends, so the multiplier can equal either bound.
            center.IslandiseHeightMultiplier = UnityEngine.Random.Range(biome.HeightMinMultiplier, biome.HeightMaxMultiplier);
            centers[i] = center;
        }
        return centers;
    }

    public static YlandSettings CreateExploreSettings()
    {
        string seed = CTools.GenerateRandomSeed();
        // Integer Range excludes its upper end, giving 8 to 12; this draw comes before
        // CreateSettings reseeds, so the count does not follow the seed.
        int count = UnityEngine.Random.Range(8, 13); // Ylands 8-12
        YlandSettings settings = CreateSettings(
              "Explore",
              1f, 4,
              seed,
              50, 0,
              count, 1, 1,
              new DateTime(DateTime.Now.Year, 7, 5, 8, 0, 0, 0, DateTimeKind.Utc),
              2, true,
              ylands.persistence.YSaveManager.ExploreGuid
            );

        // Replaces the vein processor path that CreateSettings set.
        settings.mVeinOldProcessorResourcePath = "ExploreVeins2"; // Explore specific
        settings.mInitialGameTimeScale = 30;

        return settings;
    }
}

}
