using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using Game.Tests.Starts;
using UnityEngine;
using Xunit;
using ylands;

// The player's commands that need the player's character (its animations and coroutines), run in one hosted game:
// each check runs on the ground, one after the other, and each [Fact] reports its own.
[Collection("Engine")]
public class PlayerCommandSceneTests : IClassFixture<PlayerCommandSceneTests.Play>
{
    static readonly Dictionary<string, Action> Checks = new Dictionary<string, Action>
    {
        { "open", OpenChest }, { "loot", PickUp }, { "vehicle", PlaceRaft }, { "callpet", CallPet }, { "icon", ScenarioIcon },
        { "emote", EmoteWithItemInHand },
        // Last: after getting off the horse the rider stays in free fall here, and each check waits for a walking player.
        { "dismount", Dismount },
    };

    public class Play
    {
        public readonly Dictionary<string, Exception> Results = new Dictionary<string, Exception>();

        public Play()
        {
            // The shipped chest (2730) and fibres (2701).
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                foreach (var check in Checks)
                {
                    try { Frames(() => g.Player.Motion.Type == MotionType.WALK); check.Value(); Results[check.Key] = null; }
                    catch (Exception e) { Results[check.Key] = e; }
                }
            });
        }
    }

    readonly Play _play;

    public PlayerCommandSceneTests(Play play)
    {
        _play = play;
    }

    void Verify(string name)
    {
        if (_play.Results[name] != null) ExceptionDispatchInfo.Capture(_play.Results[name]).Throw();
    }

    // Frames of the hosted game until done or 2 min.
    static void Frames(Func<bool> done)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < 120)
        {
            EngineLoop.Step(0.05f);
            System.Threading.Thread.Sleep(1);
        }
    }

    internal static Entity Put(Entity entity)
    {
        g.SpawnStaticEntity(new SpawnJob(entity) { DoNotElevateInitPosition = true }, true);
        if (entity.GO == null)
            entity.UAssignGO();
        return entity;
    }

    internal static Entity Put(int id, Vector3 offset)
    {
        var prototype = g.DB.GetEntity(new AssetID(id));
        return Put(Entity.Create(prototype, g.Player.Position + offset, Quaternion.identity, prototype.WorldPrefabs[0]));
    }

    // The player uses the chest: its use is the shipped container-open action (ActContainerOpen), which the master
    // runs, opening the chest to the player; the player then closes it.
    static void OpenChest()
    {
        var container = Put(2730, new Vector3(1, 0, 0)).GetModule<ContainerModule>();
        var open = container.SelectAction(g.Player);
        Assert.IsType<ActContainerOpen>(open);
        CmdUseEntity.Fire(container.Entity, open);
        Frames(() => container.IsOpen);
        Assert.Same(g.Player, container.CurrentUser);
        CmdContainerClose.Fire(container);
        Frames(() => !container.IsOpen);
        Assert.False(container.IsOpen);
    }

    // The player picks up fibres lying beside it (the pick-up key on the focused item): they fly into its inventory.
    static void PickUp()
    {
        var fibres = Item.Create(g.DB.GetItem(new AssetID(2701)), 3);
        fibres.Object._SetGlobalPosition(g.Player.Position + new Vector3(0, 0, 1));
        Put(fibres.Object);
        CmdLootEntity.Fire(fibres.Object);
        Frames(() => !g.Player.IsLooting && fibres.Object.Storage == g.Player);
        Assert.Same(g.Player, fibres.Object.Storage);
        Assert.Equal(3, g.Player.Inventory.CountStacks(fibres.Prototype));
    }

    // A vehicle placed from the catalog (the vehicle placer's command): the raft stands where the preview was.
    static void PlaceRaft()
    {
        var raft = (VehiclePrototype)g.DB.GetEntity(new AssetID(8804));
        Vector3 at = g.Player.Position + new Vector3(0, 0, 6);
        CmdPlaceVehicle.Fire(raft, default(EntityVariantDescriptor), at, Quaternion.Euler(0, 90, 0));
        Func<Entity> placed = () => g.World._entities.Values.FirstOrDefault(e => e.Prototype == raft);
        Frames(() => placed() != null);
        Assert.Equal(at, placed().Position);
        Assert.NotNull(placed().GO);
        Assert.Equal(90f, placed().Orientation.eulerAngles.y, 1);
        g.DestroyEntity(placed(), true);
    }

    static Animal TamedHorse(Vector3 offset)
    {
        var horse = (Animal)Put(8803, offset);
        WuHorseSetDomesticationLevel.Fire(horse, g.Player, 60);
        PlaySceneTests.Answer("Blaze"); // the tamed horse's name
        return horse;
    }

    // The player rides a tamed horse and gets off it (the dismount key): the rider steps down at the horse's side as the
    // dismount animation ends.
    static void Dismount()
    {
        var horse = TamedHorse(new Vector3(-2, 0, 0));
        var mount = horse.GetModule<MountModule>();
        YAction action;
        Assert.True(horse.SelectAction(g.Player, out action));
        CmdUseEntity.Fire(horse, action);
        Frames(() => g.Player.GetMount() == mount);
        Frames(() => mount.Motion.Type == MountMotionType.GROUNDED);

        CmdDismount.Fire();
        Frames(() => g.Player.TemporaryState is GracefulDismountPlayerState);
        Frames(() => g.Player.TemporaryState == null);
        Assert.Null(g.Player.GetMount());
        Assert.Null(g.Player.Anchor);
        Assert.False(horse.IsMounted());
        Assert.True(Vector3.Distance(horse.Position, g.Player.Position) < 2f);
        g.DestroyEntity(horse, true);
    }

    // The player calls its pets with the call key: at the end of the calling animation its tamed horse, grazing far away,
    // is brought near and, its call reaction over, walks up to the player (it stops within 3.9 m); a second call is taken too.
    static void CallPet()
    {
        var horse = TamedHorse(new Vector3(40, 0, 0));
        Func<bool> call = () =>
        {
            Press(KeyboardBindings.Instance.Get(ActionTrigger.CALL_PET).Primary.Key.AsKeyCode());
            Frames(() => g.Player.Script.Animations.Animator.GetBool(AnimatorNameHash.LocalActionCallPet.ToInt()));
            return g.Player.Script.Animations.Animator.GetBool(AnimatorNameHash.LocalActionCallPet.ToInt());
        };
        if (ylands.gui.g.PanelManager.Current != null) // the chest's panel, closed with the inventory key
            Press(KeyboardBindings.Instance.Get(ActionTrigger.TOGGLE_INVENTORY).Primary.Key.AsKeyCode());
        Assert.True(call());
        Frames(() => horse.ShouldFollowPlayer);
        Assert.True(horse.ShouldFollowPlayer);
        Assert.Same(g.Player, horse.PlayerToFollow);
        Frames(() => Vector3.Distance(horse.Position, g.Player.Position) < 4f);
        Assert.InRange(Vector3.Distance(horse.Position, g.Player.Position), 0f, 4f);
        Frames(() => !g.Player.Script.Animations.Animator.GetBool(AnimatorNameHash.LocalActionCallPet.ToInt()));
        Assert.True(call());
        g.DestroyEntity(horse, true);
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        EngineLoop.Step(0.05f);
        Input.SetKey(key, false);
        EngineLoop.Step(0.05f);
    }

    // Shift+F12 pressed and let go, and the frames of the capture.
    static void ShiftF12()
    {
        Input.SetKey(KeyCode.LeftShift, true);
        Input.SetKey(KeyCode.F12, true);
        EngineLoop.Step(0.05f);
        Input.SetKey(KeyCode.F12, false);
        Input.SetKey(KeyCode.LeftShift, false);
        for (int i = 0; i < 5; i++)
            EngineLoop.Step(0.05f);
    }

    // Shift+F12 makes the view the scenario's icon (16:9, 640x360, kept with its save data) in a debug session only.
    static void ScenarioIcon()
    {
        ScenarioSettings scenario = g.GameState.Scenario;
        ScenarioSaveData saveData = g.Saves.GetScenarioSaveData(scenario);
        Texture2D icon = scenario.mIcon;
        ArraySegment<byte> bytes = saveData.IconPngBytes;
        try
        {
            ShiftF12();
            Assert.Same(icon, scenario.mIcon);

            g.GameState.Settings.mDebugSession = true;
            ShiftF12();
            Frames(() => scenario.mIcon != icon);
            Assert.Equal(640, scenario.mIcon.width);
            Assert.Equal(360, scenario.mIcon.height);
            Assert.NotEqual(0, saveData.IconPngBytes.Count);
        }
        finally
        {
            g.GameState.Settings.mDebugSession = false;
            scenario.mIcon = icon;
            saveData.IconPngBytes = bytes;
        }
    }

    // An emote's state, whose HideWeapon the animator tells as it is entered and left, played while the player holds
    // fibres (not a ranged weapon, so it stays in hand): the emote is counted as over once it is left.
    static void EmoteWithItemInHand()
    {
        var fibres = g.Player.AddItem(g.DB.GetItem(new AssetID(2701)), 1, InventoryChangeCause.CRAFT, true);
        g.Player.SetActiveItem(fibres);
        var hide = (HideWeapon)ScriptableObject.CreateInstance(typeof(HideWeapon));
        hide.Player = g.Player;
        Animator animator = g.Player.Script.Animations.Animator;
        hide.OnStateEnter(animator, default(AnimatorStateInfo), 0);
        Assert.Same(fibres, g.Player.ActiveItem);
        hide.OnStateExit(animator, default(AnimatorStateInfo), 0);
        Assert.Equal(0, g.Player.Script.Animations.ActiveEmotes);
        g.Player.SetActiveItem(null);
    }

    [Fact] public void UsingAChestRunsTheOpenActionAndOpensItToThePlayer() { Verify("open"); }
    [Fact] public void LootingFibresBesideThePlayerPutsThemIntoTheInventory() { Verify("loot"); }
    [Fact] public void PlacingAVehicleSetsTheRaftWhereThePreviewWas() { Verify("vehicle"); }
    [Fact] public void DismountingStepsDownBesideTheHorse() { Verify("dismount"); }
    [Fact] public void CallingPetsBringsTheTamedHorseToFollowThePlayer() { Verify("callpet"); }
    [Fact] public void ShiftF12MakesTheViewTheScenarioIconInADebugSession() { Verify("icon"); }
    [Fact] public void LeavingAnEmoteWithAnItemInHandEndsTheEmote() { Verify("emote"); }
}
