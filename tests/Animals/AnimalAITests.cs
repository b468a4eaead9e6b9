using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class AnimalAITests
{
    // An animal whose object is assigned in a hosted world joins the animal manager's grid, and the manager's sphere
    // query (the one a sound in the world asks) finds it near and not beyond its radius, also across a grid cell's edge
    // and corner (cells are 12 wide: the second deer is 3.5 away, in the cell diagonal to the query's).
    [Fact]
    public void AnAnimalInTheWorldIsFoundByTheAnimalManagersGridWithinTheQueriedRadiusOnly()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var deer = Animal.Create(new AssetID(800), new Vector3(11, 1, 1), Quaternion.identity, default(EntityVariantDescriptor));
            g.SpawnStaticEntity(new SpawnJob(deer), true);
            deer.UAssignGO();
            var cornerDeer = Animal.Create(new AssetID(800), new Vector3(11.5f, 1, 11.5f), Quaternion.identity, default(EntityVariantDescriptor));
            g.SpawnStaticEntity(new SpawnJob(cornerDeer), true);
            cornerDeer.UAssignGO();

            var found = new List<Animal>();
            g.World._animalSimulation.SphereCast(new Vector3(14, 1, 1), 4f, found);
            Assert.Equal(new[] { deer }, found);
            g.World._animalSimulation.SphereCast(new Vector3(16, 1, 1), 4f, found);
            Assert.Empty(found);
            g.World._animalSimulation.SphereCast(new Vector3(14, 1, 14), 4f, found);
            Assert.Equal(new[] { cornerDeer }, found);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
