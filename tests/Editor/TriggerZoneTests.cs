using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Game.Tests.Starts;
using UnityEngine;
using ylands;
using ylands.scripts;
using Xunit;

[Collection("Engine")]
public class TriggerZoneTests
{
    // A 2 x 2 x 2 block turned 45 degrees about y: its corners reach sqrt(2) ~ 1.41 along x.
    static readonly OBB TurnedBlock = new OBB(new Bounds(Vector3.zero, new Vector3(2, 2, 2)), new Vector3(0, 45, 0));

    [Fact]
    public void TurnedBlockZoneSeesSpheresBySize()
    {
        var zone = new PlayTriggerZoneBlockOBB(TurnedBlock);

        Assert.True(zone.TestSphere(new Vector3(1.3f, 0, 0), 0.1f));
        Assert.False(zone.TestSphere(new Vector3(1.6f, 0, 0), 0.1f));
        Assert.False(zone.TestSphere(new Vector3(0, 1.2f, 0), 0.1f));
    }

    [Fact]
    public void SphereZoneSeesTurnedBlock()
    {
        Assert.True(new PlayTriggerZoneSphere(new Vector3(1.6f, 0, 0), 0.25f).TestOBB(TurnedBlock));
        Assert.False(new PlayTriggerZoneSphere(new Vector3(0, 1.5f, 0), 0.25f).TestOBB(TurnedBlock));
    }

    [Fact]
    public void BlocksOverlapByTheirSeparatingAxes()
    {
        var beside = new OBB(new Bounds(new Vector3(2.5f, 0, 0), new Vector3(2, 2, 2)), Vector3.zero);
        var touching = new OBB(new Bounds(new Vector3(2.3f, 0, 0), new Vector3(2, 2, 2)), Vector3.zero);

        Assert.False(OBB.TestIntersection(TurnedBlock, beside));
        Assert.True(OBB.TestIntersection(TurnedBlock, touching));
    }

    static Dictionary<string, Exception> s_Outcomes;

    // The zones' checks share one hosted game, played by the first test that asks; each test reports its own.
    static void Check(string name)
    {
        if (s_Outcomes == null)
        {
            var outcomes = new Dictionary<string, Exception>();
            var checks = new Dictionary<string, Action> { { "zone", LastChestOut }, { "interior", Interior } };
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                foreach (var check in checks)
                {
                    try { check.Value(); outcomes[check.Key] = null; }
                    catch (Exception e) { outcomes[check.Key] = e; }
                }
            });
            s_Outcomes = outcomes;
        }
        if (s_Outcomes[name] != null) ExceptionDispatchInfo.Capture(s_Outcomes[name]).Throw();
    }

    [Fact] public void ZoneFiresItsExitOnlyWhenTheLastChestLeaves() { Check("zone"); }
    [Fact] public void InteriorMarksThePlayerInsideItUntilItLeaves() { Check("interior"); }

    // A zone for chests that fires only for the first chest in and the last one out (its exit disables a time trigger):
    // two chests placed in it, the first leaves and the zone stays quiet, the second leaves and it fires; the same when
    // both stood in it before the zone started.
    static void LastChestOut()
    {
        Entity chest = PlayerCommandSceneTests.Put(2730, new Vector3(-8, 0, 0));
        foreach (bool inBeforeStart in new[] { false, true })
        {
            Vector3 at = g.Player.Position + new Vector3(0, 0, inBeforeStart ? 40 : 8);
            Func<Entity> put = () => PlayerCommandSceneTests.Put(2730, at - g.Player.Position);
            Entity first = inBeforeStart ? put() : null, second = inBeforeStart ? put() : null;
            var other = new EditTimeTrigger { Time = new EditTime { duration = 1000 } };
            var zone = new EditTriggerZone { Position = at, shape = new EditTriggerZoneBlock { dimensions = new Vector3(4, 4, 4) } };
            zone.triggerObject = new EditEntityPrototypeTriggerObject { EntityID = chest.Uid };
            zone.onExit = new EditScriptAction[] { new EditEnableGameLogicAction { GameLogic = other, Enable = false } };
            Add(other);
            Add(zone);
            first = first ?? put();
            second = second ?? put();

            first.Relocate(at + new Vector3(0, 0, 10));
            Assert.True(other.enabled);
            second.Relocate(at + new Vector3(0, 0, 10));
            Assert.False(other.enabled);
        }
    }

    // An interior taller than a block of the terrain, beside the player: the player who walks into it is marked as inside
    // it, and no longer once it has gone on far past it.
    static void Interior()
    {
        Player player = g.Player;
        Vector3 at = player.Position + new Vector3(10, 0, 0);
        var interior = new EditInterior { Position = at, shape = new EditTriggerZoneBlock { dimensions = new Vector3(4, 200, 4) } };
        Add(interior);
        WorkstationTests.Frames(2);
        Assert.False(player.InteriorID.IsValid);

        player.RelocateAndOrientate(at, player.EulerAngles, true);
        WorkstationTests.Frames(2);
        Assert.Equal(interior.Uid, player.InteriorID);
        player.RelocateAndOrientate(at + new Vector3(300, 0, 0), player.EulerAngles, true);
        WorkstationTests.Frames(2);
        Assert.False(player.InteriorID.IsValid);
    }

    // A play object for the logic object, numbered as the scenario's editor numbers it, added in play as the scripts add
    // one after their start.
    static void Add(EditGameLogicObject eglo)
    {
        eglo.Uid = g.GameState.EditScenarioScripts._AllocateSuid();
        typeof(PlayScenarioScripts).GetMethod("AddEditGameLogicObject", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(g.PlayScripts, new object[] { eglo, g.PlayScripts, g.World, false });
    }
}
