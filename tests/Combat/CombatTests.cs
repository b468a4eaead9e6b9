using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Xunit;
using ylands;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

// The combat jobs in a newly generated yland hosted for play, driven as the player drives them: the primary button
// (the mouse's left key) through the player controller's commands to the master, console commands typed in chat and
// the death panel's respawn. The shipped target (1501), bow (1502) and arrows (1503) are the definitions they use.
[Collection("Engine")]
public class CombatTests
{
    // The jobs share one start: the first test to run plays the game and checks every job in it, in this order;
    // each test then reports its own job's outcome.
    static readonly Action<Player>[] Jobs = { Melee, Ranged, DeathAndRespawn };
    static Dictionary<Action<Player>, Exception> s_Outcomes;

    static void Check(Action<Player> job)
    {
        if (s_Outcomes == null)
        {
            s_Outcomes = new Dictionary<Action<Player>, Exception>();
            PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
            {
                // The simulation starts once the loading screen has been shown for two seconds of real time.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while (!g.World.bSimulating && clock.Elapsed.TotalSeconds < 30)
                {
                    EngineLoop.Step(0.1f);
                    System.Threading.Thread.Sleep(10);
                }
                // A tutorial hint on the first hurt opens the codex panel, which the play scene's canvas does not have.
                bool hints = CvarShowTutHints.Value;
                CvarShowTutHints.Value = false;
                try
                {
                    foreach (var each in Jobs)
                    {
                        try { each(g.Player); }
                        catch (Exception e) { s_Outcomes[each] = e; }
                        finally { Input.SetKey(KeyCode.Mouse0, false); }
                    }
                }
                finally
                {
                    CvarShowTutHints.Value = hints;
                }
            });
        }
        Exception failure;
        if (s_Outcomes.TryGetValue(job, out failure))
            ExceptionDispatchInfo.Capture(failure).Throw();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.1f);
    }

    // Bare-handed, a click on the target the player faces sends the melee command; the swing lands when the attack
    // point of its animation comes, or after 1.5 s, and takes the hand's 10 off the target's HP.
    static void Melee(Player player)
    {
        var target = EntityDamageTests.Place(1501, player.Position + player.Transform.forward * 1.5f);
        for (int i = 0; i < 10 && g.Focusables.Focus.Entity != target; i++)
            Frames(1);
        Assert.Same(target, g.Focusables.Focus.Entity);

        Input.SetKey(KeyCode.Mouse0, true);
        Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(20);

        Assert.Equal(90, target.HP);
    }

    [Fact]
    public void AClickOnTheTargetInFrontSwingsAndTheHitLowersItsHP()
    {
        Check(Melee);
    }

    // With the bow in the active hotbar slot, holding the button draws it and letting go shoots an arrow where the
    // camera aims: the arrow flies, sticks in the target and takes the bow's 30 off; one arrow is used.
    static void Ranged(Player player)
    {
        var bow = player.AddItem(g.DB.GetItem(new AssetID(1502)), 1, InventoryChangeCause.CRAFT, true);
        var arrows = player.AddItem(g.DB.GetItem(new AssetID(1503)), 5, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(bow), 0, true, true);
        Frames(3);
        Assert.IsType<BowModule>(player.ActiveRangedWeapon);
        Transform camera = g.Camera.transform;
        var target = EntityDamageTests.Place(1501, camera.position + camera.forward * (Vector3.Distance(camera.position, player.Position) + 8f));

        Input.SetKey(KeyCode.Mouse0, true);
        Frames(12);
        Assert.True(player.PreparingRanged);
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(2);
        var arrow = UnityEngine.Object.FindObjectsOfType<ProjectileHandler>().Single();
        Frames(3);

        Assert.Equal(70, target.HP);
        Assert.Equal(4, arrows.Count);
        Assert.True(Vector3.Distance(arrow.transform.position, target.Position) < 1f);
    }

    [Fact]
    public void HoldingAndReleasingTheButtonWithABowShootsAnArrowThatHitsTheTarget()
    {
        Check(Ranged);
    }

    // /killme kills the player where it stands; the death panel's respawn sends the death reaction, and the master
    // brings the player back alive, whole, at its spawn point.
    static void DeathAndRespawn(Player player)
    {
        Vector3 spawn = player.Position;
        player.Relocate(spawn + new Vector3(6f, 0f, 6f));
        Frames(2);

        ConsoleCommandProcessor.Process("/killme");
        Frames(2);
        Assert.True(player.AwaitingRespawn());
        Assert.Equal(0, player.HP);

        typeof(g).Assembly.GetType("ylands.CmdDeathReaction").GetMethod("Fire_Respawn").Invoke(null, null);
        Frames(10);

        Assert.False(player.IsDead);
        Assert.Equal(player.MaxHP, player.HP);
        Assert.Equal(1, player.RespawnCount);
        Assert.Same(player, g.Player);
        Assert.True(Vector3.Distance(player.Position, spawn) < 1f);
    }

    [Fact]
    public void KillmeKillsThePlayerAndTheRespawnBringsItBackAtItsSpawnPoint()
    {
        Check(DeathAndRespawn);
    }
}
