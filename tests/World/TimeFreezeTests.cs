using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class TimeFreezeTests
{
    // The freeze stops the shipped pendulum's body (kinematic, so still); the thaw gives it back the velocity it had.
    [Fact]
    public void ThawGivesTheFrozenBodiesTheirVelocityBack()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        if (VegetationAnimationController.Instance == null)
            typeof(VegetationAnimationController).GetMethod("RuntimeInitialize", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            var prototype = g.DB.GetEntity(new AssetID(2818));
            var pendulum = Entity.Create(prototype, Vector3.one, Quaternion.identity, prototype.WorldPrefabs[0]);
            g.SpawnStaticEntity(new SpawnJob(pendulum), true);
            pendulum.UAssignGO();
            // Under the world engine, as a world block holds what stands on it (this world builds no blocks).
            pendulum.GO.transform.SetParent(g.World.Engine.RootGameObject.transform, true);
            var body = pendulum.GO.GetComponent<Rigidbody>();
            body.velocity = new Vector3(0, 0, 3);
            FreezeTimeHelper.FreezeTime(true);
            FreezeTimeHelper.FreezeTime(false);
            Assert.Equal(new Vector3(0, 0, 3), body.velocity);
        }
        finally
        {
            HeatTests.StopWorld(loop, definitions);
        }
    }
}
