using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ylands;
using ylands.gui;
using Game.Tests.Starts;
using g = ylands.g;

namespace Game.Tests.Gui
{
    // The play scene's panels, each opened as the game opens it in a hosted new yland of the shipped definitions. The jobs share one start: the first test to run plays the game and checks every job in it,
    // in this order; each test then reports its own job's outcome.
    [Collection("Engine")]
    public class GuiPanelTests
    {
        static readonly Action[] Jobs = { CharPanelDrag, Codex, DeathScreen,
            TrialNotice, HostSettings, Settings, CraftingHint, Crafting, DebugPanels, ContainerDrag, WorkstationUpgrade, Dyeing,
            PotionMaking, TerraformerHint, Speech, InstancedRendering, Question, SignText, Feedback, Landing };
        static Dictionary<Action, Exception> s_Outcomes;
        static GameServices.MailReceiver s_Mail;

        static void Check(Action job)
        {
            if (s_Outcomes == null)
            {
                s_Outcomes = Jobs.Concat(new Action[] { Ended }).ToDictionary(each => each, each => new Exception("The play start ended before the job ran."));
                s_Mail = new GameServices.MailReceiver(0, Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
                try
                {
                    // The feedback mail goes to the receiver on this machine, plainly (no SSL).
                    string[] mailSettings = { "-s_feedback.smtpServer:127.0.0.1", "-i_feedback.smtpPort:" + s_Mail.Port, "-b_feedback.smtpSsl:false" };
                    PlaySceneTests.PlayFromMainMenu(mailSettings, () => { SetTrial(true); PlaySceneTests.HostNewYland(); }, () =>
                    {
                        WaitForPlay();
                        foreach (var each in Jobs)
                        {
                            try { each(); s_Outcomes.Remove(each); }
                            catch (Exception e) { s_Outcomes[each] = e; }
                            // Each job begins with no panel open.
                            for (int i = 0; i < 10 && ylands.gui.g.PanelManager.Current != null; i++)
                                ylands.gui.g.PanelManager.GoBackInPanelSuccession();
                            Steps(2);
                        }
                        TutorialHintEntryProcessor.ResetHintReadState(); // the jobs mark hints read, which the settings keep
                    });
                    try { Ended(); s_Outcomes.Remove(Ended); }
                    catch (Exception e) { s_Outcomes[Ended] = e; }
                }
                finally
                {
                    SetTrial(false);
                    s_Mail.Dispose();
                }
            }
            Exception failure;
            if (s_Outcomes.TryGetValue(job, out failure))
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        internal static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step(0.02f);
            Input.SetKey(key, false);
            EngineLoop.Step(0.02f);
        }

        // The play starts once the loading screen has been shown for two seconds of real time and has faded: the hotbar comes up.
        internal static void WaitForPlay()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!ylands.gui.g.YHotbar.IsVisible && clock.Elapsed.TotalSeconds < 600)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(ylands.gui.g.YHotbar.IsVisible);
            Steps(2);
        }

        static void Steps(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.Step(0.05f);
        }

        // Dragging a slot's content onto another's with the pointer, in the order the engine's event system sends it.
        internal static void Drag(YGUISlotContent from, MonoBehaviour to)
        {
            var data = new PointerEventData(EventSystem.current);
            EventSystem.current.pointerOverObject = to.gameObject;
            from.OnBeginDrag(data);
            from.OnDrag(data);
            ((IDropHandler)to).OnDrop(data);
            from.OnEndDrag(data);
            EventSystem.current.pointerOverObject = null;
            Steps(4);
        }

        // The inventory key opens the character panel on its inventory grid, which shows a picked-up stack; dragged to
        // another inventory slot the stack moves there (CmdInventorySwap), dragged onto a hotbar slot it goes on the
        // hotbar (CmdHotbarSet); its details drop one of it (CmdDrop).
        static void CharPanelDrag()
        {
            Press(KeyCode.I);
            YGUICharPanel panel = ylands.gui.g.CharPanel;
            Assert.Same(panel, ylands.gui.g.PanelManager.Current);
            Assert.Equal(YGUICharPanel.EMode.INVENTORY, panel.CurrentMode);

            // The player picks up three fibres.
            ItemPrototype rope = g.DB.GetItem(new AssetID(2701));
            Item picked = Item.Create(rope, 3);
            picked.Object.AddToWorld(g.Player.World, g.Player);
            picked.Object._storage = null;
            g.Player.AddItem(picked, InventoryChangeCause.LOOT_AUTOMATIC, true);
            panel.OnSetModeInventory();
            Steps(4);
            Item stack = g.Player.Inventory.Slots[0];
            Assert.Equal(rope, stack.Prototype);
            var slots = panel.InventoryGrid.Slots;
            Assert.Same(stack, ((YGUISlotContentInventory)slots[0].Content).Content);

            Drag(slots[0].Content, slots[4].Content);
            Assert.Null(g.Player.Inventory.Slots[0]);
            Assert.Same(stack, g.Player.Inventory.Slots[4]);
            Assert.Same(stack, ((YGUISlotContentInventory)slots[4].Content).Content);

            var hotbarSlot = (YGUISlotContentHotbarPM)ylands.gui.g.YHotbar.HotbarGrid.Slots[3].Content;
            Drag(slots[4].Content, hotbarSlot);
            Assert.Same(stack, g.Player.GetHotbarSlot(hotbarSlot.IndexInHotbar).Item);

            // A click on the stack opens its details, whose drop (one, with stack confirmation off) leaves two.
            slots[4].Content.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
            Steps(2);
            YGUIItemPreviewPanel details = ylands.gui.g.YCanvasGUI.m_ItemPreviewPanel;
            Assert.Same(details, ylands.gui.g.PanelManager.Current);
            Assert.True(details.m_DropButton.interactable);
            HudTests.Click(details.m_DropButton.gameObject);
            Steps(4);
            Assert.Equal(2, stack.Count);
            HudTests.Click(details.transform.Find("Close").gameObject);
            Assert.Same(panel, ylands.gui.g.PanelManager.Current);
        }

        [Fact]
        public void CharPanelDragMovesItemsBetweenInventorySlotsAndToTheHotbar()
        {
            Check(CharPanelDrag);
        }

        // Once the session has ended, the character panel's equipment grid (started when the panel opened) has left the
        // player change, which would keep it and its ended world.
        static void Ended()
        {
            Assert.DoesNotContain(LocalCallbacks.OnPlayerChange.GetInvocationList(), d => d.Target is YGUISlotGridEquip);
        }

        [Fact]
        public void AnEndedSessionsEquipmentGridLeavesThePlayerChange()
        {
            Check(Ended);
        }
        // Opening the character panel the first time shows its tutorial hint: the codex notice names the hint's topic,
        // and the codex key then opens the codex on that topic's page; the hint counts as read.
        static void Codex()
        {
            TutorialHintEntryProcessor.ResetHintReadState();
            Press(KeyCode.I);
            Steps(2);
            Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null));
            Press(KeyCode.I);
            Assert.Null(ylands.gui.g.PanelManager.Current);

            Press(KeyCode.F1);
            YGUIPanelCodex codex = ylands.gui.g.YCanvasGUI.CodexPanel;
            Assert.Same(codex, ylands.gui.g.PanelManager.Current);
            Assert.Equal(new[] { "charpanel" }, codex.m_TextOverlays.Where(page => page.activeSelf).Select(page => page.name));
            Assert.False(codex.m_FrontPageObjects.activeSelf);
        }

        [Fact]
        public void FirstCharPanelOpeningPointsTheCodexAtItsTopic()
        {
            Check(Codex);
        }

        // The player's death opens the death screen with its cause; its respawn brings the player back and closes it.
        static void DeathScreen()
        {
            ConsoleCommandProcessor.Process("/killme");
            Steps(4);
            YGUIActorDeadPanel dead = ylands.gui.g.YCanvasGUI.m_ActorDeadPanel;
            Assert.Same(dead, ylands.gui.g.PanelManager.Current);
            Assert.True(dead.m_ButtonRespawn.interactable);
            Assert.NotEmpty(dead.m_DeadCauseText.text);

            dead.m_ButtonRespawn.OnSubmit(null);
            Steps(10);
            Assert.False(g.Player.IsDead);
            Assert.Null(ylands.gui.g.PanelManager.Current);
        }

        [Fact]
        public void DeathOpensTheDeathScreenWhoseRespawnBringsThePlayerBack()
        {
            Check(DeathScreen);
        }

        // The licence stand-in refuses every login, so no trial is ever granted: the session is made a trial by the test
        // itself (before the game is ready, when the trial display looks for its panel) and its timer set running here,
        // with no time logged to the servers before the test ends.
        static void SetTrial(bool trial)
        {
            typeof(DrmWatcher).GetProperty("IsTrial").SetValue(DrmWatcher.Instance, trial);
            if (!trial)
                Field("_sendMoreLogTimeRequests").SetValue(DrmWatcher.Instance, false);
        }

        static System.Reflection.FieldInfo Field(string name)
        {
            return typeof(DrmWatcher).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        }

        // The trial's timer running with 1:02:05 left (after the half hour that an extension would add) shows that time in
        // the trial panel's countdown; when no time is left, the trial notice comes up.
        static void TrialNotice()
        {
            YGUIPanelTrial panel = UnityEngine.Object.FindObjectOfType<YGUIPanelTrial>();
            try
            {
                Field("_tNextLogTime").SetValue(DrmWatcher.Instance, Time.unscaledTime + 1000f);
                Field("_sendMoreLogTimeRequests").SetValue(DrmWatcher.Instance, true);
                for (int i = 0; i < 25; i++) // the display reads the time left once a second
                {
                    Field("_realTimeDeadline").SetValue(DrmWatcher.Instance, Time.unscaledTime + 1800f + 3725.5f);
                    Steps(1);
                }
                Assert.EndsWith("01:02:05", panel.m_CountdownText.text);
                Assert.False(ylands.gui.g.YCanvasGUI.IsTrialPanelActive());

                // Time was logged just now, so the notice's stop of the timer logs none (the refusing servers would end the game).
                DrmWatcher.Instance._tLastLogTimeSent = DateTime.Now;
                Field("_realTimeDeadline").SetValue(DrmWatcher.Instance, Time.unscaledTime + 1800f);
                Steps(30);
                Assert.True(panel.IsActive);
                Assert.True(panel.m_Content.activeSelf);
                Assert.True(ylands.gui.g.YCanvasGUI.IsTrialPanelActive());
            }
            finally
            {
                SetTrial(false);
                panel.Hide();
            }
        }

        [Fact]
        public void TrialPanelCountsDownTheTrialTimeAndComesUpWhenItEnds()
        {
            Check(TrialNotice);
        }

        // The online settings of the pause menu's settings open the host settings on the game's own; a new passphrase
        // and player limit are kept in the game's settings after Done.
        static void HostSettings()
        {
            YlandSettings settings = g.GameState.Settings;
            string password = settings.mMpPassword;
            int players = settings.mMaxConcurrentPlayers;
            try
            {
                Press(KeyCode.Escape);
                HudTests.Click(ylands.gui.g.Menu.m_PanelMenuTop.transform.Find("Configure").gameObject);
                ylands.gui.g.Menu.m_ConfigPanels.ConfigPanelTop.OnOpenOnline();
                CGUIPanelGameOverview host = ylands.gui.g.YCanvasGUI.GameOverviewPanel;
                Assert.Same(host, ylands.gui.g.PanelManager.Current);
                Assert.Equal(CGUIPanelGameOverview.EVisibility.OFFLINE, host.GameVisibility);

                host.Password = "gull";
                host.TotalPlayersMax = 5;
                host.OnDonePressed();

                Assert.Equal("gull", settings.mMpPassword);
                Assert.Equal(5, settings.mMaxConcurrentPlayers);
                Assert.Same(ylands.gui.g.Menu.m_ConfigPanels.ConfigPanelTop, ylands.gui.g.PanelManager.Current);
            }
            finally
            {
                settings.mMpPassword = password;
                settings.mMaxConcurrentPlayers = players;
            }
        }

        [Fact]
        public void HostSettingsKeepTheNewPassphraseAndPlayerLimit()
        {
            Check(HostSettings);
        }

        // The pause menu's settings open the graphics, audio and controls panels: a preset confirmed there is applied to
        // the quality settings, the music volume reaches the mixer and the controller chosen reaches the controls.
        static void Settings()
        {
            GfxQualityConfig quality = GfxQualityConfig.Current;
            float music = CvarAudioMusicVolume.Value;
            ControllerTypeSelection controller = CControls.Instance.CurrentSelectionType;
            CGUIConfigPanels panels = ylands.gui.g.Menu.m_ConfigPanels;
            try
            {
                Press(KeyCode.Escape);
                HudTests.Click(ylands.gui.g.Menu.m_PanelMenuTop.transform.Find("Configure").gameObject);
                panels.ConfigPanelTop.OnOpenGFX();
                CGUIPanelConfigGFX gfx = panels.ConfigPanelGFX;
                Assert.Same(gfx, ylands.gui.g.PanelManager.Current);
                float shadows = QualitySettings.shadowDistance;
                gfx._dropQualityPreset.value = gfx._dropQualityPreset.FindOptionByPayload((int)GfxQualityPresetLevel.Low);
                gfx.OnDone();
                Steps(2);
                Assert.Same(panels.ConfigPanelConfirmation, ylands.gui.g.PanelManager.Current);
                panels.ConfigPanelConfirmation.OnConfirmed();
                Assert.Equal(GfxQualityPresetLevel.Low, GfxQualityConfig.Current.PresetLevel);
                Assert.NotEqual(shadows, QualitySettings.shadowDistance);

                Press(KeyCode.Escape);
                HudTests.Click(ylands.gui.g.Menu.m_PanelMenuTop.transform.Find("Configure").gameObject);
                panels.ConfigPanelTop.OnOpenAudio();
                CGUIPanelConfigAudio audio = panels.ConfigPanelAudio;
                Assert.Same(audio, ylands.gui.g.PanelManager.Current);
                GuiMainMenuTests.TurnsDown("MusicVol", () => { audio.m_MusicSlider.value = 2f; audio.OnMusicSliderChange(); }); // what the slider's change calls
                audio.OnDone();

                panels.ConfigPanelTop.OnOpenControls();
                CGUIPanelConfigControls controls = panels.ConfigPanelControls;
                Assert.Same(controls, ylands.gui.g.PanelManager.Current);
                controls.m_ControllerDrop.value = controls.m_ControllerDrop.FindOptionByPayload(ControllerTypeSelection.KEYBOARD);
                controls.OnDone();
                Assert.Equal(ControllerTypeSelection.KEYBOARD, CControls.Instance.CurrentSelectionType);
                Assert.Same(panels.ConfigPanelTop, ylands.gui.g.PanelManager.Current);
            }
            finally
            {
                GfxQualityConfig.SetCurrent(quality);
                CvarAudioMusicVolume.Value = music;
                CControls.Instance.CurrentSelectionType = controller;
                GameConfig.Save(); // the preferences this process keeps are read again by later tests' starts
            }
        }

        [Fact]
        public void SettingsPanelsOfThePauseMenuApplyTheirChanges()
        {
            Check(Settings);
        }

        // Opening the crafting tab the first time brings up its tutorial hint: it counts as read and the codex key opens
        // the codex on the crafting page.
        static void CraftingHint()
        {
            TutorialHintEntryProcessor.ResetHintReadState();
            TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null).ForEach(hint => hint.MarkAsRead());
            Press(KeyCode.I);
            ylands.gui.g.CharPanel.OnSetModeCrafting();
            Steps(2);
            Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));
            ylands.gui.g.PanelManager.GoBackInPanelSuccession();

            Press(KeyCode.F1);
            YGUIPanelCodex codex = ylands.gui.g.YCanvasGUI.CodexPanel;
            Assert.Same(codex, ylands.gui.g.PanelManager.Current);
            Assert.Equal(new[] { "crafting" }, codex.m_TextOverlays.Where(page => page.activeSelf).Select(page => page.name));
        }

        [Fact]
        public void FirstCraftingTabOpeningPointsTheCodexAtCrafting()
        {
            Check(CraftingHint);
        }

        // Two fibres picked up teach the rope; in the crafting tab its recipe picked from the grid and made with the craft
        // button (one, stack confirmation off) puts a rope in the inventory for the two fibres. The known recipes fit on one
        // page, so with the scroll bar at its end the grid still shows them from its first line.
        static void Crafting()
        {
            ItemPrototype fibre = g.DB.GetItem(new AssetID(2701)), rope = g.DB.GetItem(new AssetID(2744));
            g.Player.AddItem(fibre, 2, InventoryChangeCause.LOOT_AUTOMATIC, true);
            int fibres = g.Player.Inventory.CountStacks(fibre);
            Press(KeyCode.I);
            YGUICharPanel panel = ylands.gui.g.CharPanel;
            panel.OnSetModeCrafting();
            Steps(2);
            panel.m_ItemGridScrollbar.value = 0f;
            var recipe = panel.m_CraftingGrid.Slots.Select(slot => (YGUISlotContentCrafting)slot.Content)
                .Single(content => content.CraftingOpt != null && content.CraftingOpt.Recipe.ID == new AssetID(2745));
            recipe.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
            Assert.Same(recipe.CraftingOpt.Recipe, panel.m_CraftingOuput.ShownRecipe.Recipe);

            panel.m_CraftingOuput.CraftSelectedProduct();
            Steps(4);

            Assert.Equal(1, g.Player.Inventory.CountStacks(rope));
            Assert.Equal(fibres - 2, g.Player.Inventory.CountStacks(fibre));
        }

        [Fact]
        public void CraftingTabMakesTheRecipePickedFromItsGrid()
        {
            Check(Crafting);
        }

        // The debug console commands (developers' commands) show the debug panels: /debugaudio 1 the audio panel with the audio
        // settings, /debugstates 1 the states panel; 0 hides them again.
        static void DebugPanels()
        {
            Game.Tests.Building.BuildingTests.WithDevCommands(() =>
            {
                CDebugPanelsManager panels = CDebugPanelsManager.Instance;
                ConsoleCommandProcessor.Process("/debugaudio 1");
                ConsoleCommandProcessor.Process("/debugstates 1");
                Steps(2);
                Assert.True(panels.m_PanelAudio.activeSelf);
                Assert.StartsWith("Audio Config:", panels.m_AudioAddInfo.text);
                Assert.True(panels.m_PanelStats.activeSelf);

                ConsoleCommandProcessor.Process("/debugaudio 0");
                ConsoleCommandProcessor.Process("/debugstates 0");
                Assert.False(panels.m_PanelAudio.activeSelf);
                Assert.False(panels.m_PanelStats.activeSelf);
            });
        }

        [Fact]
        public void DebugCommandsShowAndHideTheDebugPanels()
        {
            Check(DebugPanels);
        }

        // The camera turned as the mouse turns it (whatever the settings' inverted camera) until it looks down by pitch
        // degrees (up if less than 0); the pitch before is returned.
        internal static float Look(float pitch)
        {
            CCamera camera = g.CameraMgr.activeCamera;
            Func<float> now = () => -(float)Math.Asin(camera.transform.forward.y) * Mathf.Rad2Deg;
            float before = now();
            for (int i = 0; i < 4; i++)
                camera.Rotate(new Vector3(0, now() - pitch, 0), true, true);
            return before;
        }

        // The item got with /additem, in hand and placed with a click where its placing preview rests, the camera looking
        // down ahead: it stands on the ground there, aimed at, for the job; then it is taken away.
        internal static void WithPlaced(int id, Action<Entity> job)
        {
            float pitch = Look(35);
            Entity placed = null;
            try
            {
                WorkstationTests.Take(id, 1);
                placed = g.Player.ActiveItem.Object; // the item placed: taken away at the end even if it never comes into focus
                WorkstationTests.Place(id);
                RaycastHit ground;
                Assert.True(Physics.Raycast(placed.Position + Vector3.up, Vector3.down, out ground, 5, g.Constant.LayerTerrainMask));
                Assert.InRange(placed.GO.GetComponent<Collider>().bounds.min.y - ground.point.y, -0.05f, 0.05f);
                job(placed);
            }
            finally
            {
                Look(pitch);
                if (placed != null && placed.World != null) placed.Destroy();
            }
        }

        // The use key held on the placed item (a use that is a hold) until a panel opens.
        static void HoldUse()
        {
            Input.SetKey(KeyCode.Mouse1, true);
            try { WorkstationTests.Until(() => ylands.gui.g.PanelManager.Current != null); }
            finally { Input.SetKey(KeyCode.Mouse1, false); }
            Steps(4);
        }

        // The player places a chest; a tap of the use key on it (its container-open action) shows the character panel with
        // the chest's grid beside it; a stack dragged from the inventory tab onto the chest's third slot goes there
        // (CmdContainerDeposit) and shows in it; the take-all button brings it back to the inventory.
        static void ContainerDrag()
        {
            ItemPrototype rope = g.DB.GetItem(new AssetID(2701));
            WorkstationTests.Chat("/additem 2701 1");
            int ropes = g.Player.Inventory.CountStacks(rope);
            Item stack = g.Player.Inventory.Slots.First(item => item != null && item.Prototype == rope);
            WithPlaced(2730, placed =>
            {
                var chest = placed.GetModule<ContainerModule>();
                WorkstationTests.Click(KeyCode.Mouse1, 1);
                YGUICharPanel panel = ylands.gui.g.CharPanel;
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);
                Assert.Same(chest, panel.ActiveContainer);
                HudTests.Click(panel.m_InventoryButton.gameObject);
                Steps(4);

                var target = panel.m_ContainerGrid.Slots[2].Content;
                Drag(panel.InventoryGrid.Slots[Array.IndexOf(g.Player.Inventory.Slots, stack)].Content, target);
                Assert.Same(stack, chest.Content[2]);
                Assert.Same(stack, ((YGUISlotContentContainer)target).Content);

                HudTests.Click(panel.transform.Find("ContainerPanel/TakeAllContainerContent").gameObject);
                Steps(4);
                Assert.Null(chest.Content[2]);
                Assert.Equal(ropes, g.Player.Inventory.CountStacks(rope));
                HudTests.Click(panel.m_CloseButton.gameObject);
            });
        }

        [Fact]
        public void ContainerPanelTakesTheStackDraggedOntoThePlacedChestsSlotAndGivesAllBack()
        {
            Check(ContainerDrag);
        }

        // Using the loom opens the character panel with its upgrades beside it; the shuttle dragged from the inventory
        // tab onto an upgrade slot is fitted (CmdWorkstationUpgradeMod) and shows there.
        static void WorkstationUpgrade()
        {
            Item saw = g.Player.AddItem(g.DB.GetItem(new AssetID(2703)), 1, InventoryChangeCause.LOOT_AUTOMATIC, true);
            var bench = PlayerCommandSceneTests.Put(2704, new Vector3(-1, 0, 0)).GetModule<WorkstationModule>();
            CmdUseEntity.Fire(bench.Entity, bench.SelectAction(g.Player));
            Steps(14); // the workstation's use (716) is a hold of 0.2 s: ten ticks, a frame each
            YGUICharPanel panel = ylands.gui.g.CharPanel;
            Assert.Same(panel, ylands.gui.g.PanelManager.Current);
            Assert.Same(bench, panel.WorkstationArea.ActiveWorkstation);
            HudTests.Click(panel.m_InventoryButton.gameObject);
            Steps(4);

            var slot = panel.WorkstationArea.m_ImprovGrid.Slots[0].Content;
            Drag(panel.InventoryGrid.Slots[Array.IndexOf(g.Player.Inventory.Slots, saw)].Content, slot);
            Assert.Same(saw, Assert.Single(bench.Upgrades).Item);
            Assert.Same(saw, ((YGUISlotContentWrkstImprov)slot).Content);
            HudTests.Click(panel.m_CloseButton.gameObject);
            Assert.Null(ylands.gui.g.PanelManager.Current);
        }

        [Fact]
        public void WorkstationPanelFitsTheUpgradeDraggedOntoItsSlot()
        {
            Check(WorkstationUpgrade);
        }

        // A dyeing vat placed by the player opens the dyeing panel on a held use; the shirt and then the dye picked from its
        // grid and the dye button colour the shirt red for one dye (CmdDyeObject). With nine shirts the dye is past the grid's
        // first page (two lines of four) until its scroll bar is dragged to the end.
        static void Dyeing()
        {
            Item shirt = g.Player.AddItem(g.DB.GetItem(new AssetID(2749)), 1, InventoryChangeCause.LOOT_AUTOMATIC, true);
            g.Player.AddItem(shirt.Prototype, 8, InventoryChangeCause.LOOT_AUTOMATIC, true);
            Item dyes = g.Player.AddItem(g.DB.GetItem(new AssetID(2748)), 2, InventoryChangeCause.LOOT_AUTOMATIC, true);
            WithPlaced(2746, vat =>
            {
                HoldUse();
                YGUIDyeingPanel panel = ylands.gui.g.YCanvasGUI.ColorizationPanel;
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);

                Func<IEnumerable<YGUISlotContentInventoryDyeables>> shown = () => panel.m_InventoryGrid.Slots.Select(slot => (YGUISlotContentInventoryDyeables)slot.Content);
                shown().Single(content => content.Content == shirt).OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
                Assert.DoesNotContain(shown(), content => content.Content == dyes);
                panel.m_ItemGridScrollbar.value = 0f;
                shown().Single(content => content.Content == dyes).OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
                Assert.True(panel.m_DyeButton.interactable);
                HudTests.Click(panel.m_DyeButton.gameObject);
                Steps(4);
                Assert.Equal(ETextureColors.Red, shirt.CustomColor);
                Assert.Equal(1, dyes.Count);
                HudTests.Click(panel.transform.Find("Close").gameObject);
                Assert.Null(ylands.gui.g.PanelManager.Current);
            });
        }

        [Fact]
        public void DyeingPanelColoursThePickedItemWithThePickedDye()
        {
            Check(Dyeing);
        }

        // An alchemy table placed by the player opens the potion panel on a held use, on its inventory tab; the essence picked
        // from its grid as the base makes the table's potion, which the create button makes (CmdCraft) for two drops of the essence.
        // After eight full stacks the drops are past the grid's first page until its scroll bar is dragged to the end. On its
        // recipes tab a click on an empty slot picks nothing.
        static void PotionMaking()
        {
            ItemPrototype essence = g.DB.GetItem(new AssetID(2753)), potion = g.DB.GetItem(new AssetID(2754));
            g.Player.AddItem(essence, 40, InventoryChangeCause.LOOT_AUTOMATIC, true);
            Item drops = g.Player.AddItem(essence, 3, InventoryChangeCause.LOOT_AUTOMATIC, true);
            WithPlaced(2750, table =>
            {
                HoldUse();
                YGUIPotionMakingPanel panel = ylands.gui.g.YCanvasGUI.PotMakingPanel;
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);

                Func<IEnumerable<YGUISlotContentInventoryPotIngredients>> shown = () => panel.m_InventoryGrid.Slots.Select(slot => (YGUISlotContentInventoryPotIngredients)slot.Content);
                Assert.DoesNotContain(shown(), content => content.Content == drops);
                panel.m_ItemGridScrollbar.value = 0f;
                shown().Single(content => content.Content == drops).OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
                Assert.Same(potion, panel.m_ItemContent.ContentProto);
                Assert.True(panel.m_CreateButton.interactable);
                HudTests.Click(panel.m_CreateButton.gameObject);
                Steps(4);
                Assert.Equal(1, g.Player.Inventory.CountStacks(potion));
                Assert.Equal(41, g.Player.Inventory.CountStacks(essence));

                HudTests.Click(panel.m_RecipesToggle.gameObject);
                Steps(4);
                YGUISlotContent empty = panel.m_RecipesGrid.Slots.Select(slot => slot.Content).First(content => content.ContentHintName == string.Empty);
                empty.OnPointerClick(new PointerEventData(EventSystem.current) { pointerId = -1 });
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);
                HudTests.Click(panel.transform.Find("Close").gameObject);
                Assert.Null(ylands.gui.g.PanelManager.Current);
            });
        }

        [Fact]
        public void PotionPanelMakesThePotionOfTheIngredientsPicked()
        {
            Check(PotionMaking);
        }

        // The terraformer in the hands shows its hint panel with the tool's operation, brush and material, with no error in
        // its frames; the shape key's change (ChangeShapeMode) opens the brush list on the new shape.
        static void TerraformerHint()
        {
            Item item = g.Player.AddItem(g.DB.GetItem(new AssetID(22)), 1, InventoryChangeCause.CRAFT, true);
            int index = g.Player.GetActiveHotbarSlotIndex();
            YGUITerraformer hint = ylands.gui.g.YCanvasGUI.TerraformerHint;
            var error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            try
            {
                CmdHotbarSet.Fire(new HotbarSlotData(item), index, true, true);
                Steps(4);
                Assert.True(hint.IsActive && hint.gameObject.activeSelf);
                Assert.NotEmpty(hint.m_ActiveOperationPreviewText.text);
                Assert.Equal(hint.Terraformer.MorphSize.ToString("0.0#") + "m", hint.m_SizeText.text);

                item.GetUltraTerraformer().ChangeShapeMode();
                Steps(2);
                Assert.True(hint.m_BrushesList.IsActive);
                Assert.Equal(hint.m_BrushesList.ActiveBrushName, hint.m_BrushesList.m_DescriptionText.text);
            }
            finally
            {
                Console.SetError(error);
                CmdHotbarSet.Fire(default(HotbarSlotData), index, true, true);
            }
            Assert.False(log.ToString().Contains("ylands.gui.YGUITerraformer"), log.ToString());
        }

        [Fact]
        public void HeldTerraformerShowsItsHintPanel()
        {
            Check(TerraformerHint);
        }

        // What the job's frames log (the game's log and its errors, where a caught exception is reported).
        static string Logged(Action job)
        {
            TextWriter output = Console.Out, error = Console.Error;
            var log = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(log));
            Console.SetError(TextWriter.Synchronized(log));
            try { job(); }
            finally
            {
                Console.SetOut(output);
                Console.SetError(error);
            }
            return log.ToString();
        }

        // A line typed in the chat as a user types it: Enter opens the chat's input, the text is typed and Enter (a
        // moment later, as the chat ignores an Enter that comes at once) sends it.
        static void Say(string line)
        {
            Press(KeyCode.Return);
            YGUIConsole.Instance.m_ConsoleInputField.text = line;
            System.Threading.Thread.Sleep(300);
            Press(KeyCode.Return);
            Steps(2);
        }

        // A plain chat line is said aloud: the speaker's bubble shows it over the player, with no error; the inventory
        // key then opens the character panel again.
        static void Speech()
        {
            string log = Logged(() => Say("hello there"));
            Assert.DoesNotContain("Exception", log);
            YGUITextBubble bubble = Assert.Single(YGUITextBubbleManager.Instance.ActiveBubbles);
            Assert.Same(g.Player, bubble.LinkedToEnt);
            Assert.Equal("hello there", bubble.m_Text.text);

            Press(KeyCode.I);
            Assert.Same(ylands.gui.g.CharPanel, ylands.gui.g.PanelManager.Current);
        }

        [Fact]
        public void ChatLineShowsInTheSpeakersBubbleAndTheInventoryKeyStillWorks()
        {
            Check(Speech);
        }

        // A scenario script asks the player a question: the prompt shows it; the answer matching its option runs the
        // option's action, a second question, which the prompt then shows.
        static void Question()
        {
            var sure = new ylands.scripts.EditQuestionPlayerAction { Questioner = new ylands.scripts.ScriptTriggerObjectEntity(), Responder = new ylands.scripts.ScriptTriggerObjectEntity(), Question = "Sure?" };
            var ready = new ylands.scripts.EditQuestionPlayerAction
            {
                Questioner = new ylands.scripts.ScriptTriggerObjectEntity(),
                Responder = new ylands.scripts.ScriptTriggerObjectEntity(),
                Question = "Ready?",
                Options = new[] { new ylands.scripts.EditAskPlayerOption { Option = "yes", Action = new ylands.scripts.EditScriptAction[] { sure } } },
            };
            ready.Execute(g.Player);
            Steps(4);
            CGUITextInput prompt = ylands.gui.g.YCanvasGUI.TextInputPanel;
            Assert.EndsWith("Ready?", prompt.m_QuestionText.text);
            // The answer's confirmation cancelled gives the prompt back, for the answer to be changed; none is sent.
            prompt.m_InputField.text = "No";
            System.Threading.Thread.Sleep(300); // the prompt ignores a confirmation that comes with the key that opened it
            prompt.OnSubmit();
            Steps(2);
            Assert.Same(ylands.gui.g.YCanvasGUI.ConfirmationPanel, ylands.gui.g.PanelManager.Current);
            HudTests.Click(ylands.gui.g.YCanvasGUI.ConfirmationPanel.transform.Find("Cancel").gameObject);
            Steps(4);
            Assert.Same(prompt, ylands.gui.g.PanelManager.Current);

            PlaySceneTests.Answer("Yes");
            Assert.EndsWith("Sure?", prompt.m_QuestionText.text);
            PlaySceneTests.Answer("No");
        }

        [Fact]
        public void ScriptsQuestionIsShownAndItsAnswerRunsTheOptionsAction()
        {
            Check(Question);
        }

        // Writing on a sign (the text input action on an entity) shows the text prompt; the text answered is the sign's.
        static void SignText()
        {
            Entity sign = PlayerCommandSceneTests.Put(2743, new Vector3(0, 0, 1));
            var write = new YTextInputAction();
            write.ChangeWorldState(new ActionExecution(g.Player, new ActionUse { Prototype = write }, new ActionTarget(sign), 0, ActionExecutionMode.Master));
            Steps(4);

            PlaySceneTests.Answer("To the harbour");
            Assert.Equal("To the harbour", sign.GetSignPostText());
        }

        [Fact]
        public void SignsTextIsAskedForAndSet()
        {
            Check(SignText);
        }

        // The pause menu's feedback opens the feedback panel; its back button, and so Escape, return to the pause menu with
        // no mail. The description typed in its advanced form is sent as a mail that the mail receiver (the
        // feedback.smtpServer and smtpPort settings) stores, the game logs its success and the panel is left.
        static void Feedback()
        {
            Press(KeyCode.Escape);
            CGUIPanelIngMenuTop menu = ylands.gui.g.Menu.m_PanelMenuTop;
            CGUIPanelFeedback panel = menu.m_FeedbackPanel;
            string folder = (string)typeof(GameServices.MailReceiver).GetField("m_Folder", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(s_Mail);
            foreach (Action back in new Action[] { () => HudTests.Click(panel.transform.Find("Cancel").gameObject), () => Press(KeyCode.Escape) })
            {
                HudTests.Click(menu.transform.Find("Feedback").gameObject);
                Assert.Same(panel, ylands.gui.g.PanelManager.Current);
                back();
                Steps(2);
                Assert.Same(menu, ylands.gui.g.PanelManager.Current);
                Assert.False(panel.gameObject.activeSelf);
                Assert.Empty(Directory.GetFiles(folder));
            }
            HudTests.Click(menu.transform.Find("Feedback").gameObject);
            Assert.Same(panel, ylands.gui.g.PanelManager.Current);
            HudTests.Click(panel.m_FacesCanvas.transform.Find("FunGood").gameObject);
            HudTests.Click(panel.m_AdvancedButton);
            panel.m_Desc.text = "The raft sinks at dawn";
            string[] mails = new string[0];
            string log = Logged(() =>
            {
                HudTests.Click(panel.m_SendButtonAdvanced);
                var clock = System.Diagnostics.Stopwatch.StartNew();
                while ((mails = Directory.GetFiles(folder)).Length == 0 && clock.Elapsed.TotalSeconds < 20)
                    Steps(2);
                System.Threading.Thread.Sleep(200);
            });
            Assert.True(mails.Length == 1, log);
            Assert.Contains("The raft sinks at dawn", File.ReadAllText(mails[0]));
            Assert.Contains(">GOOD<", File.ReadAllText(mails[0]));
            Assert.Contains("Feedback mail: Success", log);
            Assert.Same(menu, ylands.gui.g.PanelManager.Current);
        }

        [Fact]
        public void FeedbackPanelSendsTheTypedDescriptionToTheMailServer()
        {
            Check(Feedback);
        }

        // The player jumps and lands, with no error in the step sound that the landing plays.
        static void Landing()
        {
            // Four metres along from the start, where the player's feet on landing are in a ground voxel, whose step sound
            // is looked up.
            Vector3 start = g.Player.Position;
            g.Player.RelocateAndOrientate(start + new Vector3(4, 1, 0), g.Player.EulerAngles, true);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Steps(2);
            while (g.Player.Motion.Type != MotionType.WALK && clock.Elapsed.TotalSeconds < 5) Steps(1);
            string log = Logged(() =>
            {
                Input.SetKey(KeyCode.Space, true);
                Steps(2);
                Input.SetKey(KeyCode.Space, false);
                while (g.Player.Motion.Type == MotionType.WALK && clock.Elapsed.TotalSeconds < 10) Steps(1);
                Assert.Equal(MotionType.FREE_FALL, g.Player.Motion.Type);
                while (g.Player.Motion.Type != MotionType.WALK && clock.Elapsed.TotalSeconds < 20) Steps(1);
                Assert.Equal(MotionType.WALK, g.Player.Motion.Type);
                Steps(10);
            });
            Voxel overlay;
            Assert.NotNull(CUnitTool.GetVoxel(g.World.Engine, out overlay, g.Player.Position));
            g.Player.RelocateAndOrientate(start, g.Player.EulerAngles, true);
            Assert.False(log.Contains("Exception"), log);
        }

        [Fact]
        public void ThePlayerJumpsAndLandsWithNoError()
        {
            Check(Landing);
        }

        // /tir 2 typed in the chat switches the vegetation material to its instanced shader.
        static void InstancedRendering()
        {
            string log = Logged(() => Game.Tests.Building.BuildingTests.WithDevCommands(() => Say("/tir 2")));
            Assert.True(CChat.Instance.GetChatEntries().Last().text == "Standard_Instanced", log + string.Join("\n", CChat.Instance.GetChatEntries().Select(e => e.text)));
        }

        [Fact]
        public void TirSwitchesTheMaterialToItsInstancedShader()
        {
            Check(InstancedRendering);
        }
    }
}
