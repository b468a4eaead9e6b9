/*
 * Collects game-wide constants and the indices of Unity layers used for raycasts and collision
 * filtering. Initialize creates the single Instance and looks up each layer by its name in the
 * project settings. The Layer* properties return those indices, and the Mask* properties turn them
 * into bitmasks with 1 << layer, some combined with OR. Callers go through Instance, so Initialize
 * must have run first.
 */
using System;
using System.IO;
using UnityEngine;

namespace ylands
{
    public class Constants
    {
        /// <summary> Values of a boolean entity property. </summary>
        public const float TRUE = 1f;
        public const float FALSE = 0f;

        private int _layerStaticInteractive;

        private int _layerStaticBuilding;

        private int _layerGameLogic;

        private int _layerUnit;

        private int _layerPendingDespawn;

        private int _layerTerrain;

        private int _layerWater;

        private int _layerHelperObjects;

        private int _layerIgnoreRaycast;

        private int _layerEditorCamera;

        private int _layerProjectile;

        private int _layerFallingTree;

        private int _layerEnergyStream;

        private int _layerPlacingPreview;
        /// <summary>
        /// Unlike the expression-bodied values below, this is a plain instance field, so other code
        /// can change it at runtime.
        /// </summary>
        public float Gravity = 15f;

        public string RBInteractorObjectName = "RB Door Interactor";

        /// <summary>
        /// Null until Initialize runs, because it is only assigned there, so reading any member
        /// through it earlier throws a NullReferenceException.
        /// </summary>
        public static Constants Instance
        {
            get;
            private set;
        }

        public float WaterLevel => 0f;

        public float GridSize => 0.375f;

        public float DoubleClickDelay => 0.3f;

        /// <summary>
        /// Sets one bit per layer. For example, with Interactable at layer 8 and Buildings at 9,
        /// this is 256 | 512 = 768, which matches a collider on either layer.
        /// </summary>
        public int MaskAllStaticInteractive => 1 << _layerStaticInteractive | 1 << _layerStaticBuilding;

        public int LayerStaticInteractive => _layerStaticInteractive;

        public float DefaultReach => 1.5f;

        public int LayerDefault => 0;

        public int LayerUnits => _layerUnit;

        public int MaskUnits => 1 << _layerUnit;

        /// <summary>
        /// Adds the Actor layer bit to both static interactive layer bits.
        /// </summary>
        public int MaskAllInteractive => MaskUnits | MaskAllStaticInteractive;

        public int LayerPendingDestruction => _layerPendingDespawn;

        public string DynamicRootObjectName => "Level_Dynamic";

        public int LayerTerrain => _layerTerrain;

        public int LayerWater => _layerWater;

        public int LayerBuildings => _layerStaticBuilding;

        public int LayerEditorCamera => _layerEditorCamera;

        public int LayerProjectile => _layerProjectile;

        public int LayerFallingTree => _layerFallingTree;

        public int LayerGameLogic => _layerGameLogic;

        public int LayerHelperObjects => _layerHelperObjects;

        public int LayerIgnoreRaycast => _layerIgnoreRaycast;

        public int LayerPlacingPreview => _layerPlacingPreview;

        public int LayerHelperObjectsMask => 1 << _layerHelperObjects;

        public int LayerTerrainOrBuildingMask => LayerTerrainMask | LayerBuildingsMask;

        public int LayerTerrainMask => 1 << _layerTerrain;

        public int LayerWaterMask => 1 << _layerWater;

        public int LayerBuildingsMask => 1 << _layerStaticBuilding;

        public int LayerEditorCameraMask => 1 << _layerEditorCamera;

        public int LayerProjectileMask => 1 << _layerProjectile;

        public int LayerGameLogicMask => 1 << _layerGameLogic;

        public int LayerEnergyPortMask => 1 << LayerEnergyPort;

        /// <summary>
        /// Set in Initialize like the private fields, but kept as an auto-property.
        /// LayerEnergyPortMask reads it on each access.
        /// </summary>
        public int LayerEnergyPort { get; private set; }

        public int LayerEnergyStream => _layerEnergyStream;

        public int MaskEnergyStream => 1 << _layerEnergyStream;

        public int LayerIgnoreRaycastMask => 1 << LayerIgnoreRaycast;

        /// <summary>
        /// Rebuilt on each access from the user's Documents folder, the platform path separator and
        /// a fixed folder name.
        /// </summary>
        public string PlayerFolderPath => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + Path.DirectorySeparatorChar + "Ylands";

        /// <summary>
        /// The attribute asks for this to run before the first scene loads, so the layer values are
        /// filled before scene code reads them.
        /// </summary>
        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            // A second call keeps the first Instance and its layers instead of replacing them.
            if (!(Instance != null))
            {
                Instance = new Constants();
                // LayerMask.NameToLayer returns -1 for a name not defined in the project. The
                // matching mask would then be 1 << -1, which C# evaluates as 1 << 31 because only
                // the low five bits of the shift count are used.
                Instance._layerStaticInteractive = LayerMask.NameToLayer("Interactable");
                Instance._layerPendingDespawn = LayerMask.NameToLayer("pending_destruction");
                Instance._layerUnit = LayerMask.NameToLayer("Actor");
                Instance._layerTerrain = LayerMask.NameToLayer("Chunk");
                Instance._layerWater = LayerMask.NameToLayer("Water");
                Instance._layerStaticBuilding = LayerMask.NameToLayer("Buildings");
                Instance._layerHelperObjects = LayerMask.NameToLayer("ObjectHelper");
                Instance.LayerEnergyPort = LayerMask.NameToLayer("EnergyPort");
                Instance._layerEnergyStream = LayerMask.NameToLayer("EnergyStream");
                Instance._layerIgnoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
                Instance._layerEditorCamera = LayerMask.NameToLayer("EditorCamera");
                Instance._layerGameLogic = LayerMask.NameToLayer("GameLogic");
                Instance._layerProjectile = LayerMask.NameToLayer("Projectile");
                Instance._layerFallingTree = LayerMask.NameToLayer("FallingTree");
                Instance._layerPlacingPreview = LayerMask.NameToLayer("PlacingPreview");
            }
        }
    }
}
