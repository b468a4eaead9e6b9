using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class AnimalAITests
{
    // An animal whose object is assigned in a hosted world joins the animal manager's grid, and the manager's sphere
    // query (the one a sound in the world asks) finds it near and not beyond its radius, also across a grid cell's edge.
    [Fact]
    public void AnAnimalInTheWorldIsFoundByTheAnimalManagersGridWithinTheQueriedRadiusOnly()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        DefinitionsTests.AddDefinition(definitions, "InteractiveContexts", "AI_DEER",
            "<object type=\"ylands.AnimalPrototype\"><ID>220</ID><Name>AI_DEER</Name><Class><entries size=\"0\"></entries></Class>" +
            "<BehaviourClassName>YBaseAnimalAIFSM</BehaviourClassName>" +
            "<WorldPrefabs><entries size=\"1\"><entry>Ylands9/AI_DEER</entry></entries></WorldPrefabs>" +
            "<Facets><entries size=\"0\"></entries></Facets><AttackDmg><entries size=\"0\"></entries></AttackDmg>" +
            "<Behaviour><object type=\"ylands.AnimalBehaviourData\"><MeetingHumanCloseContact><transitions><entries size=\"0\"></entries></transitions></MeetingHumanCloseContact>" +
            "<Idle><object type=\"ylands.IdleBehaviour\"></object></Idle></object></Behaviour></object>");
        Resources.RegisterPrefab("Ylands9/AI_DEER", () => { var go = new GameObject("AI_DEER"); go.AddComponent<Animator>(); return go; });
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var deer = Animal.Create(new AssetID(220), new Vector3(11, 1, 1), Quaternion.identity, default(EntityVariantDescriptor));
            g.SpawnStaticEntity(new SpawnJob(deer), true);
            deer.UAssignGO();

            var found = new List<Animal>();
            g.World._animalSimulation.SphereCast(new Vector3(14, 1, 1), 4f, found);
            Assert.Equal(new[] { deer }, found);
            g.World._animalSimulation.SphereCast(new Vector3(16, 1, 1), 4f, found);
            Assert.Empty(found);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
