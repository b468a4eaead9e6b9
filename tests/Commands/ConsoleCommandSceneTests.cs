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
    static readonly Action[] Checks = { ItemCommands, AnimationSpeed, KillAndRespawnSelf, PlacingHelpers, ResetChunkTerrain, MarkAndRecall,
        ChargeAndDye, KillAnimals, FreeCamera, PlacingRotation, EntityRender, HintAndReadouts, CharacterSelection, ResavePlayer, TerrainDebugging };
    static Dictionary<Action, Exception> s_Outcomes;
    // The commands whose job runs on an object of its own: one the play scene builds or a prefab it loads (checked first).
    static readonly Action[] SceneObjectChecks = { ChangeLog, LogMemory, Ragdoll };

    // A lamp (9611) that holds 100, a full battery of 50 (9612), a red dye (9613) and a shirt that can be dyed (9614).
    static string LoadDefinitions()
    {
        const string rechargeable = "<entry><object type=\"ylands.RechargeableFacet\"><MaxCharge>{0}</MaxCharge></object></entry>";
        string shirt = ControlCommandTests.ItemDefinition(9614, "SCENE SHIRT", "<MaxStackCount>1</MaxStackCount><EquipSlot>INVALID</EquipSlot>");
        Resources.RegisterPrefab("ControlCommandTests/SCENE SHIRT", () => new GameObject("SCENE SHIRT", typeof(ColorableObjectScript)));
        return ControlCommandTests.LoadDefinitions(
            "InteractiveContexts/_ConsoleSceneLamp.xml", ControlCommandTests.ItemDefinition(9611, "SCENE LAMP", "<MaxStackCount>1</MaxStackCount>", string.Format(rechargeable, 100)),
            "InteractiveContexts/_ConsoleSceneBattery.xml", ControlCommandTests.ItemDefinition(9612, "SCENE BATTERY", "<MaxStackCount>1</MaxStackCount>", string.Format(rechargeable, 50) +
                "<entry><object type=\"ylands.RechargerFacet\"><IsCharged>true</IsCharged></object></entry>"),
            "InteractiveContexts/_ConsoleSceneDye.xml", ControlCommandTests.ItemDefinition(9613, "SCENE DYE", "<MaxStackCount>5</MaxStackCount><DyeColor><hasValue>true</hasValue>Red</DyeColor>"),
            "InteractiveContexts/_ConsoleSceneShirt.xml", shirt);
    }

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
            string definitions = null;
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () => { definitions = LoadDefinitions(); PlaySceneTests.HostNewYland(); }, () =>
                {
                    LoadCommands(true);
                    foreach (var each in System.Linq.Enumerable.Concat(SceneObjectChecks, Checks))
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
                if (definitions != null)
                    DefinitionsTests.RemoveDefinitions(definitions);
            }
        }
        Exception failure;
        Assert.True(s_Outcomes.TryGetValue(check, out failure), "the game did not come to this check");
        if (failure != null)
            ExceptionDispatchInfo.Capture(failure).Throw();
    }

    // /changelog shows the change-log panel and marks the change log seen.
    static void ChangeLog()
    {
        const string seenKey = "LAST_NEW_CHANGELOG_WRITETIME";
        string seen = PlayerPrefs.HasKey(seenKey) ? PlayerPrefs.GetString(seenKey, null) : null;
        GameObject content = ylands.gui.CGUIChangeLogPanel.Instance.m_Content;
        try
        {
            PlayerPrefs.DeleteKey(seenKey);
            Assert.Equal("Showing changelog", Type("/changelog"));
            Assert.True(content.activeSelf);
            Assert.True(PlayerPrefs.HasKey(seenKey));
        }
        finally
        {
            content.SetActive(false);
            if (seen == null)
                PlayerPrefs.DeleteKey(seenKey);
            else
                PlayerPrefs.SetString(seenKey, seen);
        }
    }

    // /logmem writes the memory figures to a new text log and CSV in the player's folder at once, then once a period.
    static void LogMemory()
    {
        string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Ylands";
        var before = new HashSet<string>(System.IO.Directory.GetFiles(folder));
        Func<string, string> written = extension => System.Linq.Enumerable.Single(System.IO.Directory.GetFiles(folder, "*" + extension), f => !before.Contains(f));
        try
        {
            Assert.Equal("Memory logging enabled 600 s", Type("/logmem 600"));
            Frames(6);
            Assert.Contains("Mono: ", System.IO.File.ReadAllText(written(".txt")));
            Assert.Equal(2, System.IO.File.ReadAllLines(written(".csv")).Length);
        }
        finally
        {
            CTestingTerrain.Instance.StopAllCoroutines();
            foreach (string file in System.IO.Directory.GetFiles(folder))
                if (!before.Contains(file))
                    System.IO.File.Delete(file);
        }
    }

    // /ragdoll on drops the own character as its ragdoll; /ragdoll off gets it up again and the ragdoll goes.
    static void Ragdoll()
    {
        Player player = g.Player;
        Assert.Equal("Turning ragdoll on", Type("/ragdoll on"));
        RagdollHelper ragdoll = player.RagdollController;
        Assert.True(player.IsRagdolled && ragdoll.Ragdolled);
        Frames(5);
        Assert.Equal(MotionType.RAGDOLL, player.Motion.Type);
        Assert.Equal("Turning ragdoll off", Type("/ragdoll off"));
        for (int i = 0; i < 30 && player.IsRagdolled; i++)
            Frames(1);
        Assert.False(player.IsRagdolled);
        Assert.True(ragdoll == null);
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

            // /sca sets a parameter of the character's animator by its kind.
            Type("/sca b ccBool true");
            Type("/sca f ccFloat 1.5");
            Type("/sca i ccInt 3");
            Type("/sca t ccTrigger");
            Assert.True(animator.GetBool("ccBool") && animator.GetBool("ccTrigger"));
            Assert.Equal(1.5f, animator.GetFloat("ccFloat"));
            Assert.Equal(3, animator.GetInteger("ccInt"));
            Assert.Equal("usage: /sca b|f|t|i parameter_name <value if not t>", Type("/sca f ccFloat x"));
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
            Assert.Equal("bgizmo disabled", Type("/bgizmo 0"));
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

    // An item and its stack taken into the active hotbar slot, as the player's controller runs it.
    static Item TakeIntoHand(int id, int count)
    {
        Item stack = g.Player.AddItem(g.DB.GetItem(new AssetID(id)), count, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(stack), 0, true, true);
        Frames(2);
        Assert.Same(stack, g.Player.ActiveItem);
        return stack;
    }

    // /discharge empties what the inventory holds; /battery_charge charges the held lamp from the full battery;
    // /testdye colours the first item named by the second.
    static void ChargeAndDye()
    {
        Item lamp = TakeIntoHand(9611, 1);
        var charge = lamp.Entity.GetModule<RechargeableModule>();
        charge.SetCharge(30f);
        Assert.Equal("ok", Type("/discharge"));
        Assert.Equal(0f, charge.CurrentCharge);

        g.Player.AddItem(g.DB.GetItem(new AssetID(9612)), 1, InventoryChangeCause.CRAFT, true);
        Type("/battery_charge");
        Frames(2);
        Assert.Equal(50f, charge.CurrentCharge);

        Item shirt = g.Player.AddItem(g.DB.GetItem(new AssetID(9614)), 1, InventoryChangeCause.CRAFT, true);
        Item dyes = g.Player.AddItem(g.DB.GetItem(new AssetID(9613)), 2, InventoryChangeCause.CRAFT, true);
        Type("/testdye shirt dye");
        Frames(2);
        Assert.Equal(ETextureColors.Red, shirt.CustomColor);
        Assert.Equal(1, dyes.Count);
    }

    static void KillAnimals()
    {
        Animal deer = AnimalsTests.PlaceAnimal(800, g.Player.Position + new Vector3(3f, 0f, 0f));
        Assert.Equal("killed 1 unstuck animals", Type("/killunstuckanimals"));
        Assert.False(deer.IsAlive);
        deer = AnimalsTests.PlaceAnimal(800, g.Player.Position + new Vector3(3f, 0f, 0f));
        Assert.Equal("killed 1 animals", Type("/killanimals"));
        Assert.False(deer.IsAlive);
        Assert.True(g.Player.IsAlive);
    }

    // /freecamera switches to the free camera and back; /runcamera flies it between the views stored with /setcameraview.
    static void FreeCamera()
    {
        CCameraManager cameras = g.CameraMgr;
        var before = cameras.activeCameraType;
        Type("/freecamera");
        Frames(3);
        Assert.Equal(CCameraManager.ECameraType.Free, cameras.activeCameraType);
        try
        {
            CCameraFree free = cameras.FreeCam;
            Vector3 first = free.transform.position;
            Assert.Equal("Free camera view #1 stored", Type("/setcameraview 1"));
            free.m_Transform.position = first + new Vector3(6f, 0f, 0f);
            Frames(1);
            Type("/setcameraview 2");
            free.m_Transform.position = first + new Vector3(0f, 9f, 0f);
            Frames(1);

            Assert.Equal(string.Empty, Type("/runcamera 1 2"));
            Frames(1);
            Assert.True(Vector3.Distance(first, free.transform.position) < 6f, free.transform.position.ToString());
            Frames(10);
            Assert.True(Vector3.Distance(first + new Vector3(6f, 0f, 0f), free.transform.position) < 0.01f, free.transform.position.ToString());
            Assert.Equal("View #3 was not stored.", Type("/runcamera 1 3"));

            // Options follow each other: half a second at view 2, then back to view 1 at 10 a second.
            Assert.Equal(string.Empty, Type("/runcamera 2 1 -d 0.5 -s 10 10"));
            Frames(3);
            Assert.True(Vector3.Distance(first + new Vector3(6f, 0f, 0f), free.transform.position) < 0.01f, free.transform.position.ToString());
            Frames(10);
            Assert.True(Vector3.Distance(first, free.transform.position) < 0.01f, free.transform.position.ToString());
            // A path from a view to itself holds the camera there.
            Assert.Equal(string.Empty, Type("/runcamera 2 2"));
            Frames(10);
            Assert.True(Vector3.Distance(first + new Vector3(6f, 0f, 0f), free.transform.position) < 0.01f, free.transform.position.ToString());
        }
        finally
        {
            Type("/freecamera");
            Frames(3);
        }
        Assert.Equal(before, cameras.activeCameraType);
    }

    // /drot turns the placing preview of the held block to one of its 24 grid orientations (14: face 3, quarter-turn 2).
    static void PlacingRotation()
    {
        TakeIntoHand(20, 1);
        try
        {
            for (int i = 0; i < 30 && !g.Placer.IsActive; i++)
                Frames(1);
            Type("/drot 14");
            Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 180f, 90f), g.Placer.PreviewRotation) < 0.1f, g.Placer.PreviewRotation.eulerAngles.ToString());
        }
        finally
        {
            g.Placer.Disable();
        }
    }

    // /ter hides the meshes of the entities shown and shows them again.
    static void EntityRender()
    {
        var shown = new List<MeshRenderer>();
        foreach (var entity in UnityEngine.Object.FindObjectsOfType<CEntityScript>())
            if (entity.isActiveAndEnabled)
                shown.AddRange(System.Linq.Enumerable.Where(entity.GetComponentsInChildren<MeshRenderer>(), r => r.enabled));
        Assert.NotEmpty(shown);
        Type("/ter");
        Assert.All(shown, r => Assert.False(r.enabled));
        Type("/ter");
        Assert.All(shown, r => Assert.True(r.enabled));
    }

    // /tut shows a tutorial hint (marked read, as the codex shows it); /showscore, /gamepad, /randomencamount and
    // /progress (and /tdd) set or report what they name.
    static void HintAndReadouts()
    {
        try
        {
            Assert.NotEmpty(TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null));
            Type("/tut OpenCharPanel");
            Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null));
        }
        finally
        {
            Type("/resethints");
        }

        Type("/showscore on");
        Assert.True(g.Player.ShowScore);
        Type("/showscore off");
        Assert.False(g.Player.ShowScore);

        var selection = CControls.Instance.CurrentSelectionType;
        try
        {
            CControls.Instance.CurrentSelectionType = ControllerTypeSelection.GAMEPAD;
            Assert.Equal("gamepad allowed off", Type("/gamepad 0"));
            Assert.Equal(ControllerTypeSelection.KEYBOARD, CControls.Instance.CurrentSelectionType);
            Assert.Equal("gamepad allowed on", Type("/gamepad 1"));
            Assert.Equal(ControllerTypeSelection.AUTO, CControls.Instance.CurrentSelectionType);
        }
        finally
        {
            CControls.Instance.CurrentSelectionType = selection;
        }

        Assert.Equal("Amount of generated random encounters: " + g.World.RandomEncounterGeneratedCount, Type("/randomencamount"));

        string shown = Type("/progress");
        Assert.StartsWith("Log generated in ", shown);
        string log = shown.Substring("Log generated in ".Length);
        try
        {
            Assert.Contains("All sequentially:", System.IO.File.ReadAllText(log));
            System.IO.File.Delete(log);
            Type("/tdd");
            Assert.True(System.IO.File.Exists(log));
        }
        finally
        {
            System.IO.File.Delete(log);
        }
    }

    // /tchc shows the character creator with the roles to choose from, as a player joining a game gets it.
    static void CharacterSelection()
    {
        var creator = ylands.gui.YGUICanvas.Instance._characterCreator;
        Assert.False(creator.IsActive);
        Type("/tchc");
        Frames(2);
        try
        {
            Assert.True(creator.IsActive);
        }
        finally
        {
            ylands.gui.g.PanelManager.GoBackInPanelSuccession();
            Frames(2);
        }
    }

    // /tsplayer writes the own character and reads it back: the prefab it saved is found among its prototype's world prefabs.
    static void ResavePlayer()
    {
        var error = Console.Error;
        var log = new System.IO.StringWriter();
        Console.SetError(log);
        try
        {
            Assert.Equal("Ok", Type("/tsplayer"));
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.DoesNotContain("error deserializing", log.ToString());
    }

    // /bg generates the biome data of the next block column; /rb gives the own block its generated ground back, /tfrgen
    // the ground's chunk its mesh, and /rb e drops the block's biome data; /purge drops the blocks farther than its radius from the own block (last: the world is left
    // without them).
    static void TerrainDebugging()
    {
        var index = typeof(ConsoleCommandProcessor).Assembly.GetType("ylands.cc.CMemTestBiomeGen").GetField("index", BindingFlags.Static | BindingFlags.NonPublic);
        int next = (int)index.GetValue(null);
        try
        {
            Type("/bg");
            Assert.True(PersistentBiomeData.Retrieve(new VectorI3(3, 0, next), false).IsGenerated);
        }
        finally
        {
            index.SetValue(null, next);
        }

        var block = g.Player.ResidentTerrainBlock;
        VectorI3 ground = block.GetVoxelFromWorldPosition(g.Player.Position) - new VectorI3(0, 1, 0), own = block.Coordinates;
        byte type = block.Voxels.GetByte(ground.x, ground.y, ground.z);
        Assert.NotEqual(0, type);
        block.Voxels.SetByteAndFloat(ground.x, ground.y, ground.z, 0, 0f);
        Type("/rb");
        Assert.Equal(type, block.Voxels.GetByte(ground.x, ground.y, ground.z));

        var chunks = block.GetUserData<TerrainEngine.TerrainProcessor.TerrainBlockData>(typeof(TerrainEngine.TerrainProcessor.TerrainBlockData)).ChunkData;
        Mesh mesh = chunks.Entries[chunks.Find(block.GetChunkIdFromVoxel(ground.x, ground.y, ground.z))].Value.Mesh;
        mesh.Clear();
        Type("/tfrgen 1");
        for (int i = 0; i < 50 && mesh.vertexCount == 0; i++)
            Frames(1);
        Assert.NotEqual(0, mesh.vertexCount);

        Assert.True(PersistentBiomeData.Retrieve(own, false).IsGenerated);
        Type("/rb e");
        Assert.False(PersistentBiomeData.Retrieve(own, false).IsGenerated);

        VectorI3 center = g.World.TerrainInfo.GetBlockFromWorldPosition(g.Player.Position), far = center + new VectorI3(2, 0, 0), near = center + new VectorI3(1, 1, -1);
        g.World.GetBlockData(far, true);
        g.World.GetBlockData(near, true);
        Assert.Equal("ok", Type("/purge 1"));
        Assert.Null(g.World.GetBlockData(far, false));
        Assert.NotNull(g.World.GetBlockData(near, false));
        Assert.NotNull(g.World.GetBlockData(center, false));
    }

    [Fact]
    public void ChargeCommandsAndTestDyeActOnTheOwnItems() { Check(ChargeAndDye); }

    [Fact]
    public void KillAnimalsKillsThePlacedAnimals() { Check(KillAnimals); }

    [Fact]
    public void FreeCameraCommandsSwitchAndFlyTheFreeCamera() { Check(FreeCamera); }

    [Fact]
    public void DebugRotationTurnsThePlacingPreview() { Check(PlacingRotation); }

    [Fact]
    public void ToggleEntityRenderHidesAndShowsTheEntities() { Check(EntityRender); }

    [Fact]
    public void HintAndReadoutCommandsShowOrSetWhatTheyName() { Check(HintAndReadouts); }

    [Fact]
    public void TerrainDebugCommandsActOnTheBlocksData() { Check(TerrainDebugging); }

    [Fact]
    public void ResavePlayerWritesAndReadsTheOwnCharacterBack() { Check(ResavePlayer); }

    [Fact]
    public void TestCharacterSelectionShowsTheCharacterCreator() { Check(CharacterSelection); }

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

    [Fact]
    public void ShowChangeLogShowsTheChangeLogPanel() { Check(ChangeLog); }

    [Fact]
    public void LogMemoryWritesTheMemoryLogs() { Check(LogMemory); }

    [Fact]
    public void RagdollDropsAndRaisesTheOwnCharacter() { Check(Ragdoll); }
}
