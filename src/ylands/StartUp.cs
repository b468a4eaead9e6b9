/*
 * Starts a game session in a Unity scene. Awake installs the pending game mode, chooses a
 * world-update dispatcher and resets global callbacks. The Start coroutine then steps the mode
 * through its lifecycle events while it builds the world engine and the gameplay systems. When a
 * UI exists, it also builds the local player state and the water depth map. The mode hands values
 * back through Box holders that it fills during each lifecycle coroutine. Every system or prefab
 * added here is awoken at once and pushes its undo action onto TearDownSequence.
 */
namespace ylands
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Base.Assets;
  using gui;
  using mp;
  using persistence;
  using scripts;
  using UnityEngine;
  using Debug = UnityEngine.Debug;
  using Object = UnityEngine.Object;
  using Random = UnityEngine.Random;
  using WorldEngine = TerrainEngine.WorldEngine;

  public class StartUp : MonoBehaviour
  {
    /// <summary>
    /// Awake consumes and clears this value, so it applies to one StartUp instance only and must be
    /// set again before the next one.
    /// </summary>
    public static IGameMode Starter;
    public static float LastStartSeconds;
    /// <summary>
    /// Holds undo actions from AddOIElement, AddObject and AddObjectDirect. Because it is a stack,
    /// the most recently added item comes off first.
    /// </summary>
    public readonly Stack<Action> TearDownSequence = new Stack<Action>();

    static void PreloadArtkitSounds()
    {
      foreach (ArtKit kit in g.DB.ArtKits)
      {
        var clips = kit.AudioEffectPoint.Clips;
        clips = kit.AudioEnd.Clips;
        clips = kit.AudioStart.Clips;
      }
    }

    private void Awake()
    {
      // The mode is installed first so that Start can read it back through CGameModeManager.Mode.
      CGameModeManager.SetMode(Starter);
      Starter = null;
      WorldUpdateDispatcher.ClearDispatchers();

      // Only the master gets a dispatcher bound to the server's connections. Every other instance
      // shares the empty dispatcher.
      if (g.IsMaster)
        WorldUpdateDispatcher.CurrentDispatcher = new ServerWorldUpdateDispatcher { Connections = Server.Instance.Connections };
      else
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;

      LastStartSeconds = Time.realtimeSinceStartup;
      Debug.Log("EnteredYlands");
      AudioListener.volume = 0;
      QualitySettings.vSyncCount = 0;
      // Subscriber lists and local callbacks are reset before g.OnBeginPlay and the BeginPlay
      // auto-invoke callbacks run, so those run against a fresh state.
      WorldUpdateSubscription.ClearAllSubscribers();
      LocalCallbacks.OnBeginPlay();
      DataSource.InitSingleton();
      g.OnBeginPlay();
      PreloadArtkitSounds();
      AutoInvokeMethod.ExecuteCallbacks(AutoInvocationPoint.BeginPlay);

      // Entity fading stays off during loading. LoadLocalStateCoro switches it back on once the
      // loading screen starts hiding.
      EntityFade.GlobalEnableEntityFade = false;

      AddSystem<YlandSceneCoroutineHost>();
      GC.Collect();
      if (!g.WithUi)
      {
        Destroy(GameObject.Find("YGUICanvas"));
        Destroy(GameObject.Find("SilverLiningPrefab"));
        Destroy(GameObject.Find("InfiniteUnterwaterGeom"));
        Destroy(GameObject.Find("InfiniteOcean"));
      }
      else
      {
        AddSystem<CInputFocus>();
      }
    }

    /// <summary>
    /// Returns true only for the animation-locked and fly motion types.
    /// </summary>
    public static bool HasStickyPosition(Player player)
    {
      return player.Motion.Type == MotionType.ANIMATION_LOCKED
          || player.Motion.Type == MotionType.FLY;
    }

    /// <summary>
    /// Gives WaterManager a depth texture and its world placement. It decodes a PNG cached in the
    /// save data, or generates the map and caches it back. Start launches this without waiting for
    /// it.
    /// </summary>
    private IEnumerator PrepareWaterDepthMapCoro(HeightMapGenerator hmGen, YlandSettings settings, ScenarioSettings scenario)
    {
      // Biome areas that generate no sea skip the depth map and only enable the WaterManager.
      if (!settings.DB.GetBiomeArea(settings.mBiomeAreaID).GenerateSea) {
        FindObjectOfType<WaterManager>().enabled = true;
        yield break;
      }

      Texture2D waterDepthMapTexture = null;
      Vector2 mapSize = new Vector2();
      Vector2 mapPosition = new Vector2();
      CommonSaveData commonSave = null;
      // The scenario editor reads the exact yland save of the scenario world. Every other mode
      // reads the save for these settings.
      if (g.Mode is GameScenarioEditMode)
        commonSave = g.Saves.GetScenarioSaveData(scenario).LoadScenarioWorld().ExactYland;
      else
        commonSave = g.Saves.GetSaveData(settings);

      ArraySegment<byte> waterDepthMapBytes = commonSave.WaterDepthMapBytes.GetAsZeroBasedBlock();
      mapSize = commonSave.mWaterDepthMapWorldSize;
      mapPosition = commonSave.mWaterDepthMapWorldPos;

      // The 4x4 size is only a starting size, because LoadImage resizes the texture to match the
      // decoded image.
      if (waterDepthMapBytes.IsValid())
      {
        yield return null;
        waterDepthMapTexture = new Texture2D(4, 4);
        waterDepthMapTexture.LoadImage(waterDepthMapBytes.Array);
      }
      else
      {
        // Builds a 1024x1024 map (1,048,576 pixels) into depthMapRaw. The loop polls the returned
        // progress function once per frame until it reaches 1.
        const int depthMapResolution = 1024 * 1;
        Color32[] depthMapRaw = new Color32[depthMapResolution * depthMapResolution];
        Func<float> QueryProgress = MapAnalyzer.CreateDepthMapAsync(settings, hmGen, depthMapResolution, depthMapRaw);

        while (QueryProgress() < 1)
          yield return null;

        // These values replace the position and size read from the save above.
        MapAnalyzer.GetWaterDepthTextureMetaData(settings, out mapPosition, out mapSize);
        waterDepthMapTexture = new Texture2D(depthMapResolution, depthMapResolution, TextureFormat.ARGB32, false);
        waterDepthMapTexture.SetPixels32(depthMapRaw);
        yield return null;
        // Writes the map back as PNG together with its placement. When this save data is read
        // again, the valid-bytes branch above is taken instead of regenerating.
        commonSave.SetWaterDepthMapData(waterDepthMapTexture.EncodeToPNG().MakeSegment(), mapPosition, mapSize);
      }
      yield return null;

      waterDepthMapTexture.Apply();

      yield return null;

      WaterManager manager = FindObjectOfType<WaterManager>();
      manager.SetWaterDepthMapData(waterDepthMapTexture, mapPosition, mapSize);
    }

    /// <summary>
    /// Starts the mode's coroutine for evt, or returns null when the mode has none. Yielding that
    /// null still waits one frame, so each event pauses the caller for at least a frame.
    /// </summary>
    private Coroutine IssueLifecycleEvent(IGameMode mode, GameModeLifecycleEvent evt, object data)
    {
      IEnumerator coro = mode.ProcessLifecycleEventCoro(evt, data);
      if (coro != null)
        return StartCoroutine(coro);
      return null;
    }

    private IEnumerator Start()
    {
      IGameMode gameStarter = CGameModeManager.Mode;
      // Coroutines cannot take out parameters, so the mode writes the game state into this Box
      // while its lifecycle coroutine runs.
      Box<GameState> outGameState = new Box<GameState>(null);
      yield return IssueLifecycleEvent(gameStarter, GameModeLifecycleEvent.Start_RetrieveGameState, outGameState);
      GameState state = outGameState.value;
      g.GameState = state;

      YlandSettings settings = state.Settings;
      ScenarioSettings scenario = state.Scenario;
      WorldData world = state.World;
      if (Server.Instance) // NOTE: Server loading replaces g.GameState.World
        Server.Instance.SetGameState(state);

      // UpdateLoop is added only after g.GameState is assigned. From then on, its Update simulates
      // the world every frame.
      gameObject.AddComponent<UpdateLoop>();
      ReportStartingInfo(state);
      world._SetReplicationCounters(g.IsMaster ? 1 : 0);
      if (Application.isEditor)
        GroupUnitGameObjects(g.World);

      WorldEngineStarter engineStarter = new WorldEngineStarter(world, g.WithUi);
      WorldEngine we = engineStarter.Engine;

      // A local state exists only with a UI. A client wires it to the Client's world-update
      // batches and message queue; any other instance gives it its own queues.
      if (g.WithUi)
      {
        if (g.IsClient) { 
          Client client = FindObjectOfType<Client>();
          g.LocalState = new ClientGameState(state, null, client.WorldUpdateBatches, client.Messages);
        } else
          g.LocalState = new ClientGameState(state, new Queue<WorldUpdate>(), null, new Queue<ServerToClientMessage>());

        StartCoroutine(PrepareWaterDepthMapCoro(we.GetUserData<HeightMapGenerator>(), settings, scenario));
      }

      yield return StartCoroutine(InitializeGameSystemsCoro(world, we));
      yield return null;
      engineStarter.Start();
      yield return IssueLifecycleEvent(gameStarter, GameModeLifecycleEvent.Start_OnWorldEngineStarted, null);

      // Without a UI there is no local state to load, so the phase moves straight to Running.
      if (g.LocalState != null)
        yield return StartCoroutine(LoadLocalStateCoro(gameStarter, state, g.LocalState));
      else
        g.SetCurrentPhase(GameLifecyclePhase.Running);

        g.World.StartSimulation();
      yield return IssueLifecycleEvent(gameStarter, GameModeLifecycleEvent.Start_BeginSimulation, null);

      DrmWatcher.Instance.StartTrialTimer();
      YlandsSceneStats.Instance.Running = true;
      Analytics.ReportMissionStarted(settings, YlandSession.SessionGuid, g.Player, g.IsClient);
      AddUnityEditorDebugObjects();
    }

    /// <summary>
    /// Obtains the local player from the mode and sets up its area of interest and the terrain
    /// visual systems. It then waits for g.Player, shows the entering-world progress and hides the
    /// loading screen.
    /// </summary>
    private IEnumerator LoadLocalStateCoro(IGameMode gameStarter, GameState state, ClientGameState localstate)
    {
      WorldEngine we = state.World.Engine;

      Box<Player> outPlayer = new Box<Player>(null);
      yield return IssueLifecycleEvent(gameStarter, GameModeLifecycleEvent.Start_RetrieveLocalPlayer, outPlayer);
      Player player = outPlayer.value;

      we.LoadingStrategy = we.GetYlandsLoadStrategy();

      PlayerAreaOfInterest locus;
      // On the master, the area of interest comes from a local server connection that writes into
      // the local state's world-update queue. Elsewhere, an existing locus is reused or a new one
      // is built and registered with the load strategy.
      if (g.IsMaster)
      {
        Server server = Server.Instance;
        ServerToClientConnection conn =  server.CreateLocalConnection(player.SelrovelID, g.LocalState._localWorldUpdates);

        // The connection's area of interest is cast afterwards, so it must be a
        // PlayerAreaOfInterest or the cast throws.
        WuPlayerCharacterChange.Fire(conn, player);
        locus = (PlayerAreaOfInterest)conn.AreaOfInterest;
      }
      else
      {
        locus = localstate.Locus;
        if (locus == null)
          locus = new PlayerAreaOfInterest(player, state.World.TerrainInfo, state.World.Settings);
        we.GetYlandsLoadStrategy().AddAreaOfInterest(locus);
      }

      localstate.Locus = locus;
      {
        // Setup systems
        TerrainEngine.WorldEngine engine = state.World.Engine;
        engine.GetWorldVisibility().VisibilityArea = locus;  // Needs to be Setup before initializing others
        CTerrainModificationVisual mod = engine.RootGameObject.AddComponent<CTerrainModificationVisual>();
        mod.Initialize( engine.GetModificationInterface());
        TerrainProcessorUpdate procUpdate = engine.RootGameObject.AddComponent<TerrainProcessorUpdate>();
        procUpdate.Processor = engine.GetTerrainProcessor();
        procUpdate.Visibility = engine.GetWorldVisibility();
        // The mesh manager is registered on the engine before FlashEntityOnHit is built, because
        // FlashEntityOnHit reads it back through GetCombinedMeshManager.
        CombinedMeshManager meshMgr = engine.RootGameObject.AddComponent<CombinedMeshManager>();
        meshMgr.Initialize(state.World, engine, engine.GetWorldVisibility());
        YlandsWorldEngineExt.SetCombinedMeshManagerManager(engine, meshMgr);

        // Rest other things to setup
        new FlashEntityOnHit(state.World, engine.GetCombinedMeshManager());
      }

      // Polls once per frame with no timeout until g.Player is assigned.
      while (g.Player == null)
        yield return null;

      yield return IssueLifecycleEvent(gameStarter, GameModeLifecycleEvent.Start_OnLocalPlayerAssigned, null);
      g.SetCurrentPhase(GameLifecyclePhase.Running);

      // Shows two seconds of progress by mapping the remaining time to 0..1. For example, 0.5 s in
      // gives 1 - 1.5 / 2 = 0.25, and the deadline gives 1.
      float tGoAhead = Time.realtimeSinceStartup + 2;
      gui.YGUILoadingScreen.SetLoadingProgressStage(LocalizeExt.LocalizeBase("loadingScreen.enteringWorld", false), () => 1 - (tGoAhead - Time.realtimeSinceStartup) / 2);
      while (tGoAhead > Time.realtimeSinceStartup)
        yield return null;
      gui.YGUILoadingScreen.SetLoadingProgressStage(null, null);

      // The splash appears only for the Funfair scenario when the PaxE17Promo flag is set. It also
      // stops the callback from calling g.OnStartedPlaying.
      bool showPaxSplash = g.GameState.Scenario.Guid == YSaveManager.FunfairGuid && GameConfig.GetBool("PaxE17Promo");
      Callback onLoadingScreenHidden = default(Callback);
      // In the scenario editor the callback stays default, so hiding the loading screen runs none
      // of these steps.
      if (!g.IsScenarioEditorMode)
      {
        onLoadingScreenHidden = new Callback((o) =>
                {
                  // Do it after everything's loaded, so APS don't see coops with 0 players
                  if (CGUIPanelLifeModeYlandListOnline.HostingSelected)
                  {
                    g.GameState.Settings.mNetworkVisibility = NetworkGameVisibility.LAN_AND_INTERNET;
                    CSingleton<YGUIIngameMenu>.Instance.ConfigPanels.ConfigPanelTop.OnOpenOnline();
                  }

                  gui.g.YCanvasGUI.m_HotbarPanel.SetVisible(true);
                  if (!showPaxSplash)
                    g.OnStartedPlaying();
                }, null);
      }

      CSingleton<CCameraManager>.Instance.activeCamera.MorphFromLoading(1f);
      if (showPaxSplash)
        gui.g.PanelManager.ShowPanel(gui.g.YCanvasGUI.ScenarioStartScreenPanel);

      // Fades the loading screen out over 0.5 seconds and passes in the callback built above.
      CSingleton<YGUILoadingScreen>.Instance.Enable(false, 0.5f, onLoadingScreenHidden);

      CSingleton<YGUILoadingScreen>.Instance.OnLoadingStateChange = (CSingleton<YGUILoadingScreen>.Instance.DefaultOnLoadingStateChange);

      // Fading comes back only once the loading screen starts hiding. Tracked key state is cleared
      // so that keys recorded during loading are dropped.
      EntityFade.GlobalEnableEntityFade = true;
      CControls.ClearAllTrackedKeyState();
    }

    private void AddUnityEditorDebugObjects()
    {
    }

    /// <summary>
    /// Semi-hacky, but organization in transform hierarchy make navigating in Unity projects much easier
    /// </summary>
    void GroupUnitGameObjects(WorldData world)
    {
      // Throws when no Level_Dynamic object exists, because Find then returns null.
      Transform parent = GameObject.Find("Level_Dynamic").transform;
      // Only units whose transform has no parent are moved. Entities that already have a parent
      // keep it.
      world.OnEntityGoAssigned += (entity) => {
          if (entity is Unit && UnityObjectExtensions.IsNull(entity.Transform.parent))
            entity.Transform.parent = parent;
      };
    }

    public void SetupLayerCollisions()
    {
      // Needs to pass through Unit pass
      Physics.IgnoreLayerCollision(g.Constant.LayerFallingTree, g.Constant.LayerUnits);
      Physics.IgnoreLayerCollision(g.Constant.LayerFallingTree, g.Constant.LayerHelperObjects);

      // Unit collides only with terrain
      Physics.IgnoreLayerCollision(g.Constant.LayerUnits, g.Constant.LayerUnits);
      Physics.IgnoreLayerCollision(g.Constant.LayerUnits, g.Constant.LayerUnits);
      Physics.IgnoreLayerCollision(g.Constant.LayerUnits, g.Constant.LayerHelperObjects);

      Physics.IgnoreLayerCollision(g.Constant.LayerProjectile, g.Constant.LayerProjectile);

      // Editor camera
      Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerDefault);
      Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerUnits);
      Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerHelperObjects);
      Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerBuildings);
      Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerStaticInteractive);
      // In the scenario editor, the camera ignores terrain only while camera collision is
      // disabled; otherwise the third argument re-enables the collision.
      if (g.IsScenarioEditorMode)
        Physics.IgnoreLayerCollision(g.Constant.LayerEditorCamera, g.Constant.LayerTerrain, !g.Editor.CameraCollisionEnabled);
    }

    /// <summary>
    /// Builds an inactive hierarchy under a root named structuresName. It holds one line per
    /// passage, red and white spheres at one passage's ends, and a wire block plus a centre sphere
    /// per room. Nothing is created when there are no passages and no rooms.
    /// </summary>
    private void GenerateCaveSystemsGameObjects(string structuresName, CaveData caveData, Color passageColor)
    {
      List<ICavePassage> passages = caveData.GetCavePassages();
      List<CaveRoom> rooms = caveData.GetCaveRooms();

      if (passages.Count == 0 && rooms.Count == 0)
        return;

      GameObject structures = new GameObject(structuresName);
      structures.SetActive(false);

      // Four separate copies of one material: one for passage lines, one for each entrance sphere
      // and one for rooms.
      Material wireMatG = Object.Instantiate(AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid"));
      Material wireMatR = Object.Instantiate(AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid"));
      Material wireMatW = Object.Instantiate(AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid"));
      Material wireMatY = Object.Instantiate(AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid"));

      GameObject passagesObj = new GameObject("Passages");
      passagesObj.transform.parent = structures.transform;

      if (passages.Count > 0)
      {
        // Defaults to the first passage and is replaced by any passage with ShapeId 1. When
        // several have that ID, the last one wins.
        ICavePassage filterUnit = passages[0];
        foreach (ICavePassage passage in passages)
        {
          String passageText;

          // The label uses the vein type name when the biotope ID has no entry, and the biotope
          // name otherwise. Two height ratios show as a range: shape 3 of type T with ratios 0.2
          // and 0.8 and name N gives "3 N (T): HR0.2 - 0.8".
          if (g.DB.GetBiotope((passage as ICaveShape).BiotopeId) == null)
          {
            if (passage.GetHeightRatiosCount() == 2)
              passageText = string.Format("{0} {4} ({1}): HR{2} - {3}", (passage as ICaveShape).ShapeId, (passage as ICaveShape).GetShapeType(),
              passage.GetHeightRatio(0), passage.GetHeightRatio(1), g.DB.GetVein((passage as ICaveShape).Vein).VeinType.Name);
            else
              passageText = string.Format("{0} {3} ({1}): HR{2}", (passage as ICaveShape).ShapeId, (passage as ICaveShape).GetShapeType(), passage.GetHeightRatio(0),
                g.DB.GetVein((passage as ICaveShape).Vein).VeinType.Name);
          }
          else
          {
            if (passage.GetHeightRatiosCount() == 2)
              passageText = string.Format("{0} {4} ({1}): HR{2} - {3}", (passage as ICaveShape).ShapeId, (passage as ICaveShape).GetShapeType(),
                passage.GetHeightRatio(0), passage.GetHeightRatio(1), g.DB.GetBiotope((passage as ICaveShape).BiotopeId).Name);
            else
              passageText = string.Format("{0} {3} ({1}): HR{2}", (passage as ICaveShape).ShapeId, (passage as ICaveShape).GetShapeType(), passage.GetHeightRatio(0),
                g.DB.GetBiotope((passage as ICaveShape).BiotopeId).Name);
          }

          GameObject passageObj = new GameObject(passageText);
          passageObj.transform.parent = passagesObj.transform;
          passageObj.transform.position = passage.StartPoint;
          GameObjectUtil.CreateLine(passage.StartPoint, passage.EndPoint, passageObj.transform, wireMatG, passageColor, 0.03f);

          if ((passage as ICaveShape).ShapeId == 1)
            filterUnit = passage;
        }

        GameObject entranceS = GameObjectUtil.CreateWireSphere(filterUnit.StartPoint, 0.5f, 10, structures.transform, wireMatR, Color.red, 0.05f);
        entranceS.name = "Cave entrance S";
        entranceS.transform.position = filterUnit.StartPoint;

        GameObject entranceE = GameObjectUtil.CreateWireSphere(filterUnit.EndPoint, 0.5f, 10, structures.transform, wireMatW, Color.white, 0.05f);
        entranceE.name = "Cave entrance E";
        entranceE.transform.position = filterUnit.EndPoint;
      }

      GameObject roomsObj = new GameObject("Rooms");
      roomsObj.transform.parent = structures.transform;
      if (rooms.Count > 0)
      {
        // Each room is drawn from its bounds as a wire block named by ShapeId, plus a sphere at
        // the bounds centre.
        foreach (CaveRoom room in rooms)
        {
          GameObject roomObj = GameObjectUtil.CreateWireBlock(room.GetBounds(), roomsObj.transform, wireMatY, Color.yellow, 0.01f);
          roomObj.name = string.Format("Room #{0}", (room as ICaveShape).ShapeId);

          GameObject roomObjC = GameObjectUtil.CreateWireSphere(room.GetBounds().center, 0.5f, 10,
            roomsObj.transform, wireMatY, Color.yellow, 0.01f);
          roomObjC.name = string.Format("Room #{0} Center", (room as ICaveShape).ShapeId);
          roomObjC.transform.position = room.GetBounds().center;
        }
      }
    }

    /// <summary>
    /// Places one named marker per yland center at sea water level, mapping the center's x to world
    /// x and its y to world z. Nothing is built without generated terrain.
    /// </summary>
    private void GenerateYlandCenterGameObjects()
    {
      if (g.GameState.Settings.NoGeneratedTerrain)
        return;

      GameObject structures = new GameObject("Yland centers");
      foreach (YlandCenter ylandCenter in g.GameState.Settings.mYlandCenters)
      {
        GameObject centerObj = new GameObject();
        centerObj.name = g.DB.GetBiomeArea(ylandCenter.Biome).Name + " [" + g.DB.GetYlandTheme(ylandCenter.Theme) + "] HEIGHT " + ylandCenter.IslandiseHeightMultiplier;
        centerObj.transform.parent = structures.transform;
        centerObj.transform.position = new Vector3(ylandCenter.Position.x, g.GameState.Settings.mSeaWaterLevel, ylandCenter.Position.y);
      }
    }

    private void GenerateYlandGameObjects()
    {
    }

    /// <summary>
    /// Encounters whose ID has no database entry are skipped. The label shows BlueprintID plus one,
    /// so blueprint 0 appears as (1).
    /// </summary>
    private void GenerateRandomEncounterGameObjects()
    {
      GameObject structures = new GameObject("Random Encounters");

      foreach (RandomEncounterOccurance re in g.GameState.Settings.mRandomEncounters)
      {
        if (g.DB.GetRandomEncounter(re.EncounterID) == null)
          continue;

        GameObject encounterObj = new GameObject(string.Format("{0} ({1})", g.DB.GetRandomEncounter(re.EncounterID).Name, re.BlueprintID + 1));
        encounterObj.transform.parent = structures.transform;
        encounterObj.transform.position = re.Position;
      }
    }

    private void ReportStartingInfo(GameState state)
    {
      YlandSettings settings = state.Settings;
      Debug.Log(LogFileUtility.GetSessionInfoString(settings.mName, settings.mSeed, g.IsMaster, g.IsScenarioEditorMode));
    }


    public static readonly Vector3 spawnSlackSpace = Vector3.up * 0.1f;

    /// <summary>
    /// Each AddSystem awakes its element immediately, so elements are initialised in the order
    /// listed here and torn down in reverse.
    /// </summary>
    private IEnumerator InitializeGameSystemsCoro(WorldData world, WorldEngine engine)
    {
      // NB: most of the stuff here is about loading Unity prefabs, it has nothing to do with the world
      SetupLayerCollisions();
      AddSystem<DelayedUnpooler>();

      AddSystem<CFPSCounter>();
      AddObject(AssetManager.Instance.Load("Prefabs/Essentials/GameTimeManager"));
      AddSystem<GameSaver>();

      AddSystem<CActorPlayerControl>();
      AddSystem<CAudioManager>();

      AddSystem<TerrainModificationFlusher>();
      AddSystem<ForcedUnityExecutor>();

      gameObject.AddComponent<ParticleEffectManager>();

      if (g.WithUi)
      {
        // Let the splash screen be shown, especially if edit mode starts fast
        yield return null;

        gameObject.AddComponent<CFrameInputCollector>();
        AddSystem<NullInputSink>(); // NOTE: FrameInputCollector needs this to collect any input at all.
                                    //    It just has to be a component on the same GameObject, as long
                                    //    as NO input sinks are registered it's perfect.

        AddSystem<HotbarRecipeAvailability>();
        AddSystem<CPlacingPreviewMode>();
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/RotationGizmo"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/TransGizmo"));

        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/3rdPersonCamera"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/FPSCamera"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/SkyCamera"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/FreeCamera"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/RotationCamera"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/SFXManager"));
        AddObject(AssetManager.Instance.Load("Prefabs/Essentials/ScreenshotManager"));

        AddSystem <CChat>();
        AddSystem<CCameraManager>();
        AddSystem<CDayTimeColorizer>();
        AddSystem <CEnvironmentAudioManager>();

        // These three are added only in the scenario editor.
        if (g.IsScenarioEditorMode)
        {
          AddSystem<CEditorFocus>();
          AddSystem<CSelectionInWorld>();
          AddObject(g.LoadResource<GameObject>("Prefabs/Essentials/SelectionBoxRenderer"));
        }
        AddSystem<COutlineController>();
        AddSystem<DrmDisplay>();
        AddSystem<CCopyPasteMode>();
        AddSystem<CPlayerFocus>();
        AddSystem<CPutWireMode>();
        AddSystem<MachineOperatingMode>();

        if (g.GameState.Scenario.Guid == YSaveManager.ExploreGuid)
        {
          new GameObject("BirdFlocksManager").AddComponent<BirdFlocksManager>();
        }

        Instantiate(AssetManager.Instance.Load<GameObject>("Prefabs/Water/InfiniteTerrainFloor"));
      }
    }

    /// <summary>
    /// MonoBehaviours cannot be created with new, so they are added as components on this
    /// GameObject; any other type is constructed directly. Either way, the element goes through
    /// AddOIElement.
    /// </summary>
    private void AddSystem<T>() where T : IOrderlyInitialized, new()
    {
      IOrderlyInitialized elem = null;
      if (typeof(T).IsSubclassOf(typeof(MonoBehaviour)))
        elem = gameObject.AddComponent(typeof(T)) as IOrderlyInitialized;
      else
        elem = new T();
      AddOIElement(elem);
    }

    public void AddOIElement(IOrderlyInitialized elem)
    {
      // Awake runs at registration time. The matching OIDestroy is pushed, so popping the stack
      // destroys elements in reverse order of addition.
      elem.OIAwake();
      TearDownSequence.Push(()=>elem.OIDestroy());
    }

    private void AddObject(UnityEngine.Object prefab)
    {
      // If the prefab is not a GameObject, go is null and the next line throws. Otherwise the
      // instance is placed at this object's origin, activated and queued for Destroy.
      GameObject go = Instantiate(prefab) as GameObject;
      go.transform.parent = transform;
      go.transform.localPosition = Vector3.zero;
      go.SetActive(true);
      TearDownSequence.Push(() => Destroy(go));
    }

    /// <summary>
    /// Works like AddObject but adopts an existing GameObject instead of instantiating one, so the
    /// caller's own object is destroyed on teardown.
    /// </summary>
    private void AddObjectDirect(GameObject go)
    {
      go.transform.parent = transform;
      go.transform.localPosition = Vector3.zero;
      go.SetActive(true);
      TearDownSequence.Push(() => Destroy(go));
    }

  }
}
