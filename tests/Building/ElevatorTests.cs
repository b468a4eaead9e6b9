using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class ElevatorTests
{
    // Rail pieces placed in a hosted world join the rails manager's networks as their objects attach: a piece touching
    // the first one joins its network, a piece apart starts one of its own, a stop block touching both merges them.
    [Fact]
    public void PlacedRailPiecesFormOneNetworkPerConnectedRunAndAStopBlockBetweenTwoMergesThem()
    {
        string definitions = DefinitionsTests.NewDefinitions();
        var networks = (IList<ElevatorRailNetwork>)typeof(ElevatorRailsManager).GetField("_railsList", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        var loop = HeatTests.StartWorld(definitions);
        try
        {
            networks.Clear();
            foreach (var (id, y) in new[] { (2807, 1f), (2807, 1.9f), (2807, 3.5f) })
                Place(id, y);
            Assert.Equal(2, networks.Count);

            Place(2808, 2.7f);
            Assert.Single(networks);
        }
        finally
        {
            networks.Clear();
            HeatTests.StopWorld(loop, definitions);
        }
    }

    static void Place(int id, float y)
    {
        var prototype = g.DB.GetEntity(new AssetID(id));
        var piece = Entity.Create(prototype, new Vector3(1, y, 1), Quaternion.identity, prototype.WorldPrefabs[0]);
        g.SpawnStaticEntity(new SpawnJob(piece), true);
        piece.UAssignGO();
    }
}
