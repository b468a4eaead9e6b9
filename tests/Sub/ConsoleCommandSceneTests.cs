using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Game.Tests.Starts;
using UnityEngine;
using ylands;
using Xunit;

// The console commands that act on the own character's object, typed in the chat of one hosted new yland (one start
// for all: each [Fact] reads the outcome of its check).
[Collection("Engine")]
public class ConsoleCommandSceneTests
{
    static readonly Action[] Checks = { ItemCommands, AnimationSpeed, KillAndRespawnSelf, PlacingHelpers, ResetChunkTerrain, MarkAndRecall };
    static Dictionary<Action, Exception> s_Outcomes;

    static string Type(string line)
    {
        CChat chat = CSingleton<CChat>.Instance;
        chat.GetChatEntries().Clear();
        chat.ProcessConsoleInput(line);
        return string.Join("\n", System.Linq.Enumerable.Select(chat.GetChatEntries(), e => e.text));
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            EngineLoop.Step(0.1f);
            System.Threading.Thread.Sleep(5);
        }
    }

    // The commands found as at a start with the developer commands allowed or not.
    static void LoadCommands(bool allowDevCommands)
    {
        GameConfig.FindOrCreateVariable("AllowDevCommands", false, ConfigVariableFlags.ConsoleEditable).Value = allowDevCommands;
        typeof(ConsoleCommandProcessor).GetField("_command2Processor", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        ConsoleCommandProcessor.LoadProcessors();
    }

    static void Check(Action check)
    {
        if (s_Outcomes == null)
        {
            s_Outcomes = new Dictionary<Action, Exception>();
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
                {
                    LoadCommands(true);
                    foreach (var each in Checks)
                    {
                        try
                        {
                            each();
                            s_Outcomes[each] = null;
                        }
                        catch (Exception e)
                        {
                            s_Outcomes[each] = e;
                        }
                    }
                });
            }
            finally
            {
                LoadCommands(false);
            }
        }
        Exception failure;
        Assert.True(s_Outcomes.TryGetValue(check, out failure), "the game did not come to this check");
        if (failure != null)
            ExceptionDispatchInfo.Capture(failure).Throw();
    }

    // /additem puts the item into the inventory (a bow, 1502, taken into the hand from the hotbar); /itemdur sets the
    // held item's durability and /le lists it.
    static void ItemCommands()
    {
        Player player = g.Player;
        Assert.Equal("adding 1x 'BOW'", Type("/additem bow"));
        Assert.Equal(1, player.Inventory.CountInstances(g.DB.GetItem(new AssetID(1502))));
        Frames(2);
        Assert.NotNull(player.ActiveItem);
        Assert.Equal("New durability: 7", Type("/itemdur 7"));
        Assert.Equal(7, player.ActiveItem.Durability);
        Assert.StartsWith("active: BOW uid=", Type("/le"));
    }

    static void AnimationSpeed()
    {
        Animator animator = g.Player.Script.Animations.Animator;
        float speed = animator.speed;
        try
        {
            Assert.Equal("timescale hack mod 2", Type("/playeranimspeed 2"));
            Assert.Equal(2f, animator.speed);
        }
        finally
        {
            animator.speed = speed;
        }
    }

    // The own character, killed, is revived by its uid.
    static void KillAndRespawnSelf()
    {
        Player player = g.Player;
        Type("/killme");
        Frames(2);
        Assert.False(player.IsAlive);
        Assert.Equal("revived " + player.Name, Type("/respawn -self"));
        Frames(2);
        Assert.True(player.IsAlive);
    }

    static void PlacingHelpers()
    {
        bool snapping = g.Placer.IntelligentSnapping, cube = g.Placer.ShowSnappingCube;
        try
        {
            Assert.Equal("intelsnap disabled", Type("/intelsnap 0"));
            Assert.False(g.Placer.IntelligentSnapping);
            Assert.Equal("bgizmo enabled", Type("/bgizmo 1"));
            Assert.True(g.Placer.ShowSnappingCube);
        }
        finally
        {
            g.Placer.IntelligentSnapping = snapping;
            Type("/bgizmo " + (cube ? 1 : 0));
        }
    }

    // The edits kept for the chunk the own character stands in go.
    static void ResetChunkTerrain()
    {
        var block = g.Player.Block.TerrainBlock;
        var voxel = block.GetVoxelFromWorldPosition(g.Player.Position);
        int chunk = block.GetChunkIdFromVoxel(voxel.x, voxel.y, voxel.z);
        var edits = block.GetWorldBlockData()._voxelData;
        lock (edits)
            edits.Set(chunk, new WorldChunkTerrainData());

        Type("/rct");
        lock (edits)
            Assert.False(edits.ContainsKey(chunk));
    }

    // /mr with no input marks where the own character stands; with any input it brings it back there.
    static void MarkAndRecall()
    {
        Player player = g.Player;
        Vector3 mark = player.Position;
        Assert.Equal("no mark stored", Type("/mr back"));
        Type("/mr");
        player.DoMaybeLongMove(mark + new Vector3(4f, 0f, 0f), () => { });

        Type("/mr back");
        Assert.True(Vector3.Distance(mark + Vector3.up * 0.2f, player.Position) < 0.01f);
    }

    [Fact]
    public void MarkAndRecallBringsTheOwnCharacterBackToItsMark() { Check(MarkAndRecall); }

    [Fact]
    public void IntelligentSnappingAndBuildingGizmosAreSwitchedForThePlacer() { Check(PlacingHelpers); }

    [Fact]
    public void ResetChunkTerrainDropsTheEditsOfTheOwnChunk() { Check(ResetChunkTerrain); }

    [Fact]
    public void AddItemItemDurabilityAndListEquipmentActOnTheOwnItems() { Check(ItemCommands); }

    [Fact]
    public void PlayerAnimationSpeedSetsTheCharactersAnimator() { Check(AnimationSpeed); }

    [Fact]
    public void RespawnRevivesTheKilledOwnCharacter() { Check(KillAndRespawnSelf); }
}
