using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;

[Collection("Engine")]
public class VehiclesTests
{
    // The jobs' checks run in one hosted game (PlaySceneTests.HostNewYland), one after the other, each leaving the
    // player as it found it; each test reports its own job's outcome.
    static Dictionary<string, Exception> s_Outcomes;

    static void Check(string job)
    {
        if (s_Outcomes == null)
        {
            var outcomes = new Dictionary<string, Exception>();
            var jobs = new List<KeyValuePair<string, Action>>
            {
                new KeyValuePair<string, Action>("ladder", ClimbLadder),
                new KeyValuePair<string, Action>("sit", SitAndStandUp),
                new KeyValuePair<string, Action>("machine", OperateCannon),
                new KeyValuePair<string, Action>("horse", RideHorse),
            };
            // VEHICLES_LOG names a file that takes the session's log.
            string logFile = Environment.GetEnvironmentVariable("VEHICLES_LOG");
            var log = logFile != null ? new System.IO.StreamWriter(logFile) { AutoFlush = true } : null;
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            if (log != null) { Console.SetOut(log); Console.SetError(log); }
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                foreach (var pair in jobs)
                {
                    try { Land(); pair.Value(); outcomes[pair.Key] = null; }
                    catch (Exception e) { outcomes[pair.Key] = e; }
                }
            });
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldErr);
                log?.Dispose();
            }
            s_Outcomes = outcomes;
        }
        if (s_Outcomes[job] != null)
            throw new Exception(job + " failed", s_Outcomes[job]);
    }

    static void Diag(string s) { Console.Error.WriteLine("DIAG " + s); }

    static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.05f);
    }

    // Frames until the player stands on the ground (it lands after a start or a climb).
    static void Land()
    {
        Steps(10);
        for (int i = 0; i < 200 && g.Player.Motion.Type != MotionType.WALK; i++)
            EngineLoop.Step(0.05f);
        Assert.Equal(MotionType.WALK, g.Player.Motion.Type);
    }

    // An entity of a shipped prototype placed in the world beside the player, with its object.
    static Entity Place(int id, Vector3 offset)
    {
        var prototype = g.DB.GetEntity(new AssetID(id));
        var entity = Entity.Create(prototype, g.Player.Position + offset, Quaternion.identity, prototype.WorldPrefabs[0]);
        g.SpawnStaticEntity(new SpawnJob(entity) { DoNotElevateInitPosition = true }, true);
        if (entity.GO == null)
            entity.UAssignGO();
        return entity;
    }

    // The player uses a ladder standing at its foot and comes out at its top.
    static void ClimbLadder()
    {
        var ladder = Place(8801, new Vector3(0, 0, 1));
        CmdUseEntity.Fire(ladder, ladder.GetModule<LadderModule>().SelectAction(g.Player));
        Steps(1);
        Assert.True(Vector3.Distance(ladder.Position + new Vector3(0, 4, 1), g.Player.Position) < 0.2f);
    }

    // The player sits down on the ground and stands up again.
    static void SitAndStandUp()
    {
        CmdSitOrLieOnLand.Fire(true);
        Steps(5);
        Assert.IsType<SittingPlayerState>(g.Player.TemporaryState);
        Assert.True(g.Player.Script.ModelSpecification.SittingOnGroundCollider.activeSelf);
        CmdStandUp.Fire();
        Steps(40);
        Assert.Null(g.Player.TemporaryState);
        Assert.False(g.Player.Script.ModelSpecification.SittingOnGroundCollider.activeSelf);
    }

    // The player takes the controls of a cannon, turns it with the view and lets go of it.
    static void OperateCannon()
    {
        var cannon = Place(8802, new Vector3(2, 0, 0));
        var machine = cannon.GetModule<Machine>();
        CmdUseEntity.Fire(cannon, machine.SelectAction(g.Player));
        Steps(3);
        Assert.Same(machine, g.Player.UsedMachine);
        Assert.Equal(MotionType.OPERATING_MACHINE, g.Player.Motion.Type);
        g.CameraMgr.activeCameraTr.eulerAngles = new Vector3(0, 40, 0);
        Steps(3);
        Assert.Equal(40, machine.YAngle, 1);
        Assert.Equal(40, cannon.GO.transform.Find("Carriage").eulerAngles.y, 1);
        CmdReleaseMachineControls.Fire(machine);
        Steps(3);
        Assert.Null(g.Player.UsedMachine);
    }

    // The player mounts a horse it has tamed and rides it forward.
    static void RideHorse()
    {
        var horse = (Animal)Place(8803, new Vector3(-2, 0, 0));
        var mount = horse.GetModule<MountModule>();
        WuHorseSetDomesticationLevel.Fire(horse, g.Player, 60);
        YAction action;
        Assert.True(horse.SelectAction(g.Player, out action));
        CmdUseEntity.Fire(horse, action);
        Steps(3);
        Assert.Same(mount, g.Player.GetMount());
        // The end of the mounting animation, which the engine tells the player's animation at the clip's event.
        g.Player.Script.Animations.MountEnd();
        Assert.Equal(MotionType.MOUNTED, g.Player.Motion.Type);
        for (int i = 0; i < 100 && mount.Motion.Type != MountMotionType.GROUNDED; i++)
            EngineLoop.Step(0.05f);
        Vector3 start = horse.Position;
        Input.SetKey(KeyCode.W, true);
        try { Steps(20); }
        finally { Input.SetKey(KeyCode.W, false); }
        Assert.True(new Vector2(horse.Position.x - start.x, horse.Position.z - start.z).magnitude > 0.5f);
        Assert.True(Vector3.Distance(horse.Position, g.Player.Position) < 2f);
    }

    [Fact]
    public void ThePlayerRidesAHorseItTamed() { Check("horse"); }

    [Fact]
    public void ThePlayerTurnsACannonItOperates() { Check("machine"); }

    [Fact]
    public void ThePlayerClimbsALadderToItsFarEnd() { Check("ladder"); }

    [Fact]
    public void ThePlayerSitsOnTheGroundAndStandsUp() { Check("sit"); }
}
