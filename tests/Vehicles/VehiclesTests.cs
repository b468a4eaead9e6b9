using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;
using ylands.persistence;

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
                new KeyValuePair<string, Action>("boat", SteerRaft),
                new KeyValuePair<string, Action>("ship", SailShip),
                new KeyValuePair<string, Action>("horse", RideHorse),
            };
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                foreach (var pair in jobs)
                {
                    try { Land(); pair.Value(); outcomes[pair.Key] = null; }
                    catch (Exception e) { outcomes[pair.Key] = e; }
                }
            });
            s_Outcomes = outcomes;
        }
        if (s_Outcomes[job] != null)
            throw new Exception(job + " failed", s_Outcomes[job]);
    }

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
        var cannon = Place(1504, new Vector3(2, 0, 0));
        var machine = cannon.GetModule<Machine>();
        CmdUseEntity.Fire(cannon, machine.SelectAction(g.Player));
        Steps(3);
        Assert.Same(machine, g.Player.UsedMachine);
        Assert.Equal(MotionType.OPERATING_MACHINE, g.Player.Motion.Type);
        // The operator's view turned to 40 degrees, as the mouse leaves the rotation camera; the cannon follows it.
        g.CameraMgr.activeCameraTr.eulerAngles = new Vector3(0, 40, 0);
        Steps(3);
        Assert.Equal(40, machine.YAngle, 1);
        Assert.Equal(40, cannon.GO.transform.Find("RotY").eulerAngles.y, 1);
        CmdReleaseMachineControls.Fire(machine);
        Steps(3);
        Assert.Null(g.Player.UsedMachine);
    }

    // A raft set half under the water beside the player floats up; the player takes its controls and, pressing
    // forward, pushes it ahead and the raft moves that way. Another player beside the raft sits anchored to it while it
    // is steered and is let go when the controls are left, on this master and on a client reading the master's update.
    static void SteerRaft()
    {
        Vector3 ashore = g.Player.Position;
        var prototype = (BoatPrototype)g.DB.GetEntity(new AssetID(8804));
        Vector3 at = new Vector3(g.Player.Position.x, g.Constant.WaterLevel - 0.5f, g.Player.Position.z + 4);
        var raft = (Boat)Vehicle.Create(prototype, at, Quaternion.identity, default(EntityVariantDescriptor));
        g.SpawnStaticEntity(new SpawnJob(raft) { DoNotElevateInitPosition = true }, true);
        if (raft.GO == null)
            raft.UAssignGO();
        var body = raft.GO.GetComponent<Rigidbody>();
        Steps(3);
        Assert.True(body.velocity.y > 0f);

        var rider = Player.Create(raft.Position + new Vector3(2, 1, 0), Quaternion.identity, new CharacterBodyDescriptor(), "Rider", default(Suid));
        rider.AddToWorld(g.World, null);
        // Its character, as the server makes one for a joining player.
        rider.GOFactory = new ylands.mp.MockEntityGameObjectFactory(BoltNetwork.Instantiate(BoltPrefabs.Actor_Unisex, new ylands.mp.SpawnPayloadToken { EntityId = rider.Uid }).gameObject);
        rider.UAssignGO();
        YAction action;
        Assert.True(raft.SelectAction(g.Player, out action));
        CmdUseEntity.Fire(raft, action);
        Steps(3);
        Assert.Same(raft, g.Player.UsedVehicle);
        Assert.Equal(MotionType.CONTROLLING_VEHICLE, g.Player.Motion.Type);
        Assert.IsType<SittingPlayerState>(rider.TemporaryState);
        body.velocity = Vector3.zero;
        Vector3 start = raft.Position;
        Input.SetKey(KeyCode.W, true);
        try { Steps(5); }
        finally { Input.SetKey(KeyCode.W, false); }
        Assert.True(Vector3.Dot(body.velocity, raft.Transform.forward) > 0.5f);
        Assert.True(Vector3.Dot(raft.Position - start, raft.Transform.forward) > 0.1f);
        var error = Console.Error;
        var log = new StringWriter();
        var results = new List<CmdBoatAnchorOtherPlayers.RC>();
        Action<CmdBoatAnchorOtherPlayers.Response> onResponse = response => results.Add(response.Result);
        WorldUpdateSubscription.Subscribe(onResponse);
        Console.SetError(log);
        try
        {
            CmdStopControllingVehicle.Fire(g.Player);
            Steps(3);
        }
        finally { Console.SetError(error); WorldUpdateSubscription.Unsubscribe(onResponse); }
        Assert.Null(g.Player.UsedVehicle);
        Assert.DoesNotContain("CmdBoatAnchorOtherPlayers", log.ToString());
        // The rider, sitting anchored, is let go (its collider while sitting is a child of its character).
        Assert.IsType<LockedPlayerState>(rider.TemporaryState);
        Assert.Equal(CmdBoatAnchorOtherPlayers.RC.OK, Assert.Single(results));
        // A client, where the rider sits anchored, reads the master's update that lets it go (no raft, no state).
        WuBoatAnchorOtherPlayers.Apply(rider, raft, new SittingPlayerState());
        var leave = new WuBoatAnchorOtherPlayers();
        typeof(WuBoatAnchorOtherPlayers).GetField("PlayerId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(leave, rider.Uid);
        var bytes = new BinarySerializer();
        leave.Write(bytes);
        ((WorldUpdate)Message.Read(new BinaryDeserializer(bytes.Bytes, 0))).UpdateClientState(g.LocalState);
        Assert.IsType<LockedPlayerState>(rider.TemporaryState);
        rider.RemoveFromWorld();
        g.Player.RelocateAndOrientate(ashore, g.Player.EulerAngles, true);
    }

    [Fact]
    public void ThePlayerSteersARaftFloatingOnTheWater() { Check("boat"); }

    // A ship comes with its default parts, the wheel at its helm and the anchor lever. Without the mast it must have, the
    // wheel's controls do not push it ahead; a mast placed on it is counted and they do, until the anchor is let down.
    static void SailShip()
    {
        Vector3 ashore = g.Player.Position;
        var prototype = (BoatPrototype)g.DB.GetEntity(new AssetID(8807));
        Vector3 at = new Vector3(g.Player.Position.x + 6, g.Constant.WaterLevel, g.Player.Position.z);
        var ship = (Boat)Vehicle.Create(prototype, at, Quaternion.identity, default(EntityVariantDescriptor));
        g.SpawnStaticEntity(new SpawnJob(ship) { DoNotElevateInitPosition = true }, true);
        if (ship.GO == null)
            ship.UAssignGO();
        Assert.IsType<ShipScript>(ship.Script);
        Entity helm = ship.Helm.Entity;
        Entity lever = ship.ObjectsOnSurface.Single(e => e.Prototype == g.DB.GetEntity(new AssetID(8806)));
        var body = ship.GO.GetComponent<Rigidbody>();
        Func<float> steer = () =>
        {
            YAction use;
            Assert.True(helm.SelectAction(g.Player, out use));
            CmdUseEntity.Fire(helm, use);
            Steps(3);
            Assert.Same(ship, g.Player.UsedVehicle);
            body.velocity = Vector3.zero;
            Input.SetKey(KeyCode.W, true);
            try { Steps(5); }
            finally { Input.SetKey(KeyCode.W, false); }
            float ahead = Vector3.Dot(body.velocity, ship.Transform.forward);
            CmdStopControllingVehicle.Fire(g.Player);
            Steps(3);
            return ahead;
        };
        Assert.Equal(0, ship.MandatoryParts[BoatPrototype.Boat_Part.MAST]);
        Assert.True(steer() < 0.1f);

        CmdPlace.Fire(PlacingMode.Free, g.DB.GetEntity(new AssetID(8808)), default(EntityVariantDescriptor), 1, ship.Position + Vector3.up, Quaternion.identity, ship);
        Steps(1);
        Assert.Equal(1, ship.MandatoryParts[BoatPrototype.Boat_Part.MAST]);
        Assert.True(steer() > 0.5f);

        YAction action;
        Assert.True(lever.SelectAction(g.Player, out action));
        CmdUseEntity.Fire(lever, action);
        Steps(3);
        Assert.True(ship.IsAnchored);
        Assert.True(steer() < 0.1f);
        g.Player.RelocateAndOrientate(ashore, g.Player.EulerAngles, true);
    }

    [Fact]
    public void ThePlayerSailsAShipOnceItHasItsMast() { Check("ship"); }

    // The player mounts a horse it has tamed (the use the right button sends) as the mounting clip ends, rears it with
    // Space at a standstill and, the rear over, rides it forward with W.
    static void RideHorse()
    {
        var horse = (Animal)Place(8803, new Vector3(-2, 0, 0));
        var mount = horse.GetModule<MountModule>();
        WuHorseSetDomesticationLevel.Fire(horse, g.Player, 60);
        PlaySceneTests.Answer("Blaze"); // the tamed horse's name
        YAction action;
        Assert.True(horse.SelectAction(g.Player, out action));
        CmdUseEntity.Fire(horse, action);
        Steps(3);
        Assert.Same(mount, g.Player.GetMount());
        Assert.Equal(MotionType.ANIMATION_LOCKED, g.Player.Motion.Type);
        Steps(30); // the 1.5 s mounting clip
        Assert.Equal(MotionType.MOUNTED, g.Player.Motion.Type);
        for (int i = 0; i < 100 && mount.Motion.Type != MountMotionType.GROUNDED; i++)
            Steps(1);
        Input.SetKey(KeyCode.Space, true);
        Steps(1);
        Input.SetKey(KeyCode.Space, false);
        Steps(3);
        Assert.Equal(MountMotionType.REARING, mount.Motion.Type);
        Steps(40); // the 1.5 s rear
        for (int i = 0; i < 100 && mount.Motion.Type != MountMotionType.GROUNDED; i++)
            Steps(1);
        Vector3 start = horse.Position;
        Input.SetKey(KeyCode.W, true);
        try { Steps(80); }
        finally { Input.SetKey(KeyCode.W, false); }
        Assert.True(new Vector2(horse.Position.x - start.x, horse.Position.z - start.z).magnitude > 2f);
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
