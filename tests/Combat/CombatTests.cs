using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using ylands;
using ylands.persistence;

// The combat jobs in a newly generated yland hosted for play, driven as the player drives them: the primary button
// (the mouse's left key) through the player controller's commands to the master, console commands typed in chat and
// the death panel's respawn; last, the in-game menu's exit to the main menu ends the game. They use the shipped
// target (1501), bow (1502), arrows (1503), cannon (1504) with its balls (1505), catapult (1506), spike trap (1507)
// and grenade (1508) with its throw action (1509), and the revolver (9500) with its cartridges (9501).
[Collection("Engine")]
public class CombatTests
{
    // The jobs run in the hosted game that HostedGameTests shares, in this order, after its own; each test reports its own job's outcome.
    internal static readonly Action<Player>[] Jobs = { Melee, Ranged, Firearm, CannonShot, CatapultShot, SpikeTrap, ThrowGrenade, DeathAndRespawn, NewCharacter, QuitToMainMenu };

    static void Check(Action<Player> job) { HostedGameTests.Check(job.Method.Name); }

    internal static void Run(Action<Player> job)
    {
        // A player without the catalogue (the creator's outfit gives it; with it no ammo is spent)
        g.Player.ModBaseAttribute(PlayerAttribute.CATALOGUE, -1);
        try { job(g.Player); }
        finally
        {
            if (g.Player != null) g.Player.ModBaseAttribute(PlayerAttribute.CATALOGUE, 1);
            Input.SetKey(KeyCode.Mouse0, false);
            foreach (Entity placed in s_Placed.Where(e => e.World != null))
                placed.Destroy();
            s_Placed.Clear();
        }
    }

    // The entities a job placed, taken away after it.
    static readonly List<Entity> s_Placed = new List<Entity>();

    static Entity Place(int id, Vector3 position)
    {
        Entity entity = EntityDamageTests.Place(id, position);
        s_Placed.Add(entity);
        return entity;
    }

    // Steps frames in real time until done, or until the bound in seconds has passed.
    static void StepUntil(Func<bool> done, double seconds)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && clock.Elapsed.TotalSeconds < seconds)
        {
            EngineLoop.Step(0.1f);
            System.Threading.Thread.Sleep(10);
        }
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            EngineLoop.Step(0.1f);
    }

    // Bare-handed, a click on the target the player faces sends the melee command; the swing lands when the attack
    // point of its animation comes (0.4 s into the swing, before the game's 1.5 s fallback), and takes the hand's 10
    // off the target's HP.
    static void Melee(Player player)
    {
        // The player looks ahead at the target (looking up, as the camera may come out of the loading screen, the focus
        // sweeps from the body's middle along the view over a thing low in front).
        Ahead(player, MeleeAhead);
    }

    // The job with the camera level, its pitch put back after.
    static void Ahead(Player player, Action<Player> job)
    {
        float pitch = Game.Tests.Gui.GuiPanelTests.Look(0);
        try { job(player); }
        finally { Game.Tests.Gui.GuiPanelTests.Look(pitch); }
    }

    static void MeleeAhead(Player player)
    {
        CmdHotbarActivate.Fire_EmptyHand();
        Frames(3);
        var target = Place(1501, player.Position + player.Transform.forward * 1.5f);
        for (int i = 0; i < 10 && g.Focusables.Focus.Entity != target; i++)
            Frames(1);
        Assert.Same(target, g.Focusables.Focus.Entity);

        Input.SetKey(KeyCode.Mouse0, true);
        Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(2);
        Assert.Equal(100, target.HP);
        Frames(5);

        Assert.Equal(90, target.HP);
    }

    [Fact]
    public void AClickOnTheTargetInFrontSwingsAndTheHitLowersItsHP()
    {
        Check(Melee);
    }

    // With the bow in the active hotbar slot, holding the button draws it and letting go shoots an arrow where the
    // camera aims: the arrow flies, sticks in the target and takes the bow's 30 off; one arrow is used.
    // The camera looks ahead: looking down, as it may come out of the loading screen, the target would stand in the ground.
    static void Ranged(Player player)
    {
        Ahead(player, RangedAhead);
    }

    static void RangedAhead(Player player)
    {
        var bow = player.AddItem(g.DB.GetItem(new AssetID(1502)), 1, InventoryChangeCause.CRAFT, true);
        var arrows = player.AddItem(g.DB.GetItem(new AssetID(1503)), 5, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(bow), 0, true, true);
        Frames(3);
        Assert.IsType<BowModule>(player.ActiveRangedWeapon);
        Transform camera = g.Camera.transform;
        var target = Place(1501, camera.position + camera.forward * (Vector3.Distance(camera.position, player.Position) + 8f));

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

    // With the revolver in the active hotbar slot and cartridges in the inventory, a click while it is empty loads it
    // (six cartridges go into the magazine, and the trigger is held until the reload's animation state ends, 1.2 s); the
    // next click fires a bullet where the camera aims, which hits the target and takes the revolver's 40 off; one round is used.
    static void Firearm(Player player)
    {
        Ahead(player, FirearmAhead);
    }

    static void FirearmAhead(Player player)
    {
        var revolver = player.AddItem(g.DB.GetItem(new AssetID(9500)), 1, InventoryChangeCause.CRAFT, true);
        var cartridges = player.AddItem(g.DB.GetItem(new AssetID(9501)), 10, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(revolver), 2, true, true);
        Frames(3);
        var firearm = Assert.IsType<FireArmModule>(player.ActiveRangedWeapon);
        Transform camera = g.Camera.transform;
        var target = Place(1501, camera.position + camera.forward * (Vector3.Distance(camera.position, player.Position) + 8f));

        Click(KeyCode.Mouse0);
        Assert.Equal(6, firearm.LoadedBulletsCount);
        Assert.Equal(4, cartridges.Count);
        Assert.Equal(100, target.HP);
        Assert.False(player.IsReadyToShoot);
        Frames(10);
        Click(KeyCode.Mouse0);
        Frames(3);

        Assert.Equal(5, firearm.LoadedBulletsCount);
        Assert.Equal(60, target.HP);
    }

    [Fact]
    public void AClickWithAFirearmLoadsItAndTheNextShootsABulletThatHitsTheTarget()
    {
        Check(Firearm);
    }

    // A click on a key, held for a frame and let go.
    static void Click(KeyCode key)
    {
        Input.SetKey(key, true);
        Frames(1);
        Input.SetKey(key, false);
        Frames(3);
    }

    // The player takes the controls of the cannon in front (the right button), loads it with a ball from the
    // inventory (a click while it is empty) and fires it (a click: the match lights the fuse, which burns down and the
    // shot leaves the barrel); the ball flies where the barrel points, into the target, and its blast wears the target.
    static void CannonShot(Player player)
    {
        CmdHotbarActivate.Fire_EmptyHand();
        var cannon = Place(1504, player.Position + player.Transform.forward * 2f);
        var balls = player.AddItem(g.DB.GetItem(new AssetID(1505)), 2, InventoryChangeCause.CRAFT, true);
        for (int i = 0; i < 10 && g.Focusables.Focus.Entity != cannon; i++)
            Frames(1);
        Click(KeyCode.Mouse1);
        var machine = cannon.GetModule<Cannon>();
        Assert.Same(player, machine.ControllingPlayer);

        Click(KeyCode.Mouse0);
        Frames(12);
        Assert.Equal(1, machine.LoadedAmmoCount);
        Assert.Equal(1, balls.Count);

        Transform barrel = cannon.GO.GetComponent<CannonData>().BarrelEnd;
        var target = Place(1501, barrel.position + barrel.forward * 5f - Vector3.up * 0.25f); // short of the ground rising ahead
        Click(KeyCode.Mouse0);
        Frames(30);
        Assert.Equal(0, machine.LoadedAmmoCount);
        Assert.InRange(target.HP, 1, 99);

        Click(KeyCode.Mouse1);
        Assert.Null(machine.ControllingPlayer);
    }

    [Fact]
    public void TheCannonThePlayerLoadsAndFiresHitsTheTargetItPointsAt()
    {
        Check(CannonShot);
    }

    // The player lays a load in the zone before the catapult, takes the controls (the right button), draws the spoon
    // (holding the button) and lets it swing (letting go): the load leaves the bucket as a projectile that flies up and
    // forward, lands well away and is gone from the world.
    static void CatapultShot(Player player)
    {
        Game.Tests.Gui.GuiPanelTests.Look(0); // looking ahead, as in Melee; the player's camera comes back from the catapult's as it was
        var catapult = Place(1506, player.Position + player.Transform.forward * 3f);
        for (int i = 0; i < 10 && g.Focusables.Focus.Entity != catapult; i++)
            Frames(1);
        var load = Place(1501, catapult.GO.transform.Find("PlacingZone").position + Vector3.up * 0.5f);
        Click(KeyCode.Mouse1);
        var machine = catapult.GetModule<Catapult>();
        Assert.Same(player, machine.ControllingPlayer);

        Input.SetKey(KeyCode.Mouse0, true);
        Frames(15);
        Assert.Equal(new[] { load }, machine.GetEntitiesInBucket());
        Input.SetKey(KeyCode.Mouse0, false);
        Vector3 bucket = load.GO.transform.position, highest = bucket, last = bucket;
        for (int i = 0; i < 30; i++)
        {
            Frames(1);
            foreach (ProjectileHandler flying in UnityEngine.Object.FindObjectsOfType<ProjectileHandler>())
            {
                last = flying.transform.position;
                if (last.y > highest.y)
                    highest = last;
            }
        }

        Assert.Null(load.World);
        Assert.True(highest.y > bucket.y + 2f);
        Assert.True(Vector3.Distance(last, catapult.Position) > 10f);
        Click(KeyCode.Mouse1);
        Assert.Null(machine.ControllingPlayer);
    }

    [Fact]
    public void TheCatapultThePlayerDrawsAndReleasesThrowsItsLoad()
    {
        Check(CatapultShot);
    }

    // A spike trap's trigger hurts a unit that comes at its points, not one that moves along them: the player dropping
    // onto upright spikes takes their 20 piercing from the trap.
    static void SpikeTrap(Player player)
    {
        // On the ground a step ahead.
        Vector3 ahead = new Vector3(player.Transform.forward.x, 0f, player.Transform.forward.z).normalized;
        RaycastHit ground;
        Assert.True(Physics.Raycast(player.Position + ahead * 3f + Vector3.up * 5f, Vector3.down, out ground, 20f, g.Constant.LayerTerrainMask));
        var trap = Place(1507, ground.point);
        var hurts = new List<DamageInstance>();
        Action<Entity, DamageInstance> onDamaged = (entity, damage) => { if (entity == player) hurts.Add(damage); };
        g.World.OnEntityDamaged += onDamaged;
        try
        {
            player.Relocate(trap.Position + Vector3.up * 5f);
            Frames(40);
        }
        finally
        {
            g.World.OnEntityDamaged -= onDamaged;
        }

        var hurt = Assert.Single(hurts, damage => damage.Source == trap);
        Assert.Equal(DamageType.Piercing, hurt.Type);
        Assert.Equal(20f, hurt.Damage);
    }

    [Fact]
    public void DroppingOntoTheSpikesOfATrapHurtsThePlayer()
    {
        Check(SpikeTrap);
    }

    // With a grenade in the active hotbar slot, holding the button starts its throw action and letting go ends it: the
    // master takes one grenade from the stack and throws it from the hand, up and away along the player's aim (its
    // blast is ExplosionTests').
    static void ThrowGrenade(Player player)
    {
        var grenades = player.AddItem(g.DB.GetItem(new AssetID(1508)), 2, InventoryChangeCause.CRAFT, true);
        CmdHotbarSet.Fire(new HotbarSlotData(grenades), 1, true, true);
        Frames(3);
        Vector3 hand = player.Position + Vector3.up;

        Input.SetKey(KeyCode.Mouse0, true);
        Frames(10);
        Assert.True(player.IsActing);
        Input.SetKey(KeyCode.Mouse0, false);
        Frames(3);
        Assert.Equal(1, grenades.Count);
        Entity thrown = g.World._entities.Values.First(e => e.GO != null && e.GO.GetComponent<GrenadeHandler>() != null);
        Assert.Equal(grenades.Prototype.ID, thrown.Prototype.ID);
        float highest = float.MinValue;
        for (int i = 0; i < 4; i++)
        {
            Frames(1);
            highest = Mathf.Max(highest, thrown.GO.transform.position.y);
        }

        Assert.True(highest > hand.y);
        Assert.True(Vector3.Dot(thrown.GO.transform.position - hand, player.AimDirection) > 3f);

        // When its fuse ends it blows up and takes the ground around it away.
        Vector3 blast = thrown.GO.transform.position;
        float ground = 0f;
        for (int i = 0; i < 30 && thrown.World != null; i++)
        {
            blast = thrown.GO.transform.position;
            ground = Ground(blast);
            Frames(1);
        }
        Frames(5);
        Assert.Null(thrown.World);
        Assert.True(Ground(blast) < ground - 1f, "ground " + ground + " -> " + Ground(blast));
    }

    // The volume of the voxels within 5 of the point.
    static float Ground(Vector3 point)
    {
        TerrainEngine.TerrainBlock block = TerrainEngine.WorldEngineExt.GetBlockFromWorldPosition(g.World.Engine, point);
        VectorI3 v = block.GetVoxelFromWorldPosition(point);
        float sum = 0f;
        for (int x = -5; x <= 5; x++)
            for (int y = -5; y <= 5; y++)
                for (int z = -5; z <= 5; z++)
                    sum += block.GetFloat(v.x + x, v.y + y, v.z + z);
        return sum;
    }

    [Fact]
    public void AGrenadeHeldAndLetGoIsThrownFromTheHand()
    {
        Check(ThrowGrenade);
    }

    // /killme kills the player where it lies, thrown as a ragdoll (as a fall or a blast throws it); the death panel's
    // respawn sends the death reaction, and the master brings the player back alive, whole, up, at its spawn point.
    static void DeathAndRespawn(Player player)
    {
        player.Relocate(HostedGameTests.s_Ashore + new Vector3(6f, 0f, 6f));
        Frames(2);
        WuEnterRagdoll.Fire(player);
        Frames(5);

        ConsoleCommandProcessor.Process("/killme");
        Frames(2);
        Assert.True(player.AwaitingRespawn());
        Assert.Equal(0, player.HP);
        Assert.True(player.IsRagdolled);

        typeof(g).Assembly.GetType("ylands.CmdDeathReaction").GetMethod("Fire_Respawn").Invoke(null, null);
        Frames(10);
        // The respawn puts the player 0.5 above its spawn point, on the master and here alike; it lands first.
        for (int i = 0; i < 100 && player.Motion.Type != MotionType.WALK; i++)
            Frames(1);

        Assert.False(player.IsRagdolled);
        Assert.False(player.IsDead);
        Assert.Equal(player.MaxHP, player.HP);
        Assert.Equal(1, player.RespawnCount);
        Assert.Same(player, g.Player);
        Assert.True(Vector3.Distance(player.Position, HostedGameTests.s_Ashore) < 1f);
    }

    [Fact]
    public void KillmeKillsThePlayerAndTheRespawnBringsItBackAtItsSpawnPoint()
    {
        Check(DeathAndRespawn);
    }

    // Killed again, the player takes a new character instead (the death panel's change of character): the master makes
    // a new player of the avatar at a starting place of its role, leaves the old one's corpse and removes it, and the
    // new one becomes the local player once the world around it is loaded.
    static void NewCharacter(Player player)
    {
        ConsoleCommandProcessor.Process("/killme");
        Frames(2);
        Assert.True(player.AwaitingRespawn());
        var avatar = new ScenarioAvatarDescriptor { RoleId = player.ScenarioRoleID, Character = player.BodyDescriptor, Name = player.Name };

        typeof(g).Assembly.GetType("ylands.CmdDeathReaction").GetMethod("Fire_ChangeCharacter").Invoke(null, new object[] { avatar });
        StepUntil(() => g.Player != null && g.Player != player, 60);

        Assert.NotNull(g.Player);
        Assert.NotSame(player, g.Player);
        Assert.True(g.Player.IsAlive);
        Assert.Equal(player.Name, g.Player.Name);
        Assert.Null(player.World);
    }

    [Fact]
    public void ADeadPlayerWhoTakesANewCharacterPlaysOnAsIt()
    {
        Check(NewCharacter);
    }

    // Last, as it ends the game: after a walk and a quicksave (F10), the main-menu key opens the in-game menu, whose exit
    // to the main menu saves and ends the game and loads the main menu, where the camera turns down from the sky and the
    // menu's canvas shows again. The play scene's objects went with it (its canvas, StartUp's object with its update loop,
    // the music manager), so that the next game builds its own, whose singletons and music start anew. Continue there
    // loads the game, with no deserialization error, with the player within 0.5 m of where it was saved, with its hit
    // points, what it carries (five berries, 801, on the hotbar as in the inventory, and a fibre, 2701, of the three
    // whose two made a rope, 2744, with the crafting command) and wears (the creator's outfit of its role), its know-how
    // (the known recipes, the rope's, 2745, heading the crafting history), its look (the random avatar's, whose hair
    // is never the default bald) and a chest's contents (fibres and berries dragged into its slots before).
    static void QuitToMainMenu(Player player)
    {
        // A chest beside the player, with fibres and berries dragged from the character panel's inventory tab into its slots.
        Entity chest = EntityDamageTests.Place(2730, player.Position + player.Transform.right * 1.5f);
        WorkstationTests.Chat("/additem 2701 5");
        WorkstationTests.Chat("/additem 801 2");
        CmdUseEntity.Fire(chest, chest.GetModule<ContainerModule>().SelectAction(player));
        Frames(4);
        var panel = ylands.gui.g.CharPanel;
        Assert.Same(chest.GetModule<ContainerModule>(), panel.ActiveContainer);
        Game.Tests.Gui.HudTests.Click(panel.m_InventoryButton.gameObject);
        Frames(4);
        foreach (var put in new[] { new { Item = 2701, Slot = 2 }, new { Item = 801, Slot = 0 } })
            Game.Tests.Gui.GuiPanelTests.Drag(panel.InventoryGrid.Slots[Array.FindIndex(player.Inventory.Slots, i => i != null && i.Prototype.ID == new AssetID(put.Item))].Content, panel.m_ContainerGrid.Slots[put.Slot].Content);
        Game.Tests.Gui.HudTests.Click(panel.m_CloseButton.gameObject);
        Func<Entity, string> held = e => string.Join(",", e.GetModule<ContainerModule>().Content.Slots.Select(i => i == null ? "-" : i.Prototype.ID + "x" + i.Count));
        Assert.Equal("801x2,-,2701x5,-", held(chest));
        player.AddItem(g.DB.GetItem(new AssetID(801)), 5, InventoryChangeCause.LOOT_MANUAL, true);
        player.AddItem(g.DB.GetItem(new AssetID(2701)), 3, InventoryChangeCause.LOOT_MANUAL, true);
        Frames(2); // the rope is learnt once the fibres are met
        CmdCraft.Fire(g.DB.GetRecipe(new AssetID(2745)), 1);
        StepUntil(() => player.KnowHow.GetCraftingHistory().Count > 0, 10);
        Assert.Same(g.DB.GetRecipe(new AssetID(2745)), player.KnowHow.GetCraftingHistory()[0]);
        string known = string.Join(",", player.KnowHow.KnownRecipes.Select(r => r.ID).OrderBy(id => (int)id));
        CharacterBodyDescriptor look = player.BodyDescriptor;
        Assert.NotEqual(0, look.HairType);
        string carried = Carried(player);
        Assert.Contains("801x5", carried);
        Assert.Contains("2701x1", carried);
        Input.SetKey(KeyCode.W, true);
        Frames(20);
        Input.SetKey(KeyCode.W, false);
        Click(KeyCode.F10);
        Click(KeyboardBindings.Instance.Get(ActionTrigger.MAIN_MENU).Primary.Key.AsKeyCode());
        Frames(2);
        var menu = ylands.gui.YGUIIngameMenu.Instance.m_PanelMenuTop;
        Assert.True(menu.IsActive);

        Vector3 at = player.Position;
        int hp = player.HP;
        DateTime exit = DateTime.Now;
        menu.m_ExitMMButton.OnSubmit(null);
        StepUntil(() => ylands.gui.CStarterScene.Instance != null && ylands.gui.CStarterScene.Instance.MainCanvasObject.activeSelf, 120);

        Assert.Null(g.GameState);
        Assert.Equal("Starter", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.True(ylands.gui.CStarterScene.Instance.MainCanvasObject.activeSelf);
        Assert.True(ylands.gui.CStarterScene.Instance.StartMenuPanel.IsActive);
        Assert.Null(GameObject.Find("StartUp"));
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<UpdateLoop>());
        Assert.True(ylands.gui.YGUICanvas.Instance == null);
        Assert.True(CMusicManager.Instance == null);
        // The main menu's own mixer has set the master volume back, which the exit silenced (-80 dB) before it left the play.
        float masterVol;
        CMasterMixer.Instance.MasterMixer.GetFloat("MasterVol", out masterVol);
        Assert.NotEqual(-80f, masterVol);
        // The game was saved on the way out.
        Assert.Contains(System.IO.Directory.GetFiles(YSaveManager.RootSaveFolder, "*" + YSaveManager.PlaysSufix, System.IO.SearchOption.AllDirectories),
            file => System.IO.File.GetLastWriteTime(file) >= exit);
        var error = Console.Error;
        var log = new System.IO.StringWriter();
        Console.SetError(log);
        try
        {
            ylands.gui.CStarterScene.Instance.m_ContinueButton.OnSubmit(null);
            StepUntil(() => g.IsGameReady && g.World.bSimulating && g.Player != null, 300);
        }
        finally { Console.SetError(error); error.Write(log); }
        Assert.DoesNotContain("Deserialization Errors", log.ToString());
        Assert.True(Vector3.Distance(at, g.Player.Position) < 0.5f, at + " -> " + g.Player.Position);
        Assert.InRange(g.Player.HP, hp - 1, hp + 1);
        Assert.Equal(carried, Carried(g.Player));
        Assert.Same(g.DB.GetRecipe(new AssetID(2745)), g.Player.KnowHow.GetCraftingHistory()[0]);
        Assert.Equal(known, string.Join(",", g.Player.KnowHow.KnownRecipes.Select(r => r.ID).OrderBy(id => (int)id)));
        Assert.Equal(look, g.Player.BodyDescriptor);
        Assert.Equal("801x2,-,2701x5,-", held(g.World.GetEntity(chest.Uid)));
    }

    // The inventory's, the equipment's and the hotbar's items (a hotbar's item is one of the inventory's).
    static string Carried(Player p)
    {
        return string.Join(",", p.Inventory.AllItems.Select(i => i.Prototype.ID + "x" + i.Count)) + " wears " +
            string.Join(",", Enumerable.Range(0, 7).Select(s => p.GetEquippedItem((EquipmentSlot)s)).Where(i => i != null).Select(i => i.Prototype.ID)) + " hotbar " +
            string.Join(",", Enumerable.Range(0, Player.HOTBAR_SLOT_COUNT).Select(p.GetHotbarSlot)
                .Select(h => h.Item == null ? "-" : p.Inventory.AllItems.Contains(h.Item) ? h.Item.Prototype.ID.ToString() : "copy"));
    }

    [Fact]
    public void TheInGameMenusExitEndsTheGameAndBringsBackTheMainMenu()
    {
        Check(QuitToMainMenu);
    }
}
