/*
 * Builds the biome layout of a generated world. It flood-fills 100-metre blocks outward from the
 * yland centres, scatters random sample points that are split into land and sea by terrain height,
 * and builds and relaxes one Voronoi diagram per layer. Each Voronoi cell becomes a BiomePiece
 * carrying heights, normal, perimeter, area, neighbours and its nearest yland; per-yland rules
 * then assign biotopes and animals, caves and random encounters are placed, and veins come last.
 * The results are kept as BiomePieceData lists and in two 2D KD-trees, which GetBiotopeID queries,
 * blending near-equidistant sites with Perlin noise, while LoadFromData rebuilds the same trees
 * from saved settings.
 */
using Delaunay;
using KDTreeN;
using LibNoise;
using Math = System.Math;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands {

  /// <summary>
  /// State is filled in stages: AnalyzeBiomes or LoadFromData must run before GetBiotopeID or
  /// GetNearestSite, because the two KD-tree fields stay null until one of them assigns them.
  /// </summary>
  public class BiomeGenerator {

    /// <summary>
    /// Per-site results for the land layer, replaced at the end of AnalyzeBiomes or taken directly
    /// from the settings by LoadFromData.
    /// </summary>
    public List<BiomePieceData> m_biotopeSitesLand { get; private set; }
    public List<BiomePieceData> m_biotopeSitesSea { get; private set; }

    /// <summary>
    /// Starts as an empty delegate, so the progress reports below can invoke it even when nobody
    /// has subscribed.
    /// </summary>
    public System.Action<string> OnAnalyzeProgressChanged = delegate { };

    //
    // constants how are biomes generated

    const float m_mapBlockWidthInMetres = 100.0f;
    /// <summary>
    /// Number of random sample positions drawn in every 100-metre block; each becomes a land point,
    /// a sea point, or is dropped.
    /// </summary>
    const int m_pointsPerBlock = 25;
    /// <summary>
    /// Probability that a sample lying below ground level is kept as a sea point, so sea cells end
    /// up sparser than land cells.
    /// </summary>
    const float m_seaPointsSurviveRatio = 0.6f;
    const float m_seaPointsMinLimitToStopExploring = 0.7f;

    // heights of biome perimeter, that are 'too deep' can be 'under sea' to,
    // in scenario is allowed to edit it, however it contents something like this:
    // <underSea perimeter="100" averageHeightCeil="0" />
    //   <land name="liquidColor" value="#79287aff"/>
    //   <sea name="liquidColor" value="#510075ff"/>
    const float m_deepSeaPerimeterLimit = 100;
    /// <summary>
    /// Together with the perimeter limit: a sea piece whose perimeter exceeds 100 and whose
    /// heightMax is below this value is forced to the shallow sea biotope in ApplyBiotopesRules.
    /// </summary>
    const float m_deepSeaMaxHeightLimit = 0;
    /// <summary>
    /// Caps applied to each piece's projected area in AnalyzeVoronoiSites: 400 for land pieces and
    /// 2000 for sea pieces.
    /// </summary>
    const float m_landBiomePieceAreaLimit = 20 * 20;
    const float m_seaBiomePieceAreaLimit = 2000;
    //
    // test pieces

    LibNoise.IModule m_biomeBorders;

    /// <summary>
    /// One seeded generator supplies every random draw of a run, so inserting or reordering draws
    /// changes all later results for the same seed.
    /// </summary>
    FastRandom m_fastRandom;
    /// <summary>
    /// Counts relaxation passes across both CreateVoronoi calls; VoronoiProgress adds it to the
    /// current fraction.
    /// </summary>
    int m_voronoiRelaxStep;
    const int voronoiRelaxStepCount = 3;

    HeightMapGenerator m_heightMapGenerator;

    /// <summary>
    /// Creates the border noise once per instance and reads the testing flag that makes
    /// GenerateVoronoiPoints emit only two land points.
    /// </summary>
    public BiomeGenerator() {
      m_biomeBorders = CreateBiomeBorderTransitionNoise();
      m_testingGenerateOnlyOneBiome = CTestingTerrain.Instance && CTestingTerrain.Instance.GenerateOnlyOneBiome;
    }

    /// <summary>
    /// Public and static so other code can build the same border noise that GetNearestSite uses to
    /// choose between two close sites.
    /// </summary>
    public static IModule CreateBiomeBorderTransitionNoise() {
      Perlin noiseGen = new Perlin();
      noiseGen.SetScales(0.945, 0.9, 0.945); // !!! THESE VALUES MUST BE EXACTLY SAME IN ylandcore.h & BiomeGenerator.cs & TestTerrain.cs          
      return noiseGen;
    }

    Voronoi m_voronoiLand, m_voronoiSea;

    /// <summary>
    /// Two-dimensional trees keyed by piece centre (x, y); rebuilt by LoadFromData and by
    /// ProcessBiotopes.
    /// </summary>
    KDTree<BiomePieceData> m_KDTreeLand, m_KDTreeSea;

    /// <summary>
    /// Fallback biotope returned by GetBiotopeID when the queried tree gives no site.
    /// </summary>
    AssetID m_BiotopeSeaID;
    public AssetID BiotopeSeaID { get { return m_BiotopeSeaID; } }

    bool m_testingGenerateOnlyOneBiome;

    /// <summary>
    /// Number of blocks the last flood fill in GenerateVoronoiPoints processed; zero in testing
    /// mode.
    /// </summary>
    int m_blocksAnalyzed;

    /// <summary>
    /// Width and height, in blocks, of the rectangle spanned by every processed block; only set by
    /// the full flood fill.
    /// </summary>
    public int BlockCountInRow { get { return m_blockCountInRow; } }
    public int BlockCountInColumn { get { return m_blockCountInColumn; } }
    public int BlockCountAnalyzed { get { return m_blocksAnalyzed; } }

    public Voronoi GetLastGeneratedLandVoronoi() {
      return m_voronoiLand;
    }
    public Voronoi GetLastGeneratedSeaVoronoi() {
      return m_voronoiSea;
    }

    /// <summary>
    /// Bundle of the generated results handed out for storage; it holds the same list and
    /// dictionary references as the generator, not copies.
    /// </summary>
    public class ExportData {
      public List<BiomePieceData> BiotopeSitesLand;
      public List<BiomePieceData> BiotopeSitesSea;
      public Dictionary<VectorI3, List<AnimalBlockData>> AnimalOccurences;
      public List<RandomEncounterOccurance> RandomEncounters;
      public CaveData Caves;
      public CaveData Veins;
    }

    /// <summary>
    /// Needs a finished AnalyzeBiomes run, because m_caves and m_veins are only assigned there.
    /// </summary>
    public ExportData CreateExportData() {
      ExportData r = new ExportData() {
        AnimalOccurences = m_animalsOccurences,
        BiotopeSitesLand = m_biotopeSitesLand,
        BiotopeSitesSea = m_biotopeSitesSea,
        RandomEncounters = m_randomEncounters,
        Caves = m_caves.CaveData,
        Veins = m_veins.CaveData,
      };

      return r;
    }

    /// <summary>
    /// Shortcut that restores a generator from saved pieces without running the analysis.
    /// </summary>
    public static BiomeGenerator LoadFromSettings(YlandSettings settings) {
      BiomeGenerator x = new BiomeGenerator();
      x.LoadFromData(settings);
      return x;
    }

    /// <summary>
    /// Rebuilds both KD-trees from the saved pieces, inserting each piece at its centre so
    /// GetNearestSite returns the stored object itself.
    /// </summary>
    public void LoadFromData(YlandSettings settings) {
      m_KDTreeLand = new KDTree<BiomePieceData>(2);
      m_KDTreeSea = new KDTree<BiomePieceData>(2);
      m_biotopeSitesLand = settings.mBiotopePiecesLand;
      m_biotopeSitesSea = settings.mBiotopePiecesSea;
      // The sea fallback comes from the biome area selected in the settings, looked up in the
      // database.
      m_BiotopeSeaID = g.DB.GetBiomeArea(settings.mBiomeAreaID).SeaBiotope.ID;

      foreach(var site in m_biotopeSitesLand) {
        m_KDTreeLand.AddPoint(new float[] { site.center.x, site.center.y }, site);
      }

      foreach(var site in m_biotopeSitesSea) {
        m_KDTreeSea.AddPoint(new float[] { site.center.x, site.center.y }, site);
      }
    }

    void VoronoiProgress(float progress) {
      // The relax step is not reset between the land and sea Voronoi, so it runs from 0 to 6 over
      // both; (progress + step) / 0.07 reaches 100 at step 6 with progress 1, and step 3 with
      // progress 0.5 gives 3.5 / 0.07 = 50%.
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress3") + " (" + (int)((progress + m_voronoiRelaxStep) / 0.07f) + "%)");
    }

    void BiotopesProgress(float progress) {
      // Progress is a fraction from 0 to 1, shown as a whole percentage; 0.425 shows 42%.
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress2") + " (" + (int)(progress * 100) + "%)");
    }

    public void CavesProgress(float progress) {
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress7") + " (" + (int)(progress * 100) + "%)");
    }

    /// <summary>
    /// Runs the whole pipeline in a fixed order: sample points, Voronoi per layer, per-site
    /// measurements, yland assignment, biotope rules and animals, caves, encounters, cave entrance
    /// overrides, KD-tree storage, and veins.
    /// </summary>
    public void AnalyzeBiomes(YlandSettings settings, HeightMapGenerator heightMapGenerator) {
      //
      // first, set seed
      int seed = settings.GetIntSeed();
      // The integer seed also feeds the Voronoi construction and the biotope rule strategy, so the
      // whole result is reproducible from the settings.
      m_fastRandom = new FastRandom(seed);
      m_heightMapGenerator = heightMapGenerator;
      // Must be set before GenerateVoronoiPoints, which compares each sample height against it to
      // split land from sea.
      m_Ground0Y = settings.Ground0Y;

      //
      // draw progress image
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress1"));

      //
      // two stripes of landscape: above the sea - define height above the sea
      // and stripe under the sea

      //
      // generate points for the above-the-land and below-the-land
      var landPoints = new List<Vector2>();
      var seaPoints = new List<Vector2>();
      // Fills both point lists and returns the rectangle covering every processed block, which
      // then clips both Voronoi diagrams.
      Rect interesingRect = GenerateVoronoiPoints(settings, landPoints, seaPoints);

      //
      // create voronoi for above-the-sea-points
      m_voronoiRelaxStep = 0;
      CreateVoronoi(landPoints, ref m_voronoiLand, interesingRect, seed);

      //
      // create voronoi for under-the-sea-points
      CreateVoronoi(seaPoints, ref m_voronoiSea, interesingRect, seed);


      //
      // process generated voronoi

      //
      // for every site create biome piece - prepare 
      var tempDictionaryLand = new Dictionary<Site, BiomePiece>();
      // A piece is created for every site before any is analysed, because AnalyzeVoronoiSites
      // links each piece to its neighbours' pieces through this dictionary.
      foreach (Site site in m_voronoiLand.Sites()) {
        tempDictionaryLand[site] = new BiomePiece();
      }

      //
      // for every site create biome piece - prepare 
      var tempDictionarySea = new Dictionary<Site, BiomePiece>();
      foreach (Site site in m_voronoiSea.Sites()) {
        tempDictionarySea[site] = new BiomePiece();
      }

      // One counter over both layers, so the biotope progress runs from 0 to 1 once across the
      // land and sea passes.
      int siteRevised = 0;
      int siteCount = m_voronoiLand.Sites().Count + m_voronoiSea.Sites().Count;

      // measure area of each site 
      AnalyzeVoronoiSites(m_voronoiLand, tempDictionaryLand, ref siteRevised, siteCount, interesingRect, m_landBiomePieceAreaLimit, underSea: false);
      AnalyzeVoronoiSites(m_voronoiSea, tempDictionarySea, ref siteRevised, siteCount, interesingRect, m_seaBiomePieceAreaLimit, underSea: true);

      //
      // to proceed latest rules, create biome pieces
      var biomePiecesLand = new List<BiomePiece>();
      var biomePiecesSea = new List<BiomePiece>();
      // Must follow AnalyzeVoronoiSites, since the aspect averages the neighbours' normals and the
      // neighbour lists are built there.
      AnalyzeBiomePieces(settings.mYlandCenters, tempDictionaryLand, biomePiecesLand);
      AnalyzeBiomePieces(settings.mYlandCenters, tempDictionarySea, biomePiecesSea);

      m_BiotopeSeaID = g.DB.GetBiomeArea(settings.mBiomeAreaID).SeaBiotope.ID;

      var animalBlockDataToStore = new Dictionary<VectorI3, List<AnimalBlockData>>();
      // Land is processed before sea and both write animals into the same dictionary keyed by
      // block.
      ApplyBiotopesRules(biomePiecesLand, animalBlockDataToStore, settings, seed, seaPart: false);
      ApplyBiotopesRules(biomePiecesSea, animalBlockDataToStore, settings, seed, seaPart: true);

      //
      //
      m_caves = new CaveBlueprintGenerator(settings);
      List<BiomePiece> biomePiecesCaves = new List<BiomePiece>();
      // Caves are only generated for two scenario GUIDs; otherwise the cave list stays empty and
      // the cave encounter pass finds no pieces.
      if (settings.mScenarioGuid == YSaveManager.CreativeGuid || settings.mScenarioGuid == YSaveManager.ExploreGuid) {
        var sortedPiecesLand = SortPiecesPerYland(biomePiecesLand, settings.mYlandCount);
        biomePiecesCaves = m_caves.GenerateCaves(sortedPiecesLand, heightMapGenerator, animalBlockDataToStore, this);
      }
      m_animalsOccurences = animalBlockDataToStore;

      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress8"));

      //
      //
      GenerateRandomEncounter(biomePiecesLand, biomePiecesSea, biomePiecesCaves, settings);

      m_caves.OverrideEntranceSurroundings(biomePiecesLand, biomePiecesCaves);

      //
      //
      var biotopeDataToStoreLand = new List<BiomePieceData>();
      var biotopeDataToStoreSea = new List<BiomePieceData>();
      // Builds fresh trees through ref, so pieces whose biotope was changed by the cave entrance
      // override are stored with their final IDs.
      ProcessBiotopes(biomePiecesLand, ref m_KDTreeLand, biotopeDataToStoreLand);
      ProcessBiotopes(biomePiecesSea, ref m_KDTreeSea, biotopeDataToStoreSea);

      m_biotopeSitesLand = biotopeDataToStoreLand;
      m_biotopeSitesSea = biotopeDataToStoreSea;

      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress9"));

      // Veins are generated last, after the biotope data has already been stored.
      GenerateVeins(biomePiecesLand, biomePiecesSea, biomePiecesCaves, heightMapGenerator, animalBlockDataToStore, settings);
    }

    void GenerateVeins(List<BiomePiece> biomePiecesLand, List<BiomePiece> biomePiecesSea, List<BiomePiece> biomePiecesCaves,
      HeightMapGenerator heightMapGenerator, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, YlandSettings settings) {
      // A separate generator instance, so its CaveData does not mix with the caves exported from
      // m_caves.
      m_veins = new CaveBlueprintGenerator(settings);

      var sortedPiecesLand = SortPiecesPerYland(biomePiecesLand, settings.mYlandCount);
      var sortedPiecesSea = SortPiecesPerYland(biomePiecesSea, settings.mYlandCount);
      var sortedPiecesCave = SortPiecesPerYland(biomePiecesCaves, settings.mYlandCount);
      m_veins.GenerateVeins(sortedPiecesLand, sortedPiecesSea, sortedPiecesCave, heightMapGenerator);
    }

    void GenerateRandomEncounter(List<BiomePiece> biomePiecesLand, List<BiomePiece> biomePiecesSea, List<BiomePiece> biomePiecesCaves, YlandSettings settings) {
      // These three sorted arrays are shared by all four passes below; spots taken by one pass are
      // removed from their lists and are not offered to the passes after it.
      var sortedPiecesLand = SortPiecesPerYland(biomePiecesLand, settings.mYlandCount);
      var sortedPiecesSea = SortPiecesPerYland(biomePiecesSea, settings.mYlandCount);
      var sortedPiecesCave = SortPiecesPerYland(biomePiecesCaves, settings.mYlandCount);

      // Counters for the seed-driven encounter cycling in ChooseEncounter; both restart at ID 1
      // for every run.
      m_lastBigRandomEncouterId = 1;
      m_lastSmallRandomEncounterId = 1;
      m_biggestRandomEncounterId = 0;

      // The highest encounter ID in the database marks where that cycling wraps back to 1.
      foreach (RandomEncounter RE in g.DB.RandomEncounters) {
        m_biggestRandomEncounterId = Mathf.Max(m_biggestRandomEncounterId, RE.ID.m_Id);
      }

      // Passes run in a fixed order: mixed-location encounters on land first, then land-only,
      // sea-only and cave-only encounters.
      List<RandomEncounterOccurance> occurancesSpecialLand = GenerateRandomEncounters(
          sortedPiecesLand, sortedPiecesSea, sortedPiecesCave, settings, BlueprintWithRules.BaseLocation.Land, forceAll: true);

      List<RandomEncounterOccurance> occurancesLand = GenerateRandomEncounters(
          sortedPiecesLand, sortedPiecesSea, sortedPiecesCave, settings, BlueprintWithRules.BaseLocation.Land, forceAll: false);

      List<RandomEncounterOccurance> occurancesSea = GenerateRandomEncounters(
          sortedPiecesLand, sortedPiecesSea, sortedPiecesCave, settings, BlueprintWithRules.BaseLocation.Sea, forceAll: false);

      List<RandomEncounterOccurance> occurancesCave = GenerateRandomEncounters(
          sortedPiecesLand, sortedPiecesSea, sortedPiecesCave, settings, BlueprintWithRules.BaseLocation.Cave, forceAll: false);

      // The returned lists are distinct objects, since each GenerateRandomEncounters call assigns
      // a new list before filling it.
      m_randomEncounters = new List<RandomEncounterOccurance>();
      m_randomEncounters.AddRange(occurancesSpecialLand);
      m_randomEncounters.AddRange(occurancesLand);
      m_randomEncounters.AddRange(occurancesSea);
      m_randomEncounters.AddRange(occurancesCave);
    }

    /// <summary>
    /// Each piece yields one BiomePieceData holding its centre and current biotopID; the same
    /// object goes into the output list and the tree.
    /// </summary>
    void ProcessBiotopes(List<BiomePiece> biomePieces, ref KDTree<BiomePieceData> kdtree, List<BiomePieceData> biomePieceDataToStore) {
      kdtree = new KDTree<BiomePieceData>(2);

      foreach (var piece in biomePieces) {
        BiomePieceData bp = new BiomePieceData(piece.Center, new AssetID(piece.biotopID));
        biomePieceDataToStore.Add(bp);
        kdtree.AddPoint(new float[] { piece.Center.x, piece.Center.y }, bp);
      }
    }

    List<RandomEncounterOccurance> m_randomEncounters = null;
    CaveBlueprintGenerator m_caves = null;
    CaveBlueprintGenerator m_veins = null;

    int m_lastBigRandomEncouterId;
    int m_lastSmallRandomEncounterId;
    int m_biggestRandomEncounterId;

    /// <summary>
    /// Returns the encounter to place. A seed containing "REALL" walks through IDs in order, a seed
    /// ending in "RE" plus a number forces that ID, and otherwise one valid encounter is picked at
    /// random; returns null when none is valid.
    /// </summary>
    RandomEncounter ChooseEncounter(List<RandomEncounter> encounters, bool big, AssetID themeID, AssetID biomeAreaID, YlandSettings settings) {
      // Upper-casing makes the seed markers case-insensitive.
      var seed = settings.mSeed.ToUpper();

      //
      // cheat - reroll all REs
      {
        // Big and small encounters keep separate counters; with a highest ID of 5 and the big
        // counter at 5, ID 5 is tried and the counter wraps to 1, and the loop runs until an ID
        // matches an encounter in the list.
        var encounterIndex = seed.LastIndexOf("REALL");
        if (encounterIndex >= 0) {
          RandomEncounter encounter = null;
          while (encounter == null) {
            int lastId;
            if (big) {
              lastId = m_lastBigRandomEncouterId++;
            } else {
              lastId = m_lastSmallRandomEncounterId++;
            }
            if (lastId >= m_biggestRandomEncounterId) {
              if (big) {
                m_lastBigRandomEncouterId = 1;
              } else {
                m_lastSmallRandomEncounterId = 1;
              }
            }

            encounter = encounters.Find(x => ((int)x.ID) == lastId);
          }

          return encounter;
        }
      }

      //
      // "RE1", cheat to put one RE into given yland
      {
        // Everything after the last "RE" must parse as an integer; "MYSEEDRE12" forces ID 12. When
        // parsing fails or no encounter has that ID, selection falls through to the normal rules.
        var encounterIndex = seed.LastIndexOf("RE");
        if (encounterIndex >= 0) {
          int reNumber;
          string reNumberSTR = seed.Substring(encounterIndex + 2);
          if (int.TryParse(reNumberSTR, out reNumber)) {

            var encounter = encounters.Find(x => ((int)x.ID) == reNumber);
            if (encounter != null) return encounter;
          }
        }
      }

      // An encounter qualifies when it has no theme and the yland's theme ID is 1, or its theme
      // matches the yland's theme, and the yland's biome area is among its valid biomes.
      var validEncounters = new List<RandomEncounter>();
      for (int i = 0, c = encounters.Count; i < c; i++) {
        if (((encounters[i].Theme == null) && ((int)themeID == 1))
            || ((encounters[i].Theme != null) && (encounters[i].Theme.ID == themeID))) {
          var biome = ArrayUtility.Find(encounters[i].ValidBiomes, x => x.ID == biomeAreaID, (BiomeArea)null);
          if (biome != null) validEncounters.Add(encounters[i]);
        }
      }

      if (validEncounters.Count == 0) return null;
      // Random index into the filtered list; the m_fastRandom draw happens only on this path, so
      // the seed markers above do not consume random numbers.
      return validEncounters[m_fastRandom.Range(0, validEncounters.Count)];
    }

    /// <summary>
    /// Places encounters yland by yland, separately for big and small, and returns the occurrences
    /// whose every blueprint found a spot. Spots used by a stored encounter are removed from the
    /// shared sorted lists before the next yland.
    /// </summary>
    List<RandomEncounterOccurance> GenerateRandomEncounters(
      Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesLand,
      Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesSea,
      Tuple<List<BiomePiece>, BiomeArea>[] sortedPiecesCave,
      YlandSettings settings,
      BlueprintWithRules.BaseLocation mainLocation, bool forceAll) {

      // The field is reused as this call's result list; a new list is assigned every call.
      m_randomEncounters = new List<RandomEncounterOccurance>();

      var eList = new List<RandomEncounter>(g.DB.RandomEncounters);
      // No encounters, zero density or NoGeneratedTerrain all return the empty list before any
      // random draw.
      if (eList.Count == 0 || settings.mRandomEncounterDensity == 0 || settings.NoGeneratedTerrain) return m_randomEncounters;

      var bigEncounters = new List<RandomEncounter>();
      var smallEncounters = new List<RandomEncounter>();
      // In normal mode an encounter is kept only when all of its blueprints sit at mainLocation;
      // in special mode only encounters with more than one blueprint and mixed locations are kept.
      for (int i = 0; i < eList.Count; i++) {
        if (eList[i].Disabled) continue; // ignore disabled encounters

        if (!forceAll) {
          // if "normal", do not use "special" ones
          bool continueForeach = false;
          for (int l = 0; l < eList[i].Blueprints.Length; l++) {
            if (mainLocation == BlueprintWithRules.BaseLocation.Sea && eList[i].Blueprints[l].LocationBase != BlueprintWithRules.BaseLocation.Sea) { continueForeach = true; break; }
            if (mainLocation == BlueprintWithRules.BaseLocation.Land && eList[i].Blueprints[l].LocationBase != BlueprintWithRules.BaseLocation.Land) { continueForeach = true; break; }
            if (mainLocation == BlueprintWithRules.BaseLocation.Cave && eList[i].Blueprints[l].LocationBase != BlueprintWithRules.BaseLocation.Cave) { continueForeach = true; break; }
          }
          if (continueForeach) continue;
        } else {
          // if "special", ignore "normal" ones
          if (eList[i].Blueprints.Length == 1) continue;

          var firstBpType = eList[i].Blueprints[0].LocationBase;

          bool allTheSame = true;
          for (int l = 1; l < eList[i].Blueprints.Length; l++) {
            if (firstBpType != eList[i].Blueprints[l].LocationBase) {
              allTheSame = false;
              break;
            }
          }
          if (allTheSame) continue;
        }

        if (eList[i].Big) bigEncounters.Add(eList[i]);
        else smallEncounters.Add(eList[i]);
      }

      // Minimum and maximum encounter counts per yland, selected by yland size and density.
      var ylandSizeConstraints = g.DB.RandomEncounterSettings.GetConstraints((int)settings.mSize, settings.mRandomEncounterDensity);

      var computedOccurances = new List<RandomEncounterOccurance>();
      var shuffledBiomePiecesLand = new List<int>();
      var shuffledbiomePiecesSea = new List<int>();
      var shuffledbiomePiecesCaves = new List<int>();

      // Pieces used by the encounter being placed; they move into the delete list only when the
      // whole encounter fits.
      var reSiteOccupation = new List<Tuple<BiomePiece, Tuple<List<BiomePiece>, BiomeArea>>>();
      var reSiteOccupationToDelete = new List<Tuple<BiomePiece, Tuple<List<BiomePiece>, BiomeArea>>>();

      // for every yland
      int yc = sortedPiecesLand.Length;
      // Relies on all three sorted arrays having one entry per yland, which SortPiecesPerYland
      // guarantees.
      for (int y = 0; y < yc; y++) {
        // for every size
        for (int s = 0; s < 2; s++) {

          bool isBig = s == 0;
          var encounters = isBig ? bigEncounters : smallEncounters;
          if (encounters.Count == 0) continue;

          // Max + 1 is passed as the upper bound, so with Min 1 and Max 3 the count is drawn from
          // 1 to 3.
          int eCount = isBig ? m_fastRandom.Range(ylandSizeConstraints.MinBigEncounters, ylandSizeConstraints.MaxBigEncounters + 1) :
              m_fastRandom.Range(ylandSizeConstraints.MinSmallEncounters, ylandSizeConstraints.MaxSmallEncounters + 1);

          // Cave counts depend on the yland's cave piece count: below 10 gives none, below 20
          // exactly one, and otherwise one more per full 50 pieces beyond 100, so 260 pieces add
          // 160 / 50 = 3 and 120 pieces add none.
          if (mainLocation == BlueprintWithRules.BaseLocation.Cave) {
            int least = sortedPiecesCave[y].first.Count;
            if (least < 10) {
              eCount = 0;
            } else if (least < 20) {
              eCount = 1;
            } else {
              eCount += Mathf.Max(0, least - 100) / 50;
            }
          }
          else if (forceAll) {
            // Mixed-location encounters get 0 or 1 per yland and size.
            eCount = m_fastRandom.Range(0, 2);
          }

          // Index lists are rebuilt from the current lists, which already exclude pieces taken by
          // stored encounters of earlier ylands and earlier passes.
          shuffledBiomePiecesLand.Clear();
          for (int i = 0; i < sortedPiecesLand[y].first.Count; i++) shuffledBiomePiecesLand.Add(i);
          shuffledBiomePiecesLand.Shuffle(m_fastRandom);

          shuffledbiomePiecesSea.Clear();
          for (int i = 0; i < sortedPiecesSea[y].first.Count; i++) shuffledbiomePiecesSea.Add(i);
          shuffledbiomePiecesSea.Shuffle(m_fastRandom);

          shuffledbiomePiecesCaves.Clear();
          for (int i = 0; i < sortedPiecesCave[y].first.Count; i++) shuffledbiomePiecesCaves.Add(i);
          shuffledbiomePiecesCaves.Shuffle(m_fastRandom);

          reSiteOccupation.Clear();

          for (int i = 0; i < eCount; i++) {
            var encounter = ChooseEncounter(encounters, isBig, settings.mYlandCenters[y].Theme, settings.mYlandCenters[y].Biome, settings);

            // Null means nothing valid remains for this size, so the remaining count is abandoned.
            if (encounter == null) break; // all encounters chosen
            // A unique encounter leaves the candidate list for the rest of this call, including
            // later ylands.
            if (encounter.Unique) {
              encounters.Remove(encounter);
            }

            computedOccurances.Clear();
            for (int j = 0; j < encounter.Blueprints.Length; j++) {
              //
              // each RE has N blueprints, first blueprint should be placed, 2nd should be nearby, 3rd is nearby
              // any blueprint MUST be found in given place, IN EVERY CASE, otherwise ignore whole RE + its nearby pieces

              var occurrence = new RandomEncounterOccurance();
              occurrence.EncounterID = encounter.ID;
              occurrence.BlueprintID = j;

              BlueprintWithRules blueprint = encounter.Blueprints[j];
              // Leaving the blueprint loop early keeps computedOccurances shorter than the
              // blueprint count, so the encounter is not stored.
              if (blueprint == null || blueprint.Blueprint.Blueprint == null) {
                Debug.LogErrorFormat("RE {0} is broken. Cannot place it.", encounter.Name);
                break;
              }
              // The blueprint data supplies the bounds used for the block check below.
              BlueprintData data = blueprint.Blueprint.Blueprint.LoadData();

              //
              // list of occupied spots
              List<int> shuffled;
              Tuple<List<BiomePiece>, BiomeArea>[] allSortedPiecesB;
              // Each blueprint searches the pool of its own location; any value other than sea or
              // land uses the cave pool.
              switch (blueprint.LocationBase) {
                case BlueprintWithRules.BaseLocation.Sea:
                  shuffled = shuffledbiomePiecesSea;
                  allSortedPiecesB = sortedPiecesSea;
                  break;
                case BlueprintWithRules.BaseLocation.Land:
                  shuffled = shuffledBiomePiecesLand;
                  allSortedPiecesB = sortedPiecesLand;
                  break;
                case BlueprintWithRules.BaseLocation.Cave:
                default:
                  shuffled = shuffledbiomePiecesCaves;
                  allSortedPiecesB = sortedPiecesCave;
                  break;
              }

              bool success = false;

              // Scans the shuffled indices from shPos for the first piece that passes
              // TestBiomePiece; if the scan reaches the end, the blueprint fails.
              int shPos = 0;
              while (true) {
                if (shuffled.Count == 0) break; // strange, no free space in yland
                BiomePiece currentBP = null;
                for (; shPos < shuffled.Count; shPos++) {
                  int pieceIndex = shuffled[shPos];
                  currentBP = allSortedPiecesB[y].first[pieceIndex];

                  if (TestBiomePiece(currentBP, occurrence, data, blueprint, encounter)) {
                    break; // ok, found proper place
                  }//else --> try next piece
                }
                if (shPos >= shuffled.Count) break;// no suitable place found

                // The tried index leaves the shuffled list whether or not the bounds fit, and
                // shPos is stepped back so the shPos++ at the loop end resumes at the entry that
                // slid into its place.
                shuffled.RemoveAt(shPos--);
                Vector3 centerCandidate;
                if (blueprint.LocationBase != BlueprintWithRules.BaseLocation.Cave) {
                  // Site coordinates are multiplied by 0.75 for world space; the height is sampled
                  // at the original site coordinates, then scaled and raised by the sea water
                  // level. A centre of (200, 400) gives x 150 and z 300.
                  centerCandidate = new Vector3(currentBP.Center.x * 0.75f, currentBP.heightMax, currentBP.Center.y * 0.75f);
                  centerCandidate.y = m_heightMapGenerator.GetRealHeight(centerCandidate.x / 0.75f, centerCandidate.z / 0.75f) * 0.75f + settings.mSeaWaterLevel;

                }
                else {
                  // Cave blueprints take a random spawn point inside the cave shape instead of the
                  // piece centre.
                  centerCandidate = ((CaveBiomePiece)currentBP).shape.Shape.GetRandomAnimalSpawnPoint(m_fastRandom);
                }

                Bounds moved = data.GetBounds(centerCandidate);
                // The bounds are made 3 units taller before the block test.
                moved.size = new Vector3(moved.size.x, moved.size.y + 3f, moved.size.z);

                // check occupation - the same block
                if (settings.GetBlockFromWorldPosition(moved.min) == settings.GetBlockFromWorldPosition(moved.max)) {
                  computedOccurances.Add(occurrence);
                  occurrence.Position = centerCandidate;
                  success = true;
                  reSiteOccupation.Add(new Tuple<BiomePiece, Tuple<List<BiomePiece>, BiomeArea>>(currentBP, allSortedPiecesB[y]));
                  break;
                }
                shPos++;
              }

              if (!success) {
                // failed, RE wont take place
                break;
              }
            }

            // Only complete encounters are stored; a partial placement adds nothing to the result.
            if (computedOccurances.Count == encounter.Blueprints.Length) {
              // whole RE fits - store it
              m_randomEncounters.AddRange(computedOccurances);
              reSiteOccupationToDelete.AddRange(reSiteOccupation);
              reSiteOccupation.Clear();
            }
          }
        }

        // remove forbidden spots from list
        for (int i = 0; i < reSiteOccupationToDelete.Count; i++) {
          // Removal works on the shared per-yland lists, so these pieces are gone for the later
          // ylands here and for every later pass.
          reSiteOccupationToDelete[i].second.first.Remove(reSiteOccupationToDelete[i].first);
        }
        reSiteOccupationToDelete.Clear();
      }

      return m_randomEncounters;
    }

    /// <summary>
    /// Decides whether a piece can host a blueprint: sea blueprints need a border distance of at
    /// least 3, cave blueprints need the requested cave position, and all other cases pass.
    /// </summary>
    bool TestBiomePiece(BiomePiece piece, RandomEncounterOccurance encounterOccurance, BlueprintData data, BlueprintWithRules blueprint, RandomEncounter encounter) {
      if (blueprint.LocationBase == BlueprintWithRules.BaseLocation.Sea) {
        // if sea, piece must not neighbour with biome border
        if (piece.distanceToBiomeBorder < 3) return false;
      }

      if (blueprint.LocationBase == BlueprintWithRules.BaseLocation.Cave) {
        // Cave blueprints are drawn only from the cave pool, whose pieces this code treats as
        // CaveBiomePiece.
        var caveP = (piece as CaveBiomePiece);

        // if cave, exact cave positions are requested
        switch (blueprint.LocationCave) {
          case BlueprintWithRules.CaveLocation.NearEnd:
            return caveP.distanceToCaveEnd == 0;
          case BlueprintWithRules.CaveLocation.Room:
            return caveP.distanceToCaveRoom == 0;
          case BlueprintWithRules.CaveLocation.NearEntrance:
            return caveP.distanceToCaveEntrance <= 2;
          case BlueprintWithRules.CaveLocation.Passages:
            // Passages exclude pieces within 1 of a room or an end and within 2 of an entrance,
            // which are the ranges the other cave cases accept.
            return caveP.distanceToCaveRoom > 1 && caveP.distanceToCaveEnd > 1 && caveP.distanceToCaveEntrance > 2;
        }
      }

      return true;
    }

    /// <summary>
    /// Assigns biotopes yland by yland with the cascade rule strategy, then creates animals for
    /// every piece of the layer.
    /// </summary>
    void ApplyBiotopesRules(List<BiomePiece> biomePieces, Dictionary<VectorI3, List<AnimalBlockData>> animalBlockDataToStore, YlandSettings settings, int seed, bool seaPart) {
      int ylandCount = settings.mYlandCount;

      var ruleAssign = new CascadeRulesStrategy();

      //
      // divide biome pieces to YLANDS
      var sortedPieces = SortPiecesPerYland(biomePieces, ylandCount);
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress4"));

      int[] ylandToSeaBiotope = null;

      // Each yland's own shallow sea biotope, indexed by yland, for the override below.
      if (seaPart) {
        ylandToSeaBiotope = new int[settings.mYlandCenters.Length];
        for (int i = 0; i < ylandToSeaBiotope.Length; i++) {
          ylandToSeaBiotope[i] = (int)g.DB.GetBiomeArea(settings.mYlandCenters[i].Biome).SeaBiotope.ID;
        }
      }

      int rulesToProcessCount = 0;
      foreach (var y in sortedPieces) {
        // A null biome area means the yland received no pieces, so it is skipped.
        if (y.second != null) {
          var rules = !seaPart ? y.second.Rules : y.second.SeaRules;
          var biomeRules = !seaPart ? y.second.BiomeRule : y.second.SeaBiomeRule;

          // A missing rule list stops the whole call, so no animals are created for this layer
          // either.
          if (rules == null || rules.Length == 0) {
            Debug.LogError("There must be at least 1 rule for land and 1 rule for sea in biome area.");
            return;
          }

          ruleAssign.AssignBiomes(y.first, rules, biomeRules, seed);

          if (seaPart) {
            //
            // for the sea part, there is the rule, that if the island is small and pretty flat or island borders, force that area to be shallow ocean
            foreach (var piece in y.first) {
              // && binds tighter than ||: a piece is forced to the yland's sea biotope when
              // (perimeter > 100 and heightMax < 0) or it touches the Voronoi bounds; perimeter
              // 120 with heightMax -5 qualifies, overriding the rule's choice.
              if (piece.perimeter > m_deepSeaPerimeterLimit && piece.heightMax < m_deepSeaMaxHeightLimit || piece.VoronoiBorder) piece.biotopID = ylandToSeaBiotope[piece.ylandID];
            }
          }

          rulesToProcessCount += y.first.Count;
        }
      }
      OnAnalyzeProgressChanged(g.LangManager.GetTextValue("gui.starter.ylandCreationMenu.generating.Progress5"));

      //
      // for every biome piece, produce animals
      if (!settings.NoGeneratedTerrain) {
        // Animals are created for the whole layer in one call after all ylands are assigned.
        ruleAssign.CreateAnimals(biomePieces, m_heightMapGenerator, animalBlockDataToStore, seed, seaPart, settings);
      }
    }

    /// <summary>
    /// Builds the diagram from the points with all weights zero, then replaces it three times with
    /// relaxed versions; the ref parameter ends up holding the last relaxed diagram.
    /// </summary>
    void CreateVoronoi(List<Vector2> points, ref Voronoi voronoi, Rect bounds, int seed) {
      float minY = float.MaxValue;
      float maxY = float.MinValue;
      var weights = new List<int>(); // shared weights
      for (int i = 0; i < points.Count; i++) {
        minY = Mathf.Min(points[i].y, minY);
        maxY = Mathf.Max(points[i].y, maxY);
        weights.Add(0);
      }

      // The points' y range is passed with the bounds, seed and the zero weights.
      voronoi = new Voronoi(points, weights, bounds, seed, minY, maxY);
      voronoi.OnVoronoiProgress += VoronoiProgress; // progress
      voronoi.StartCreatingVoronoi();

      for (int i = 0; i < voronoiRelaxStepCount; i++) {
        m_voronoiRelaxStep++;
        voronoi = Voronoi.RelaxBounded(voronoi, 1, seed, 10f); // relax voronoi relaxation is done unbounded without weights
      }
    }

    /// <summary>
    /// Derives the aspect from the neighbours' averaged normal, finds the nearest yland centre for
    /// ylandID and biome area, and blends orientation toward aspect by steepness.
    /// </summary>
    void AnalyzeBiomePieces(YlandCenter[] ylandCenters, Dictionary<Site, BiomePiece> tempDictionary, List<BiomePiece> biomePieces) {
      foreach (BiomePiece piece in tempDictionary.Values) {

        // aspect
        Vector3 sumVecs = new Vector3();
        foreach (BiomePiece neighbour in piece.neightbours) {
          sumVecs += neighbour.normal;
        }
        Vector3 avgVec = sumVecs / piece.neightbours.Count;
        avgVec.Normalize(); // why we need normalized vector?
        // Adding 450 and taking modulo 360 shifts the angle by 90 degrees: a normal along +x gives
        // 90 and one along +z gives 180.
        piece.aspect = (Mathf.Atan2(avgVec.z, avgVec.x) * Mathf.Rad2Deg + 450) % 360;

        float distanceLYELLower = float.MaxValue;
        Vector2 closestLYEL = new Vector2();

        // ylandID
        for (int i = 0; i < ylandCenters.Length; i++) {
          // Yland centres are in world units, so they are divided by 0.75 to match site
          // coordinates. closestLYEL is scaled the same way, so orientation below uses site
          // coordinates.
          var ls = piece.Center - ylandCenters[i].Position / 0.75f;
          float m = ls.SqrMagnitude();
          if (m < distanceLYELLower) {
            piece.ylandID = i;
            piece.biomeAreaID = ylandCenters[i].Biome;
            closestLYEL = ylandCenters[i].Position / 0.75f;
            distanceLYELLower = m;
          }
        }
        Vector2 or2 = piece.Center - closestLYEL;
        // Angle of the piece seen from its yland centre, shifted by 270: a piece straight along +x
        // from the centre gets 270 and one along +y gets 0.
        piece.orientation = (Mathf.Atan2(or2.y, or2.x) * Mathf.Rad2Deg + 270) % 360;
        // Unity's LerpAngle clamps t to 0..1, so steepness of 20 or more takes the aspect fully
        // and steepness 10 lands halfway, along the shorter arc.
        piece.aspectOrientation = Mathf.LerpAngle(piece.orientation, piece.aspect, piece.steepness / 20);
      }

      // Pieces are added only after all are analysed; the list follows the dictionary's
      // enumeration order.
      foreach (BiomePiece piece in tempDictionary.Values) {
        biomePieces.Add(piece);
      }
    }

    /// <summary>
    /// Measures each site: clipped polygon, sampled heights, border contact, averaged normal,
    /// steepness, neighbours, perimeter and capped area.
    /// </summary>
    void AnalyzeVoronoiSites(Voronoi voronoi, Dictionary<Site, BiomePiece> tempDictionary, ref int siteRevised, int siteCount, Rect bounds, float pieceAreaLimit, bool underSea) {
      Vector2 v1, v2, v3;
      foreach (Site site in voronoi.Sites()) {
        siteRevised++;
        BiotopesProgress((float)siteRevised / (float)siteCount);
        var piece = tempDictionary[site];
        // Overwritten with the real yland index in AnalyzeBiomePieces.
        piece.ylandID = int.MaxValue; // temporary value
        piece.Center = site.Coord;
        piece.distanceToBiomeBorder = int.MaxValue; // temporary value, farthest away distance


        // The site's polygon clipped to the bounds rectangle; heights are sampled only at its
        // vertices.
        var region = site.Region(bounds);

        var vertices = new List<Vector3>();
        float heightAvg = 0f;
        float heightMin = float.MaxValue;
        float heightMax = float.MinValue;

        bool checkpointReached = false;
        foreach (Vector2 point in region) {
          float height = m_heightMapGenerator.GetRealHeight(point.x, point.y);
          vertices.Add(new Vector3(point.x, height, point.y));
          heightAvg += height;
          heightMin = Math.Min(heightMin, height);
          heightMax = Math.Max(heightMax, height);

          // Exact comparison with the rectangle edges catches vertices produced by clipping,
          // marking pieces that touch the diagram's bounds.
          if (point.x == bounds.min.x || point.x == bounds.max.x || point.y == bounds.min.y || point.y == bounds.max.y) {
            checkpointReached = true;
          }
        }

        // Sea maxima are clamped to at most 0 and land minima to at least 0; the average stays
        // unclamped, so land vertex heights -3, 2 and 5 give min 0, max 5 and average 4 / 3.
        if (underSea) {
          heightMax = Math.Min(0, heightMax);
        } else {
          heightMin = Math.Max(0, heightMin);
        }

        piece.VoronoiBorder = checkpointReached;

        piece.heightMin = heightMin;

        piece.heightMax = heightMax;
        piece.heightAvg = heightAvg / region.Count;


        Vector3 sumVecs = new Vector3();
        // Fans triangles from vertex 0, sums each triangle's unit normal and divides by the
        // triangle count, Count - 2.
        for (int i = 1; i < region.Count - 1; i++) {
          Vector3 v2sub = vertices[i] - vertices[0];
          Vector3 v1sub = vertices[i + 1] - vertices[0];

          sumVecs += Vector3.Cross(v2sub, v1sub).normalized;
        }
        Vector3 avgVec = sumVecs / (vertices.Count - 2);
        avgVec.Normalize();
        piece.normal = avgVec;
        // Equals 180 minus the normal's angle from +Y in degrees: a horizontal normal gives 90 and
        // a normal pointing straight down gives 0.
        piece.steepness = 90 - (Mathf.Acos(avgVec.y) * Mathf.Rad2Deg - 90);

        //---
        // calc area, perimeter
        piece.neightbours = new List<BiomePiece>();
        // Neighbour pieces come from the dictionary, which already holds a piece for every site of
        // this diagram.
        foreach (var s in site.NeighborSites()) {
          piece.neightbours.Add(tempDictionary[s]);
        }


        float perimeter = 0;
        // The modulo joins the last vertex back to the first, closing the polygon.
        for (int i = 0; i < region.Count; i++) {
          int k = i;
          int k1 = (i + 1) % region.Count;
          perimeter += Vector2.Distance(region[k], region[k1]);
        }
        piece.perimeter = perimeter;

        float projectedArea = 0;
        // This sums a fan of triangles (0, i+1, i+2) from vertex 0, giving the polygon area. The
        // result is then capped at the layer's area limit (400 for land, 2000 for sea).
        for (int i = 0; i < region.Count - 2; i++) {
          v1.x = region[0].x; v1.y = region[0].y;
          v2.x = region[i + 1].x; v2.y = region[i + 1].y;
          v3.x = region[i + 2].x; v3.y = region[i + 2].y;
          // For a 20 x 20 square (0,0), (20,0), (20,20), (0,20) the two triangles give 200 each,
          // 400 in total, which equals the land cap.
          projectedArea += (v1.x * v2.y + v2.x * v3.y + v3.x * v1.y - v1.y * v2.x - v2.y * v3.x - v3.y * v1.x) / 2;
        }

        // cut the value by the limit - for sake of computation precision (HEIGHT_MAX_VALUE is not much accurate)
        float ourArea = Mathf.Min(projectedArea, pieceAreaLimit);

        // use a maximum area - to get rid of the problem with clipping rectangle
        piece.projectedArea = ourArea;
      }
    }

    /// <summary>
    /// Groups pieces into one list per yland index and records the biome area of the first piece
    /// that lands in each list; ylands with no pieces keep a null area.
    /// </summary>
    Tuple<List<BiomePiece>, BiomeArea>[] SortPiecesPerYland(List<BiomePiece> biotopePieces, int ylandCount) {
      var sortedPieces = new Tuple<List<BiomePiece>, BiomeArea>[ylandCount];
      for (int i = 0; i < ylandCount; i++) sortedPieces[i] = new Tuple<List<BiomePiece>, BiomeArea>(new List<BiomePiece>(), null);

      foreach (var biotopePiece in biotopePieces) {
        sortedPieces[biotopePiece.ylandID].first.Add(biotopePiece);
        if (sortedPieces[biotopePiece.ylandID].first.Count == 1) {
          sortedPieces[biotopePiece.ylandID].second = g.DB.GetBiomeArea(biotopePiece.biomeAreaID);
        }
      }

      return sortedPieces;
    }

    /// <summary>
    /// Reusable buffers for nearest-site queries so each lookup does not allocate; the struct is
    /// copied by value, but the array and the enumerator inside stay shared between copies.
    /// </summary>
    public struct ComputeScratchpad {
      public float[] float2;
      public NearestNeighbour<BiomePieceData> nn;

      /// <summary>
      /// Releases the enumerator; the scratchpad cannot be used for further queries afterwards.
      /// </summary>
      public void Dispose() {
        float2 = null;
        nn.Dispose();
      }

      public static ComputeScratchpad Create() {
        return new ComputeScratchpad() {
          float2 = new float[2],
          nn = new NearestNeighbour<BiomePieceData>()
        };
      }
    }

    /// <summary>
    /// Takes the two nearest sites and orders them by squared distance. When the second is less
    /// than 13 squared units farther, noise at (x, 0, z) picks between them, giving ragged biotope
    /// borders; squared distances 100 and 110 differ by 10 and go to the noise.
    /// </summary>
    public BiomePieceData GetNearestSite(float x, float z, KDTree<BiomePieceData> kdtree, ComputeScratchpad sp) {
      Vector2 position = new Vector2(x, z);

      float minDistance = float.MaxValue;
      BiomePieceData closest = null;

      float minDistanceSecond = float.MaxValue;
      BiomePieceData closestSecond = null;

      sp.float2[0] = x;
      sp.float2[1] = z;
      // Asks for two neighbours; with a single site in the tree the second stays at
      // float.MaxValue, so the gap test returns the nearest one.
      kdtree.NearestNeighbors(sp.float2, 2, sp.nn);
      while (sp.nn.MoveNext()) {
        var next = sp.nn.Current;
        var m = (next.center - position).sqrMagnitude;

        if (m < minDistance) {
          closestSecond = closest;
          minDistanceSecond = minDistance;
          minDistance = m;
          closest = next;
        } else if (m < minDistanceSecond) {
          closestSecond = next;
          minDistanceSecond = m;
        }
      }

      if (minDistanceSecond - minDistance < 13) { // "dipperenation limit" between biotopes         
        // decide - first noise or second noise
        if (m_biomeBorders.GetValue(x, 0, z) < 0) {
          return closest;
        } else {
          return closestSecond;
        }
      } else {
        return closest;
      }
    }

    /// <summary>
    /// Looks up the land or sea tree; an empty tree gives null, which falls back to the sea biotope
    /// ID.
    /// </summary>
    public int GetBiotopeID(float x, bool land, float z, ComputeScratchpad sp) {

      BiomePieceData bp = null;
      if (land) {
        bp = GetNearestSite(x, z, m_KDTreeLand, sp);
      } else {
        bp = GetNearestSite(x, z, m_KDTreeSea, sp);
      }

      if (bp == null) {
        return (int)m_BiotopeSeaID;
      } else {
        return (int)bp.biotopeID;
      }
    }

    int m_blockCountInRow;
    int m_blockCountInColumn;
    float m_Ground0Y;

    /// <summary>
    /// Flood-fills 100-metre blocks from seed blocks, sampling each, and returns the rectangle
    /// spanning every processed block. Testing mode instead returns two land points inside a 20 x
    /// 20 rectangle and leaves the sea list empty.
    /// </summary>
    Rect GenerateVoronoiPoints(YlandSettings settings, List<Vector2> landPoints, List<Vector2> seaPoints) {

      m_blocksAnalyzed = 0;

      if (m_testingGenerateOnlyOneBiome) {
        landPoints.Add(new Vector2(-5.0f, -5.0f));
        landPoints.Add(new Vector2(5.0f, 5.0f));
        return new Rect(-10f, -10f, 20f, 20f);
      }

      var todo = new Queue<VectorI2>();
      var touched = new HashSet<VectorI2>();
      var originals = new HashSet<VectorI2>();
      var interestingBlocks = new HashSet<VectorI2>();

      foreach (var y in settings.mYlandCenters) {
        // World position divided by 0.75 and by the block width, then rounded: a centre at (300,
        // -150) becomes (400, -200) and block (4, -2). The 3 x 3 blocks around it are seeded.
        VectorI2 pos = new VectorI2(Mathf.RoundToInt(y.Position.x / 0.75f / m_mapBlockWidthInMetres), Mathf.RoundToInt(y.Position.y / 0.75f / m_mapBlockWidthInMetres));
        // always offer surroundings of ylands - to be sure that nothing terrible happens in YED
        originals.Add(pos);
        originals.Add(new VectorI2(pos.x + 1, pos.y));
        originals.Add(new VectorI2(pos.x - 1, pos.y));
        originals.Add(new VectorI2(pos.x, pos.y + 1));
        originals.Add(new VectorI2(pos.x, pos.y - 1));
        originals.Add(new VectorI2(pos.x + 1, pos.y + 1));
        originals.Add(new VectorI2(pos.x - 1, pos.y - 1));
        originals.Add(new VectorI2(pos.x - 1, pos.y + 1));
        originals.Add(new VectorI2(pos.x + 1, pos.y - 1));
      }

      // The 3 x 3 blocks around the midpoint of every pair of yland centres are seeded as well.
      for (int i = 0; i < settings.mYlandCenters.Length; i++) {
        for (int j = i + 1; j < settings.mYlandCenters.Length; j++) {
          Vector2 mid = (settings.mYlandCenters[i].Position + settings.mYlandCenters[j].Position) / 2;

          VectorI2 pos = new VectorI2(Mathf.RoundToInt(mid.x / 0.75f / m_mapBlockWidthInMetres), Mathf.RoundToInt(mid.y / 0.75f / m_mapBlockWidthInMetres));
          originals.Add(pos);
          originals.Add(new VectorI2(pos.x + 1, pos.y));
          originals.Add(new VectorI2(pos.x - 1, pos.y));
          originals.Add(new VectorI2(pos.x, pos.y + 1));
          originals.Add(new VectorI2(pos.x, pos.y - 1));
          originals.Add(new VectorI2(pos.x + 1, pos.y + 1));
          originals.Add(new VectorI2(pos.x - 1, pos.y - 1));
          originals.Add(new VectorI2(pos.x - 1, pos.y + 1));
          originals.Add(new VectorI2(pos.x + 1, pos.y - 1));
        }
      }



      // initialize todo queue
      foreach (VectorI2 p in originals) {
        VectorI2 i = new VectorI2(p.x, p.y);
        todo.Enqueue(i);
        touched.Add(i);
      }

      VectorI2[] candidates = new VectorI2[4];

      // flow over blocks
      int minX = int.MaxValue;
      int minZ = int.MaxValue;
      int maxX = int.MinValue;
      int maxZ = int.MinValue;

      int numberOfProcessedBlocks = 0;

      bool extendTheInteresting = false;

      while (todo.Count > 0) {
        numberOfProcessedBlocks++;
        VectorI2 block = todo.Dequeue();

        minX = Math.Min(minX, block.x);
        minZ = Math.Min(minZ, block.y);
        maxX = Math.Max(maxX, block.x);
        maxZ = Math.Max(maxZ, block.y);

        // Blocks that report interesting surroundings spread to their four direct neighbours; the
        // others are remembered as the edge of the explored area.
        bool surroundingsInteresting = GenerateVoronoiPointsForBlock(block, landPoints, seaPoints);
        if (surroundingsInteresting) {
          candidates[0] = new VectorI2(block.x + 1, block.y);
          candidates[1] = new VectorI2(block.x - 1, block.y);
          candidates[2] = new VectorI2(block.x, block.y + 1);
          candidates[3] = new VectorI2(block.x, block.y - 1);

          for (int i = 0; i < candidates.Length; i++)
            if (!touched.Contains(candidates[i])) {
              touched.Add(candidates[i]);
              todo.Enqueue(candidates[i]);
            }
        }
        else {
          // Only blocks from the first phase are recorded; blocks reached by the extension are not
          // used to extend further.
          if (!extendTheInteresting) interestingBlocks.Add(block);
        }

        // Runs once, when the first flood empties. The extension blocks are then processed like
        // any other and can spread on if they are interesting.
        if (todo.Count == 0 && !extendTheInteresting) {
          extendTheInteresting = true;
          // append border around interesting blocks + some margin to be close to be sure to check blocks
          // with huge voronoi pieces, that are in fact spanned throug more blocks
          // for every point in interestingBlocks
          //     for (every point around) 
          //         if (!ContainsKey(intaresting))
          //             if (DistanceToOriginal < 3.5)
          //                 extend queue                               
          foreach (var ib in interestingBlocks) {
            for (int i = -4; i <= +4; i++) {
              VectorI2 spt;
              spt.x = ib.x + i;
              for (int j = -4; j <= +4; j++) {
                spt.y = ib.y + j;
                if (!touched.Contains(spt)) {
                  // Offsets inside the 9 x 9 window are kept only within a radius of 4.1 blocks;
                  // (4, 1) has length about 4.12 and is skipped, while (4, 0) is queued.
                  if (new Vector2(i, j).magnitude < 4.1f) {
                    touched.Add(spt);
                    todo.Enqueue(spt);
                  }
                }
              }
            }
          }
        }

      }

      m_blocksAnalyzed = numberOfProcessedBlocks;
      // Dimensions span the extreme blocks: minX -3 and maxX 4 give 8 blocks, and the rectangle
      // starts at x -300 and is 800 wide.
      m_blockCountInRow = maxX - minX + 1;
      m_blockCountInColumn = maxZ - minZ + 1;
      Rect interestingRect = new Rect(minX * m_mapBlockWidthInMetres, minZ * m_mapBlockWidthInMetres, (maxX - minX + 1) * m_mapBlockWidthInMetres, (maxZ - minZ + 1) * m_mapBlockWidthInMetres);

      return interestingRect;
    }

    /// <summary>
    /// Draws 25 positions inside the block and sorts them by height against Ground0Y: land points
    /// are always kept, sea points only with probability 0.6. Each sample uses two or three random
    /// draws, so the block processing order decides the point sets.
    /// </summary>
    bool GenerateVoronoiPointsForBlock(VectorI2 blockPos, List<Vector2> landPoints, List<Vector2> seaPoints) {
      float xMin = blockPos.x * m_mapBlockWidthInMetres;
      float xMax = xMin + m_mapBlockWidthInMetres;
      float yMin = blockPos.y * m_mapBlockWidthInMetres;
      float yMax = yMin + m_mapBlockWidthInMetres;

      int numberOfLandProcessed = 0;
      int numberOfSeaProcessed = 0;

      for (int i = 0; i < m_pointsPerBlock; i++) {
        float tryX = m_fastRandom.Range(xMin, xMax);
        float tryY = m_fastRandom.Range(yMin, yMax);

        float realHeight = m_heightMapGenerator.GetRealHeight(tryX, tryY);

        // A height equal to Ground0Y counts as land.
        if (realHeight >= m_Ground0Y) {
          numberOfLandProcessed++;
          landPoints.Add(new Vector2(tryX, tryY));
        } else { // "land is not allowed to go under water"
          numberOfSeaProcessed++;
          // add points only if rand(0, 1) < given coefficient - overall density of origins in sea saving purpose
          if (m_fastRandom.randomFloatAbs() < m_seaPointsSurviveRatio) {
            seaPoints.Add(new Vector2(tryX, tryY));
          }
        }
      }

      // the 0.7f is limit of number of sea points (25pts) -> 17.5pts
      // if less, continue, sea is deep and there is no need to be detailed about biotopes
      return numberOfLandProcessed > 0 || numberOfSeaProcessed < 25 * m_seaPointsMinLimitToStopExploring;
    }

    /// <summary>
    /// Animal spawns per block, filled by the biotope rules and cave generation and handed out
    /// through CreateExportData.
    /// </summary>
    Dictionary<VectorI3, List<AnimalBlockData>> m_animalsOccurences;
  }
}
