/*
 * Creates blueprints from editor objects and places stored blueprints into the world within a
 * session that shares one set of clone scripts. Callers open the session with
 * StartPlacingBlueprintsFromOneWorld. They then call PlaceBlueprint, or PrepareBlueprintData
 * followed by AddBlueprintObjectsToWorld, any number of times. EndPlacingBlueprintsFromOneWorld
 * closes the session and finalizes the shared clone-script deserialization.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ylands;
using ylands.persistence;
using ylands.scripts;

namespace ylands
{
    public class BlueprintManager
    {
        CloneScenarioScripts _cloneScripts = null;
        CommonScenarioScripts _commonScripts = null;
        /// <summary>
        /// True between the start and end calls; it blocks a second start and makes
        /// PrepareBlueprintData refuse to run outside a session.
        /// </summary>
        bool _placingBlueprintsFromOneWorld = false;


        internal Blueprint CreateBlueprint(
            List<IEditorObject> editorObjects, 
            string                blueprintName, 
            string                credentialId, 
            string                credentialUserName,
            Guid                  scenarioGuid)
        {
            Blueprint blueprint = new Blueprint();

            BlueprintHeader header = new BlueprintHeader(blueprintName, credentialId, credentialUserName, scenarioGuid);
            blueprint.StoreHeader(header);

            BlueprintData data = new BlueprintData(editorObjects);
            blueprint.StoreData(data);

            return blueprint;
        }

        public void StartPlacingBlueprintsFromOneWorld(CommonScenarioScripts commonScripts)
        {
            // A second start while active is logged and ignored, so the existing clone scripts
            // stay in use.
            if (_placingBlueprintsFromOneWorld) 
            {
                Debug.LogError("Placing is already active");
                return;
            }
            
            _commonScripts = commonScripts;

            _cloneScripts = new CloneScenarioScripts(commonScripts);
            // InitDeserialization here pairs with FinalizeDeserialization in the end call, and
            // every blueprint placed in between goes through this one instance.
            _cloneScripts.InitDeserialization();

            _placingBlueprintsFromOneWorld = true;
        }
        internal void PlaceBlueprint(
            Blueprint blueprint, 
            Vector3 position, 
            bool alignWithTerrain, 
            List<Animal> animalsFromBlueprint
            )
        {
            WorldData world = g.World;
            // Works on the global world; outside a session PrepareBlueprintData logs an error and
            // returns null.
            BlueprintObjectsData data = PrepareBlueprintData(blueprint, world);
            AddBlueprintObjectsToWorld(data, position, alignWithTerrain, world, animalsFromBlueprint);
        }

        internal BlueprintObjectsData PrepareBlueprintData(Blueprint blueprint, WorldData world)
        {
            if (!_placingBlueprintsFromOneWorld)
            {
                Debug.LogError("Placing is not initialized. Call StartPlacingBlueprintsFromOneWorld first");
                return null;
            }

            bool success;
            // Errors do not stop placement: after the blueprint's header name is logged, whatever
            // data was deserialized is still returned.
            BlueprintObjectsData data = blueprint.LoadData().DeserializeObjectsIntoWorld(world, _cloneScripts, out success);
            
            if (!success)
            {
                Debug.LogErrorFormat("There were some errors while deserializating blueprint {0}", blueprint.LoadHeader().Name);                        
            }
            
            return data;
        }

        internal void AddBlueprintObjectsToWorld(BlueprintObjectsData data, Vector3 position, bool alignWithTerrain, WorldData world, List<Animal> animalsFromBlueprint)
        {
            // inGenesys stays false, so entity game objects are not created during placement,
            // heights come from the non-physics terrain query, and groups are not registered with
            // the editor.
            EditorObjectPlacingParameters placingParameters = new EditorObjectPlacingParameters();
            // false makes the placer move every object relative to the given position instead of
            // keeping stored positions.
            placingParameters.duplicateAtSpot = false;
            // Surface level makes the placer snap each object to the ground and realign it; sea
            // level leaves the object at the drop point plus its stored offset.
            placingParameters.verticalMode = alignWithTerrain ? 
                VerticalMode.SurfaceLevel :
                VerticalMode.SeaLevel;

            EditorObjectPlacerUtil.Instance.Place(position, placingParameters, data.CopyPasteObjects, data.EnergyConnections, _cloneScripts, _commonScripts, world, animalsFromBlueprint);
        }

        public void EndPlacingBlueprintsFromOneWorld()
        {
            // Finalizes the shared clone scripts and clears the session flag so a new session can
            // start.
            _cloneScripts.FinalizeDeserialization();
            _placingBlueprintsFromOneWorld = false;
        }
    }
}

namespace ylands.scripts
{
    public struct EditorObjectPlacingParameters
    {
        public bool inGenesys;
        public bool duplicateAtSpot;
        public VerticalMode verticalMode;

        /// <summary>
        /// Both derived flags mirror inGenesys: in that mode entity game objects are created during
        /// placement and surface heights use the physics query against terrain or buildings.
        /// </summary>
        public bool CreateEntityGOsImmidiately
        {
            get { return inGenesys; }
        }

        public bool UsePhysicsRaycast
        {
            get { return inGenesys; }
        }
    }
}
