/*
 * Acts as a static access point for the running game. It holds the lifecycle phase and its events,
 * mode and server flags, the current GameState and local state, shortcuts to singleton managers,
 * and helpers that spawn, store, despawn or destroy entities and edit single voxels. OnBeginPlay
 * resets the state, sets the phase to Loading and installs empty event delegates. SetCurrentPhase
 * then raises OnGameReady on entering Running and OnCleanupStart on entering CleaningUp.
 * ClearGlobalsOnEndPlay nulls the state and events. Most accessors read GameState or a singleton
 * without null checks.
 */
using System;
using System.Collections.Generic;
using Base.Assets;
using TerrainEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using ylands.gui;
using ylands.persistence;
using ylands.scripts;

namespace ylands
{
	public class g
	{
		/// <summary>
		/// The events start with an empty handler so SetCurrentPhase can invoke them without a null
		/// check, until ClearGlobalsOnEndPlay nulls them.
		/// </summary>
		public static event Action OnGameReady = () => { };
		public static event Action OnCleanupStart = () => { };
		/// <summary>
		/// A plain delegate field rather than an event, so any code may reassign or invoke it.
		/// </summary>
		public static Action OnStartedPlaying = () => { };

        static bool _isDedicatedServer;

        
        /// <summary>
        /// Runs once at load, before the first scene, and sets the flag when the dedicatedserver
        /// command-line switch is present; WithUi is its inverse.
        /// </summary>
        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad, Order = -1)]
        static void RuntimeInitialize() 
        {
            if (Commandline.Has("dedicatedserver")) 
            {
                _isDedicatedServer = true;
            }
        }


        public static bool IsGameEditorMode => CGameModeManager.IsGameEditorMode;
		public static bool IsScenarioEditorMode => CGameModeManager.IsScenarioEditorMode;
        public static bool IsClient => CGameModeManager.IsClient;
        public static bool IsMaster => CGameModeManager.IsMaster;
        public static bool IsDedicatedServer => _isDedicatedServer;
        public static bool WithUi => !_isDedicatedServer;

        
        public static IGameMode Mode => CGameModeManager.Mode;

        /// <summary>
        /// Only !null while playing ylands or genesys
        /// </summary>
        public static ClientGameState LocalState;

        /// <summary>
        /// The current GameState, or null if we are in a phase where that isn't set up.
        /// To check for whether we are in such a phase, check g.isGameReady instead.
        /// </summary>
        public static GameState GameState;

        /// <summary>
        /// Assigning this public field directly changes the phase without raising OnGameReady or
        /// OnCleanupStart; only SetCurrentPhase raises them.
        /// </summary>
        public static GameLifecyclePhase _currentPhase;

        protected g()
        {
        }

        /// <summary>
        /// True if the player is currently not allowed to modify Terrain and Objects. Must Be false for loading/saving games
        /// </summary>
		public static bool IsInStarterScene => SceneManager.GetActiveScene().buildIndex == 1;

        public static PlayScenarioScripts PlayScripts => GameState.World._scenarioData;
        public static EditScenarioScripts EditScripts => GameState.EditScenarioScripts;
        /// <summary>
        /// Editing scripts are used only in the scenario editor when the game editor is not also
        /// active; every other mode uses the world's play scripts.
        /// </summary>
        public static CommonScenarioScripts CurrentScripts => IsScenarioEditorMode && !IsGameEditorMode ? GameState.EditScenarioScripts : PlayScripts;

        /// <summary>
        /// Return either Player or null
        /// </summary>
        public static Player Player => LocalState != null ? LocalState.Player : null;

        /// <summary>
        /// iterate this player list to handle all players in the game
        /// </summary>
        public static List<Player> Players => GameState.World.PlayersWithGo;

        /// <summary>
        /// Use this if you need acces to the entire List, but avoid creating extra garbage in the process
        /// </summary>
        public static List<Player> PlayersAsList => GameState.World.PlayersWithGo;

		public static T LoadResource<T>(string path) where T : UnityEngine.Object
        {
            return AssetManager.Instance.Load<T>(path);
        }

        /// <summary>
        /// Use this function to spawn new Static Entities at runtime
        /// </summary>
        public static void SpawnStaticEntity(SpawnJob entityActivation, bool bSpawnImmediate, Entity storage = null)
        {
            Entity entity = entityActivation.Entity;
            // An entity not yet in a world is added to the current one under the given storage.
            // One already in a world is moved to its current position and orientation with the
            // job's flags, given the storage and sent _int.spawned.
            if (entityActivation.Entity.World == null)
            {
                var world = World;
                entityActivation.Entity.AddToWorld(world, storage);
            }
            else
            {
                WuMoveStaticEntity.Fire(entityActivation.Entity, entityActivation.Entity.Position, entityActivation.Entity.Orientation, entityActivation.Flags);
                // local only stuff (later RPC equivalents):
                entity.SetStorage(storage, IsMaster);
                entity.HandleEvent("_int.spawned", null);
            }

            // Taking the block from the storage entity when one is given places a stored entity in
            // its container's block.
            WorldBlockData storageBlock = (storage ?? entityActivation.Entity).Block;

            TerrainBlock largeBlock = storageBlock.TerrainBlock;
            // Returns without spawning when there is no terrain block or no entity block data; the
            // world changes above have already happened.
            if (largeBlock == null)
            {
                return;
            }
            EntityProcessor.EntityBlockData entityBlockData = largeBlock.GetUserData<EntityProcessor.EntityBlockData>(typeof(EntityProcessor.EntityBlockData));
            if (entityBlockData == null)
            {
                return;
            }
            // Spawns at once through EntityProcessor, or queues the job on the block's SpawnList.
            if (bSpawnImmediate)
            {
                EntityProcessor.SpawnStaticEntity(entityActivation, entityBlockData, World.TerrainInfo);
            }
            else
            {
                entityBlockData.SpawnList.Add(entityActivation);
            }
        }

        public static void StoreAndDespawnStaticEntity(Entity entity, Entity storage, bool bRemoveFromOldStorage)
        {
            // Read before SetStorage so the despawn event depends on whether the entity had a
            // storage block before the move.
            WorldBlockData oldStorageBlock = entity.StorageBlock;

            if (entity.GO != null)
            {
                entity.URemoveGO();
            }

            entity.SetStorage(storage, bRemoveFromOldStorage);

            // Only the master raises _int.despawned, and only for an entity that had a storage
            // block.
            if (oldStorageBlock != null && IsMaster)
            {
                // tell the entity about the stuff:
                entity.HandleEvent("_int.despawned", null);
            }
        }

        public static void DestroyEntity(Entity entity, bool bDespawnImmediate)
        {
            entity.Destroy();
        }

        public static bool IsCleaningUp => _currentPhase == GameLifecyclePhase.CleaningUp;

        public static bool IsGameReady => _currentPhase == GameLifecyclePhase.Running;

        /// <summary>
        /// Compares numeric enum values, so it relies on the declaration order of the phases:
        /// Loading itself counts, Running does not.
        /// </summary>
        public static bool IsLoading { get { return (int)_currentPhase >= ((int)GameLifecyclePhase.Loading) && (int)_currentPhase < ((int)GameLifecyclePhase.Running); } }

        public static WorldData World => GameState.World;

        public static void ModifyOneVoxelSlow(
            TerrainBlock Block, int x, int y, int z, byte Type, float Volume, VoxelModificationType ModType,
            VoxelModificationPayload payload)
        {
            if (Block == null)
                return;

            // Creates a modification source for the block and adds one voxel at (x, y, z) with the
            // given volume; the source is disposed when the using block ends.
            using (DirectTerrainModificationSource terrainModificationSource = DirectTerrainModificationSource.New(Block, ModType, payload))
                terrainModificationSource.Add(x, y, z, Volume);
		}

		public static CFrameInputCollector InputCollector => CFrameInputCollector.Instance;

		public static CController Controller => CControls.Instance.ActiveController;

		public static COutlineController OutlineController => COutlineController.Instance;

		public static DataSource DB => DataSource.Instance;

        public static Camera Camera
        {
            get
            {
                // Returns null instead of throwing when there is no camera manager or no active
                // camera.
                if (CCameraManager.Instance == null || CCameraManager.Instance.activeCamera == null)
                {
                    return null;
                }
                return CCameraManager.Instance.activeCamera.GetCamera();
            }
        }

		public static CCameraManager CameraMgr => CCameraManager.Instance;

		/// <summary>
		/// Null when the mode manager does not exist or has no edit mode.
		/// </summary>
		public static GenesysEditor Editor => CGameModeManager.Instance != null && CGameModeManager.Instance.EditMode != null ? CGameModeManager.Instance.EditMode.Editor : null;

        public static void DisableSpecialModes()
        {
            Placer.Disable();
            CopyPaster.Disable();
            WirePutter.Disable();
        }

		public static CPlacingPreviewMode Placer => CPlacingPreviewMode.Instance;

		public static CCopyPasteMode CopyPaster => CCopyPasteMode.Instance;

		public static CPutWireMode WirePutter => CPutWireMode.Instance;

		public static MachineOperatingMode MachineOperatingMode => MachineOperatingMode.Instance;

		public static CPlayerFocus Focusables => CPlayerFocus.Instance;

		public static CActorPlayerControl ActorControl => CActorPlayerControl.Instance;

		public static CInputFocus InputFocus => CInputFocus.Instance;

		public static Constants Constant => Constants.Instance;

        public static YSaveManager Saves => YSaveManager.Instance;

        public static LanguageManager LangManager => LanguageManager.Instance;

        /// <summary>
        /// Drops both states and every event subscriber. The events stay null until OnBeginPlay, so
        /// SetCurrentPhase must not enter Running or CleaningUp before that.
        /// </summary>
        public static void ClearGlobalsOnEndPlay()
        {
            GameState = null;
            LocalState = null;
            OnCleanupStart = null;
            OnGameReady = null;
            OnStartedPlaying = null;
        }



        /// <summary>
        /// Prepares a new session. It clears both states, sets Loading without raising events, and
        /// installs fresh empty delegates, which also drops subscribers from an earlier session.
        /// </summary>
        public static void OnBeginPlay()
        {
            GameState = null;
            LocalState = null;

            _currentPhase = GameLifecyclePhase.Loading;

            OnStartedPlaying = () => { };
            OnCleanupStart = () => { };
            OnGameReady = () => { };
        }

        /// <summary>
        /// Raises events only on a real change: Loading to Running fires OnGameReady once, a second
        /// Running call does nothing, and Running to CleaningUp fires OnCleanupStart. Other phases
        /// are only recorded.
        /// </summary>
        public static void SetCurrentPhase(GameLifecyclePhase phase)
        {
            if (phase == _currentPhase)
            {
                return;
            }

            _currentPhase = phase;

            if (phase == GameLifecyclePhase.Running)
            {
                OnGameReady();
            }
            else if (phase == GameLifecyclePhase.CleaningUp)
            {
                OnCleanupStart();
            }
        }
    }
}
