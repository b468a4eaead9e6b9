/*
 * Holds nine per-layer visibility flags for the editor and applies them to the scene. Terrain
 * toggles chunk colliders, water and energy toggle camera culling-mask bits, and game logics are
 * forwarded to the scenario scripts. Entity categories hide renderers and disable colliders on
 * tracked entity scripts, while building meshes are toggled with SetActive. Entity scripts and
 * building meshes must be registered through the attach and create callbacks to be affected, and
 * unregistered on detach and destroy. While a player character form exists, entities, building
 * meshes, water and energy are forced visible regardless of the flags. The flags are persisted as
 * nine bools in a fixed order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TerrainEngine;

using ylands.persistence;

namespace ylands.scripts
{
    public class GenesysView
    {
        /// <summary>
        /// The underlying ints, Terrain = 0 through Energy = 8, are what the int indexer and
        /// ToggleView(int) cast from, so reordering members changes what those ints mean.
        /// </summary>
        public enum Layer
        {
            Terrain,
            Water,
            GameLogics,
            Animals,
            Plants,
            GridObjects,
            Items,
            Accessories,
            Energy,
        }

        /// <summary>
        /// All flags start true in the constructor and are overwritten by Deserialize.
        /// </summary>
        bool m_showTerrain;
        bool m_showWater;
        bool m_showGameLogics;
        bool m_showAnimals;
        bool m_showPlants;
        bool m_showGridObjects;
        bool m_showItems;
        bool m_showAccessories;
        bool m_showEnergy;

        public GenesysView()
        {
            m_ActiveEntities = new Dictionary<Yuid, CEntityScript>();
            m_HiddenRenderers = new Dictionary<Yuid, List<Renderer>>();
            m_DisabledColliders = new Dictionary<Yuid, List<Collider>>();
            m_BuildingMeshes = new HashSet<GameObject>();

            m_showTerrain = true;
            m_showWater = true;
            m_showGameLogics = true;
            m_showAnimals = true;
            m_showPlants = true;
            m_showGridObjects = true;
            m_showItems = true;
            m_showAccessories = true;
            m_showEnergy = true;

        }
        /// <summary>
        /// Maps an int to its Layer flag. A value with no matching member, such as 9, returns
        /// false.
        /// </summary>
        public bool this[int layerId]
        {
            get
            {
                switch ((Layer)layerId)
                {
                    case Layer.Terrain:
                        return m_showTerrain;
                    case Layer.Water:
                        return m_showWater;
                    case Layer.GameLogics:
                        return m_showGameLogics;
                    case Layer.Animals:
                        return m_showAnimals;
                    case Layer.Plants:
                        return m_showPlants;
                    case Layer.GridObjects:
                        return m_showGridObjects;
                    case Layer.Items:
                        return m_showItems;
                    case Layer.Accessories:
                        return m_showAccessories;
                    case Layer.Energy:
                        return m_showEnergy;
                }
                        
                return false;
            }
        }

        public string GetToggleHotKey(Layer layerId)
        {
            // Initialised so an unmatched layer value falls back to the terrain toggle's hotkey
            // text.
            ActionTrigger trigger = ActionTrigger.EDITOR_TOGGLE_TERRAIN_VIEW;
            switch (layerId)
            {
                case Layer.Terrain:
                    trigger = ActionTrigger.EDITOR_TOGGLE_TERRAIN_VIEW;
                    break;
                case Layer.Water:
                    trigger = ActionTrigger.EDITOR_TOGGLE_WATER_VIEW;
                    break;
                case Layer.GameLogics:
                    trigger = ActionTrigger.EDITOR_TOGGLE_GAME_LOGIC_VIEW;
                    break;
                case Layer.Animals:
                    trigger = ActionTrigger.EDITOR_TOGGLE_ANIMALS_VIEW;
                    break;
                case Layer.Plants:
                    trigger = ActionTrigger.EDITOR_TOGGLE_PLANTS_VIEW;
                    break;
                case Layer.GridObjects:
                    trigger = ActionTrigger.EDITOR_TOGGLE_GRID_OBJECTS_VIEW;
                    break;
                case Layer.Items:
                    trigger = ActionTrigger.EDITOR_TOGGLE_ITEMS_VIEW;
                    break;
                case Layer.Accessories:
                    trigger = ActionTrigger.EDITOR_TOGGLE_ACCESSORIES_VIEW;
                    break;
                case Layer.Energy:
                    trigger = ActionTrigger.EDITOR_TOGGLE_ENERGY_VIEW;
                    break;
            }
            return Keybindings.Get(trigger).DisplayString;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. An entity tagged both Flora and
        /// BuildingMaterials follows the plants flag, and anything not matched earlier falls
        /// through to accessories. UpdateView(CEntityScript) uses the same order, with the animal
        /// test on the script type instead.
        /// </summary>
        public bool IsVisible(Entity entity)
        {
            if (entity is Animal)
            {
                return m_showAnimals;
            }
            else if (entity.Prototype.Class.Contains(KnownTags.Flora))
            {
                return m_showPlants;
            }
            else if (entity.Prototype.Class.Contains(KnownTags.BuildingMaterials))
            {
                return m_showGridObjects;
            }
            else if (entity.GetModule<Item>() != null)
            {
                return m_showItems;
            }
            else
            {
                return m_showAccessories;
            }
        }

        internal bool IsVisible(IEditorObject editorObject)
        {
            switch (editorObject.Type)
            {
                case EditorObjectType.Entity:
                    return IsVisible(editorObject as Entity);
                case EditorObjectType.Group:
                    // if any of the entities in the group shows, we return true
                    EditorGroupObject group = editorObject as EditorGroupObject;
                    // A group counts as visible if any member is visible, checked recursively
                    // through nested groups; an empty group is not visible.
                    foreach (IEditorObject item in group.EditorObjects)
                    {
                        if (IsVisible(item))
                            return true;
                    }
                    return false;
                case EditorObjectType.GameLogic:
                    return m_showGameLogics;
            }
            // Editor object types other than Entity, Group and GameLogic are reported as hidden.
            return false;
        }

        public bool ShowGameLogics
        {
            get
            {
                return m_showGameLogics;
            }
        }

        public bool ShowAnimals
        {
            get
            {
                return m_showAnimals;
            }
        }

        public bool ShowWater
        {
            get 
            {
                return m_showWater;
            }
        }

        public bool ShowTerrain
        {
            get
            {
                return m_showTerrain;
            }
        }

        /// <summary>
        /// At most one layer toggles per call, the first tapped trigger in this order. The return
        /// value tells the caller whether the input was consumed.
        /// </summary>
        public bool ProcessInput(FrameInput input)
        {
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_TERRAIN_VIEW))
            {
                ToggleView(Layer.Terrain);
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_WATER_VIEW))
            {
                ToggleView(Layer.Water);
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_GAME_LOGIC_VIEW))
            {
                ToggleView(Layer.GameLogics);
                return true;
            }

            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_ANIMALS_VIEW))
            {
                ToggleView(Layer.Animals);
                return true;
            }
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_PLANTS_VIEW))
            {
                ToggleView(Layer.Plants);
                return true;
            }
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_GRID_OBJECTS_VIEW))
            {
                ToggleView(Layer.GridObjects);
                return true;
            }
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_ITEMS_VIEW))
            {
                ToggleView(Layer.Items);
                return true;
            }
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_ACCESSORIES_VIEW))
            {
                ToggleView(Layer.Accessories);
                return true;
            }
            if (input.EvtTap(ActionTrigger.EDITOR_TOGGLE_ENERGY_VIEW))
            {
                ToggleView(Layer.Energy);
                return true;
            }
                return false;
        }

        public void ToggleView(int layerId)
        {
            ToggleView((Layer)layerId);
        }

        /// <summary>
        /// Each case flips one flag and reapplies only that layer, so other layers' scene state is
        /// left alone. An out-of-range value changes nothing.
        /// </summary>
        public void ToggleView(Layer layerId)
        {
            switch (layerId)
            {
                case Layer.Terrain:
                    m_showTerrain = !m_showTerrain;
                    UpdateTerrainView();
                    break;
                case Layer.Water:
                    m_showWater = !m_showWater;
                    UpdateWaterView();
                    break;
                case Layer.GameLogics:
                    m_showGameLogics = !m_showGameLogics;
                    g.GameState.EditScenarioScripts.ShowGameLogics(m_showGameLogics);
                    break;
                case Layer.Animals:
                    m_showAnimals = !m_showAnimals;
                    UpdateEntitiesView();
                    break;
                case Layer.Plants:
                    m_showPlants = !m_showPlants;
                    UpdateEntitiesView();
                    break;
                case Layer.GridObjects:
                    m_showGridObjects = !m_showGridObjects;
                    UpdateEntitiesView();
                    break;
                case Layer.Items:
                    m_showItems = !m_showItems;
                    UpdateEntitiesView();
                    break;
                case Layer.Accessories:
                    m_showAccessories = !m_showAccessories;
                    UpdateEntitiesView();
                    break;
                case Layer.Energy:
                    m_showEnergy = !m_showEnergy;
                    UpdateEnergyView();
                    break;
            }
        }

        void UpdateTerrainView()
        {
            // Only chunk colliders are switched, which changes what can be hit or placed on, not
            // what is rendered. Null colliders are skipped.
            var processor = g.World.Engine.GetTerrainProcessor();
            foreach (var blockData in processor.EnumerateBlockData())
            {
                
                foreach (var chunkData in blockData.ChunkData)
                {
                    MeshCollider col = chunkData.Value.Collider;
                    if (!UnityObjectExtensions.IsNull(col))
                    {
                        col.enabled = m_showTerrain;
                    }
                }
            }
        }

        void UpdateWaterView()
        {
            // during player mode we always want to show water in order to get correctly rendered 
            // refractions when player is in water
            bool checkIfIsInPlayerMode = m_showWater;
            // A player character form overrides the flag, so the water bit is forced on while the
            // stored flag keeps its value for later.
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                checkIfIsInPlayerMode = true;
            }

            if (checkIfIsInPlayerMode)
            {
                // ORing sets the water layer's bit and leaves the other bits in all three cameras'
                // masks untouched; the else branch clears only that bit with AND NOT. For example,
                // mask 0b0111 with bit 0b0100 cleared becomes 0b0011.
                g.CameraMgr.FreeCam.GetCamera().cullingMask |= 1 << LayerMask.NameToLayer("Water");
                g.CameraMgr.FirstPersonCam.GetCamera().cullingMask |= 1 << LayerMask.NameToLayer("Water");
                g.CameraMgr.ThirdPersonCam.GetCamera().cullingMask |= 1 << LayerMask.NameToLayer("Water");
            }
            else
            {
                g.CameraMgr.FreeCam.GetCamera().cullingMask &= ~(1 << LayerMask.NameToLayer("Water"));
                g.CameraMgr.FirstPersonCam.GetCamera().cullingMask &= ~(1 << LayerMask.NameToLayer("Water"));
                g.CameraMgr.ThirdPersonCam.GetCamera().cullingMask &= ~(1 << LayerMask.NameToLayer("Water"));
            }
        }

        void UpdateEnergyView()
        {
            // during player mode energy streams are always shown
            bool checkIfIsInPlayerMode = m_showEnergy;
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                checkIfIsInPlayerMode = true;
            }
            
            if (checkIfIsInPlayerMode)
            {
                // The same set/clear pattern as for water, but with a mask constant that may cover
                // more than one layer bit.
                g.CameraMgr.FreeCam.GetCamera().cullingMask |= g.Constant.MaskEnergyStream;
                g.CameraMgr.FirstPersonCam.GetCamera().cullingMask |= g.Constant.MaskEnergyStream;
                g.CameraMgr.ThirdPersonCam.GetCamera().cullingMask |= g.Constant.MaskEnergyStream;
            }
            else
            {
                g.CameraMgr.FreeCam.GetCamera().cullingMask &= ~g.Constant.MaskEnergyStream;
                g.CameraMgr.FirstPersonCam.GetCamera().cullingMask &= ~g.Constant.MaskEnergyStream;
                g.CameraMgr.ThirdPersonCam.GetCamera().cullingMask &= ~g.Constant.MaskEnergyStream;
            }
        }


        /// <summary>
        /// Reapplies the stored flags for entities and building meshes, water, energy and terrain;
        /// the game-logics flag is only pushed to the scripts by ToggleView.
        /// </summary>
        public void UpdateAllExceptGameLogics()
        {
            UpdateEntitiesView();
            UpdateWaterView();
            UpdateEnergyView();
            UpdateTerrainView();
        }

            /// <summary>
            /// Entity scripts with an attached model, excluding players, keyed by Uid. Entity-layer
            /// toggles only reach these.
            /// </summary>
            Dictionary<Yuid, CEntityScript> m_ActiveEntities;
            /// <summary>
            /// Show adds and removes entries here and in m_DisabledColliders together, so a Uid
            /// present in one is expected in the other.
            /// </summary>
            Dictionary<Yuid, List<Renderer>> m_HiddenRenderers; // A mapping from CEntityScript UID to a list of hidden Renderers
            Dictionary<Yuid, List<Collider>> m_DisabledColliders; // A mapping from CEntityScript UID to a list of Colliders for which we wish to prevent placing things.

            /// <summary>
            /// Building meshes are switched on and off as whole GameObjects, following the
            /// grid-objects flag.
            /// </summary>
            HashSet<GameObject> m_BuildingMeshes;

            internal void EntityModelAttached(CEntityScript entityScript)
            {
                if (entityScript is CPlayerScript)
                    return;

                m_ActiveEntities[entityScript.Uid] = entityScript;
                // Applying the view on attach hides a newly loaded model at once if its layer is
                // off.
                UpdateView(entityScript);
            }

            void UpdateEntitiesView()
            {
                foreach (var entityScript in m_ActiveEntities.Values)
                {
                    UpdateView(entityScript);
                }
                foreach (var buildingMesh in m_BuildingMeshes)
                {
                    UpdateView(buildingMesh);
                }
            }

            void UpdateView(CEntityScript entityScript)
            {
                // A player character form forces every tracked entity to be shown.
                if (CGameModeManager.Instance.HasPlayerCharacterForm())
                {
                    Show(entityScript, true);
                    return;
                }

                if (entityScript is CAnimalScript)
                {
                    Show(entityScript, m_showAnimals);
                    return;
                }
                Entity entity = entityScript.Entity;
                if (entity.Prototype.Class.Contains(KnownTags.Flora))
                {
                    Show(entityScript, m_showPlants);
                    return;
                }
                if (entity.Prototype.Class.Contains(KnownTags.BuildingMaterials))
                {
                    Show(entityScript, m_showGridObjects);
                    return;
                }
                if (entity.GetModule<Item>() != null)
                {
                    Show(entityScript, m_showItems);
                    return;
                }
                Show(entityScript, m_showAccessories);
            }

            /// <summary>
            /// Hiding records only the renderers and colliders that were enabled at that moment,
            /// and showing re-enables exactly those. Components disabled by other code therefore
            /// stay disabled; an entity with three renderers, one already off, records and later
            /// restores two. The hide branch is skipped when an entry exists, so a second hide
            /// cannot overwrite the saved lists with empty ones.
            /// </summary>
            void Show(CEntityScript entityScript, bool show)
            {
                if (show && m_HiddenRenderers.ContainsKey(entityScript.Uid))
                {
                    List<Renderer> rndList = m_HiddenRenderers[entityScript.Uid];
                    foreach (Renderer rnd in rndList)
                    {
                        // Unity's bool conversion skips components destroyed since they were
                        // hidden.
                        if (rnd)
                        {
                            rnd.enabled = true;
                        }
                    }
                    m_HiddenRenderers.Remove(entityScript.Uid);

                    // Indexed directly, relying on the collider entry having been stored in the
                    // same hide step as the renderer entry.
                    List<Collider> colList = m_DisabledColliders[entityScript.Uid];
                    foreach (Collider col in colList)
                    {
                        if (col)
                        {
                            col.enabled = true;
                        }
                    }
                    m_DisabledColliders.Remove(entityScript.Uid);
                }
                else if (!show && !m_HiddenRenderers.ContainsKey(entityScript.Uid))
                {
                    Renderer[] allRenderers = entityScript.GetComponentsInChildren<Renderer>();
                    List<Renderer> rndList = new List<Renderer>();
                    for (int i = 0; i < allRenderers.Length; ++i)
                    {
                        if (allRenderers[i].enabled)
                        {
                            rndList.Add(allRenderers[i]);
                            allRenderers[i].enabled = false;
                        }
                    }
                    m_HiddenRenderers[entityScript.Uid] = rndList;

                    Collider[] allColliders = entityScript.GetComponentsInChildren<Collider>();
                    List<Collider> colList = new List<Collider>();
                    for (int i = 0; i < allColliders.Length; ++i)
                    {
                        if (allColliders[i].enabled)
                        {
                            colList.Add(allColliders[i]);
                            allColliders[i].enabled = false;
                        }
                    }
                    m_DisabledColliders[entityScript.Uid] = colList;
                }
            }

            /// <summary>
            /// Stops tracking the script, then restores its components and clears its stored lists,
            /// so the model leaves with its renderers and colliders enabled.
            /// </summary>
            internal void EntityModelDetached(CEntityScript entityScript)
            {
                if (entityScript is CPlayerScript)
                    return;

                m_ActiveEntities.Remove(entityScript.Uid);
                Show(entityScript, true);
            }

            /// <summary>
            /// Keeps colliders produced by terrain updates in step with the terrain flag, which
            /// UpdateTerrainView only applies to chunks present when it runs.
            /// </summary>
            internal void OnTerrainColliderChanged(List<TerrainProcessor.ColliderUpdateEvent> colliderUpdateEvents)
            {
                foreach (var col in colliderUpdateEvents)
                {
                    // Only newly assigned colliders take the view's setting; removed ones are
                    // left as they come.
                    if (col.Type == TerrainProcessor.ColliderUpdateType.Assign)
                    {
                        ((Collider)col.Collider).enabled = m_showTerrain;
                    }
                }
            }

            internal void OnBuildingMeshBeingDestroyed(GameObject meshGO)
            {
                // Dropping the mesh keeps UpdateEntitiesView from visiting a destroyed GameObject.
                m_BuildingMeshes.Remove(meshGO);
            }

            internal void OnBuildingMeshCreated(GameObject meshGO)
            {
                // HashSet.Add returns false for a mesh already registered, so the view is applied
                // only on first registration.
                if (m_BuildingMeshes.Add(meshGO))
                {
                    UpdateView(meshGO);
                }
            }

            void UpdateView(GameObject meshGO)
            {
                // Unity's bool conversion returns early for a destroyed or null GameObject.
                if (!meshGO)
                    return;

                if (CGameModeManager.Instance.HasPlayerCharacterForm())
                {
                    meshGO.SetActive(true);
                    return;
                }
                // Building meshes follow the grid-objects flag, the same flag used for
                // BuildingMaterials entities.
                if (!m_showGridObjects)
                {
                    meshGO.SetActive(false);
                }
                else
                {
                    meshGO.SetActive(true);
                }
            }

            /// <summary>
            /// The nine bools are written in the exact order Deserialize reads them, so the two
            /// methods must change together.
            /// </summary>
            internal void Serialize(BinarySerializer bs)
            {
                bs.Write(m_showTerrain);
                bs.Write(m_showWater); 
                bs.Write(m_showGameLogics);
                bs.Write(m_showAnimals);
                bs.Write(m_showPlants);
                bs.Write(m_showGridObjects);
                bs.Write(m_showItems);
                bs.Write(m_showAccessories);
                bs.Write(m_showEnergy);
            }

            internal static GenesysView Deserialize(BinaryDeserializer bd, int genesysVersion, int editScenarioScriptsVersion)
            {
                // The object initializer runs after the constructor, so the read values replace
                // its true defaults. Nothing is applied to the scene here; the flags take effect
                // only when an update or toggle runs.
                return new GenesysView()
                {
                    m_showTerrain = bd.ReadBool(),
                    m_showWater = bd.ReadBool(),
                    m_showGameLogics = bd.ReadBool(),
                    m_showAnimals = bd.ReadBool(),
                    m_showPlants = bd.ReadBool(),
                    m_showGridObjects  = bd.ReadBool(),
                    m_showItems = bd.ReadBool(),
                    m_showAccessories = bd.ReadBool(),
                    m_showEnergy = bd.ReadBool(),
                };
            }

    }
}
