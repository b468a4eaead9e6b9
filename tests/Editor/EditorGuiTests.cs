using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ylands;
using ylands.gui;
using ylands.persistence;
using ylands.mp;
using ylands.scripts;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;
using g = ylands.g;

namespace Game.Tests.Editor
{
    // The editor's GUI (YGUIEditor on the game's canvas) in the running scenario editor, driven as the user drives it:
    // its buttons are clicked, its lists and panels read and filled.
    [Collection("Engine")]
    public class EditorGuiTests
    {
        // A new scenario of the empty world base open in the scenario editor, with the editor's GUI up.
        static void InScenarioEditor(Action check)
        {
            PlaySceneTests.PlayFromMainMenu(new string[0], Game.Tests.Starts.PlayModeTests.EditNewEmptyWorldScenario, () =>
            {
                Assert.True(g.IsGameReady);
                StepUntil(() => g.World.bSimulating); // the world runs once the loading screen has had its time
                Assert.NotNull(YGUIEditor.Instance);
                check();
            });
        }

        static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                EngineLoop.Step(0.1f);
                System.Threading.Thread.Sleep(5);
            }
        }

        // Runs frames until done says so (or three minutes have gone).
        static void StepUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 180)
                Step(1);
        }

        // Clicks the button of the editor's GUI at that path under the canvas (a user's left click).
        static void Click(string path)
        {
            Transform button = YGUICanvas.Instance.transform.Find(path);
            Assert.NotNull(button);
            Game.Tests.Gui.HudTests.Click(button.gameObject);
        }

        // The menu bar's File > Save of a new scenario asks for its name in the scenario settings panel first; once the
        // panel is closed the scenario is saved under that name to the user's scenarios. File > Exit to main menu then asks
        // whether to save, and its Just leave goes to the main menu.
        [Fact]
        public void MenuBarSaveStoresTheNamedScenario()
        {
            string name = "EditorGuiTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            InScenarioEditor(() =>
            {
                Click("Editor/MenuBar/File");
                Assert.True(YGUICanvas.Instance.transform.Find("Editor/MenuBar/FilePanel").gameObject.activeSelf);
                Click("Editor/MenuBar/FilePanel/Save");
                Step(2);
                CGUIPanelScenarioEdit settings = YGUIEditor.Instance.ScenarioEditPanel;
                Assert.True(settings.IsOpen);
                settings.m_NameInputField.ActivateInputField();
                settings.m_NameInputField.text = name;
                settings.m_NameInputField.DeactivateInputField();
                Game.Tests.Gui.HudTests.Click(settings.transform.Find("Back").gameObject);
                StepUntil(() => SavedScenario(name) != null);

                ScenarioSettings saved = SavedScenario(name);
                Assert.NotEqual(ScenarioSettings.EmptyWorldBaseGuid, saved.Guid);
                Assert.Equal(saved.Guid, g.GameState.Scenario.Guid);

                Click("Editor/MenuBar/File");
                Click("Editor/MenuBar/FilePanel/ExitToMainMenu");
                Assert.Same(YGUICanvas.Instance.SaveConfirmationPanel, ylands.gui.g.PanelManager.Current);
                Click("SaveConfirmation/JustLeave");
                StepUntil(() => CStarterScene.Instance != null);
                Assert.NotNull(CStarterScene.Instance);
            });
        }

        // The menu bar's File > Settings opens the scenario settings panel on the edited scenario, its yland's name shown
        // in the yland info.
        [Fact]
        public void SettingsPanelShowsTheScenariosYlandName()
        {
            InScenarioEditor(() =>
            {
                string yland = g.Saves.GetScenarioSaveData(g.GameState.Scenario).LoadScenarioWorld().ExactYland.LoadSettings().mName.ToString();
                Click("Editor/MenuBar/File");
                Click("Editor/MenuBar/FilePanel/Settings");
                Step(2);
                CGUIPanelScenarioEdit settings = YGUIEditor.Instance.ScenarioEditPanel;
                Assert.True(settings.IsOpen);
                Assert.Equal(yland, settings.m_YlandInfoValue.text);
            });
        }

        // The scenario of that name as its file under the user's saves holds it (null while there is none).
        static ScenarioSettings SavedScenario(string name)
        {
            return Directory.GetFiles(YSaveManager.RootSaveFolder, "*" + YSaveManager.ScenarioSufix, SearchOption.AllDirectories)
                .Select(file => { var data = new ScenarioSaveData(); data.FromBytes(File.ReadAllBytes(file)); return data.LoadScenarioSettings(); })
                .FirstOrDefault(x => x.Name == name);
        }

        // The editor's play button starts a test play of the edited scenario (DebugScenarioGamePlayMode), which comes up
        // ready with a player of the scenario's role (the empty world's scenario has a spawn point to start at). It is a
        // second play in the process: the editor's scene objects went with their scene, so the test play has its own
        // (no singleton of theirs twice) and its music starts after its first delay.
        [Fact]
        public void PlayButtonStartsTestPlayOfTheScenario()
        {
            InScenarioEditor(() =>
            {
                g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position, Vector3.zero);
                var error = Console.Error;
                var log = new StringWriter();
                Console.SetError(log);
                try
                {
                    Click("Editor/PlayButton");
                    StepUntil(() => g.Mode is DebugScenarioGamePlayMode && g.IsGameReady);
                }
                finally { Console.SetError(error); error.Write(log); }

                Assert.IsType<DebugScenarioGamePlayMode>(g.Mode);
                Assert.Equal(g.GameState.Scenario.PlayerRoles[0].Uid, g.Player.ScenarioRoleID);
                // The scenario was saved to the user's scenarios before its test play.
                Assert.Contains(Directory.GetFiles(YSaveManager.RootSaveFolder, "*" + YSaveManager.ScenarioSufix, SearchOption.AllDirectories), file =>
                    { var data = new ScenarioSaveData(); data.FromBytes(File.ReadAllBytes(file)); return data.LoadScenarioSettings().Guid == g.GameState.Scenario.Guid; });
                // No frame of the editor's scene exit asks the ended editor's input sink for the cursor.
                Assert.DoesNotContain(log.ToString().Split('\n'), line => line.Contains("EditorInputSink.get_HasCursor"));
                Assert.DoesNotContain(log.ToString().Split('\n'), line => line.Contains("Second instance of singleton"));
                Assert.DoesNotContain(log.ToString().Split('\n'), line => line.Contains("Coroutine couldn't be started"));
                Assert.Single(UnityEngine.Object.FindObjectsOfType<StartUp>());
                Assert.Single(UnityEngine.Object.FindObjectsOfType<UpdateLoop>());
                Assert.Single(UnityEngine.Object.FindObjectsOfType<YGUICanvas>());
                AudioSource music = CMusicManager.Instance.GetComponent<AudioSource>();
                StepUntil(() => g.World.bSimulating); // the music waits for the loading screen's end
                for (int frame = 0; frame < 60 && !music.isPlaying; frame++)
                    EngineLoop.Step(0.5f);
                Assert.True(music.isPlaying);
            });
        }

        // The scene list's line of that game logic object.
        static YGUIEditorLvlEntsListEntry SceneListLine(EditGameLogicObject eglo)
        {
            return YGUIEditor.Instance.m_LvlEntListPanel.m_ListContentTr.GetComponentsInChildren<YGUIEditorLvlEntsListEntry>().Single(x => x.Entry == eglo);
        }

        // Selects the object in the scene list, opens the context menu with a right click into the world and clicks the entry.
        static void ContextMenuEntry(EditGameLogicObject eglo, string key)
        {
            SceneListLine(eglo).OnEntryClicked();
            Step(5);
            Input.SetKey(KeyCode.Mouse1, true); // the right click's tap
            Step(1);
            Input.SetKey(KeyCode.Mouse1, false);
            Step(3);
            Assert.IsType<YGUIContextMenu>(ylands.gui.g.PanelManager.Current);

            string name = LanguageManager.Instance.GetTextValue(key).ToUpper(); // as the entry shows its name
            YGUIContextMenuEntry entry = YGUICanvas.Instance.m_ContextMenu.m_EntriesParent.GetComponentsInChildren<YGUIContextMenuEntry>()
                .Single(x => x.m_DisplayName.text == name);
            entry.OnClick();
            Step(1);
        }

        static GameLogicPrototype SpawnPoint => g.DB.GameLogics.Single(x => x.ClassName == "EditSpawnPoint");

        // The list of the scene's game logic objects shows each placed object by name; a click on its line selects the
        // object in the editor.
        [Fact]
        public void SceneListListsPlacedGameLogicAndSelectsIt()
        {
            InScenarioEditor(() =>
            {
                var spawn = g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position, Vector3.zero);
                Step(1);
                YGUIEditorLvlEntsListEntry line = SceneListLine(spawn);
                Assert.Equal(spawn.name, line.GetComponent<Text>().text);

                line.OnEntryClicked();
                Assert.Equal(new IEditorObject[] { spawn }, g.Editor.CurrentSelection().ToArray());
            });
        }

        // In the object catalog, filtered to building materials (its fourth filter button), only building materials are
        // listed, the building block among them; filtered to game logic (its first), a click on the spawn point's line
        // starts placing it; the click into the world then places a spawn point there.
        [Fact]
        public void CatalogEntryPicksTheObjectThatAClickPlaces()
        {
            InScenarioEditor(() =>
            {
                YGUIEditorCatalogPanel catalog = YGUIEditor.Instance.CatalogPanel;
                Click("Editor/CatalogPanel/Filters/BuildingMaterials");
                var lines = catalog.m_ListContentTr.GetComponentsInChildren<YGUIEditorCatalogListEntry>();
                Assert.All(lines, x => Assert.NotEqual(0, (int)(x.Entry.Categories & EditorCatalogCategoryFlags.BUILD_MATS)));
                Assert.Single(lines, x => x.Entry.Prototype.GetID() == new AssetID(20));

                Click("Editor/CatalogPanel/Filters/GameLogic");
                YGUIEditorCatalogListEntry line = catalog.m_ListContentTr.GetComponentsInChildren<YGUIEditorCatalogListEntry>()
                    .Single(x => x.Entry.Prototype == SpawnPoint);
                Game.Tests.Gui.HudTests.Click(line.gameObject);
                Step(5);
                Assert.Equal(SpawnPoint, catalog.SelectedEntry.Prototype);

                Input.SetKey(KeyCode.Mouse0, true);
                Step(1);
                Input.SetKey(KeyCode.Mouse0, false);
                Step(2);
                Assert.Single(g.EditScripts.GameLogicObjects, x => x.Prototype == SpawnPoint);
            });
        }

        // An object of two catalog tags (food and misc) in two shapes is one line of two under the Food filter and under
        // the Misc filter.
        [Fact]
        public void CatalogListsAnObjectUnderEachOfItsTags()
        {
            string extra = Path.Combine(Path.GetTempPath(), "EditorGuiTests" + Guid.NewGuid().ToString("N"));
            DefinitionsTests.AddDefinition(extra, "InteractiveContexts", "EditorGuiTestsCrate", "<object type=\"ylands.EntityPrototype\"><ID>9950</ID>" +
                "<Name>TWO TAG CRATE</Name><Class><entries size=\"2\"><entry>FOOD</entry><entry>MISCELLANEOUS</entry></entries></Class>" +
                "<WorldPrefabs><entries size=\"2\"><entry>EditorGuiTests/Crate0</entry><entry>EditorGuiTests/Crate1</entry></entries></WorldPrefabs>" +
                "<Facets><entries size=\"0\"></entries></Facets></object>");
            foreach (string shape in new[] { "Crate0", "Crate1" })
                Resources.RegisterPrefab("EditorGuiTests/" + shape, () => { var go = new GameObject(shape); go.AddComponent<BoxCollider>(); return go; });
            Func<YGUIEditorCatalogListEntry> crateLine = () => YGUIEditor.Instance.CatalogPanel.m_ListContentTr.GetComponentsInChildren<YGUIEditorCatalogListEntry>()
                .Single(x => x.Entry.Prototype.GetID() == new AssetID(9950));
            try
            {
                PlaySceneTests.PlayFromMainMenu(new string[0], () =>
                {
                    Resources.Folders.Add(extra); // read with the shipped definitions, as the start reads them
                    DataSource.m_PlayBegun = false;
                    DataSource.Reload();
                    Game.Tests.Starts.PlayModeTests.EditNewEmptyWorldScenario();
                }, () =>
                {
                    StepUntil(() => g.World.bSimulating);
                    Click("Editor/CatalogPanel/Filters/Food");
                    Assert.EndsWith("[2]", crateLine().EntryText.text);
                    Click("Editor/CatalogPanel/Filters/Misc");
                    Assert.EndsWith("[2]", crateLine().EntryText.text);
                });
            }
            finally
            {
                Resources.Folders.Remove(extra);
                Directory.Delete(extra, true);
            }
        }

        // A double click on a game logic object's line in the scene list opens its property panel (YGUIGameLogicObjPanel);
        // the position and the name edited there are the object's once the panel is closed, its mark standing there.
        [Fact]
        public void PropertyPanelEditsTheGameLogicObject()
        {
            InScenarioEditor(() =>
            {
                var spawn = g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position, Vector3.zero);
                Step(1);
                YGUIEditorLvlEntsListEntry line = SceneListLine(spawn);
                line.OnEntryClicked();
                line.OnEntryClicked();
                YGUIGameLogicObjPanel panel = Assert.IsType<YGUIGameLogicObjPanel>(ylands.gui.g.PanelManager.Current);
                Assert.Equal(spawn.name, panel.m_NameInputField.text);

                YGUIGLPanelElementVector3 position = panel.m_ElementContentTr.GetComponentsInChildren<YGUIGLPanelElementVector3>()
                    .Single(x => x.FieldInfo.Info.Name == "Position");
                position.m_InputField.text = "12";
                position.m_InputField2.text = "30";
                position.m_InputField3.text = "-7";
                position.OnElementValueChanged();
                panel.m_NameInputField.text = "Harbour start";
                panel.OnNameChanged();
                Assert.NotEqual("Harbour start", spawn.name); // the object takes the edits on closing
                panel.OnClosePressed();

                Assert.Equal("Harbour start", spawn.name);
                Assert.Equal(new Vector3(12, 30, -7), spawn.Position);
                Assert.Equal(new Vector3(12, 30, -7), spawn.GO.transform.position);
                Assert.Null(ylands.gui.g.PanelManager.Current);
            });
        }

        // A right click into the world with a game logic object selected opens the editor's context menu; its Delete
        // entry removes the object from the scenario and from the scene list. Its stored rotation, set on another
        // object, turns that object; the tool bar's undo and redo turn it back and forth.
        [Fact]
        public void ContextMenuDeleteRemovesTheSelectedObject()
        {
            InScenarioEditor(() =>
            {
                var turned = g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position + Vector3.right * 4, new Vector3(0, 90, 0));
                var spawn = g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position, Vector3.zero);
                Step(1);
                ContextMenuEntry(turned, "editor.contextMenu.storeRotation");
                ContextMenuEntry(spawn, "editor.contextMenu.setStoredRotation");
                Assert.Equal(90, spawn.GO.transform.eulerAngles.y, 1);
                Click("Editor/ToolBar/Undo");
                Assert.Equal(0, spawn.GO.transform.eulerAngles.y, 1);
                Click("Editor/ToolBar/Redo");
                Assert.Equal(90, spawn.GO.transform.eulerAngles.y, 1);

                ContextMenuEntry(spawn, "editor.contextMenu.delete");

                Assert.DoesNotContain(spawn, g.EditScripts.GameLogicObjects);
                Assert.Equal(new[] { SceneListLine(turned) }, YGUIEditor.Instance.m_LvlEntListPanel.m_ListContentTr.GetComponentsInChildren<YGUIEditorLvlEntsListEntry>());
                Assert.Null(ylands.gui.g.PanelManager.Current);
            });
        }

        // The tool bar's terraform button starts the terraformer and shows its panel; the panel's buttons set the tool's
        // operation and brush.
        [Fact]
        public void TerraformerPanelSetsTheTerraformingTool()
        {
            InScenarioEditor(() =>
            {
                Click("Editor/ToolBar/Terraform");
                Assert.True(YGUIEditor.Instance.m_TerraformerEditorGUI.gameObject.activeSelf);

                Click("Editor/TerraformerEditor/Smooth");
                Click("Editor/TerraformerEditor/Square");
                Assert.Equal(UltraTerraformingContext.Mode.Smooth, g.Editor.Terraformer.MorphMode);
                Assert.Equal(UltraTerraformingContext.Shape.Square, g.Editor.Terraformer.MorphShape);
                Assert.True(YGUICanvas.Instance.transform.Find("Editor/TerraformerEditor/Smooth").GetComponent<YGUIEditorButton>().IsToggled);
                // smoothing takes only the flat brushes: the ball's button is off
                Assert.False(YGUICanvas.Instance.transform.Find("Editor/TerraformerEditor/Sphere").GetComponent<YGUIEditorButton>().IsInteractable);
            });
        }

        // File > Open shows the file dialog; on its games page a saved game's line, clicked and opened, is edited in the
        // game editor.
        [Fact]
        public void FileDialogOpensTheChosenGameInTheEditor()
        {
            InScenarioEditor(() =>
            {
                YlandSettings settings = g.Saves.GetScenarioSaveData(g.GameState.Scenario).LoadScenarioWorld().ExactYland.LoadSettings();
                Guid game = CStarterScene.CreatePlaySave(g.GameState.Scenario, ref settings).LoadSettings().mGuid;
                Click("Editor/MenuBar/File");
                Click("Editor/MenuBar/FilePanel/Open");
                var dialog = Assert.IsType<YGUIPanelSelectFile>(ylands.gui.g.PanelManager.Current);
                dialog.OnClickedShowGames();
                Step(1); // the scenarios' lines go at the frame's end
                dialog.m_ListContentTr.GetComponentsInChildren<YGUIEditorSelectFileEntry>().Single(x => x.YsEntry.mGuid == game).OnEntryClicked();
                dialog.OnClickedOpen();
                StepUntil(() => g.Mode is GameEditGameMode && g.IsGameReady);

                Assert.IsType<GameEditGameMode>(g.Mode);
                Assert.Equal(game, g.GameState.Settings.mGuid);
            });
        }

        // The Yland menu's Generate opens the yland creator, whose Generate makes a yland of its choices (a random name) and
        // the editor opens the scenario again on it; Remove, confirmed, takes it off: the editor opens it on the empty world.
        [Fact]
        public void YlandMenuGeneratesAndRemovesTheScenariosYland()
        {
            InScenarioEditor(() =>
            {
                Guid scenario = g.GameState.Scenario.Guid;
                Click("Editor/MenuBar/Yland");
                Click("Editor/MenuBar/YlandPanel/Generate");
                CGUIPanelYlandCreator creator = YGUIEditor.Instance.YlandCreationPanel;
                Assert.Same(creator, ylands.gui.g.PanelManager.Current);
                foreach (string button in new[] { "OnRandomizeName", "Generate" })
                    creator.transform.Find(button).GetComponent<Button>().OnPointerClick(new PointerEventData(EventSystem.current));
                StepUntil(() => g.IsGameReady && !g.GameState.Settings.NoGeneratedTerrain);
                Assert.False(g.GameState.Settings.NoGeneratedTerrain);
                Assert.Equal(scenario, g.GameState.Scenario.Guid);

                Click("Editor/MenuBar/Yland");
                Click("Editor/MenuBar/YlandPanel/Remove");
                Assert.IsType<CGUIPanelGeneralConfirmation>(ylands.gui.g.PanelManager.Current);
                YGUICanvas.Instance.ConfirmationPanel.OnOK();
                StepUntil(() => g.IsGameReady && g.GameState.Settings.NoGeneratedTerrain);

                Assert.True(g.IsScenarioEditorMode);
                Assert.Equal(scenario, g.GameState.Scenario.Guid);
                Assert.True(g.GameState.Settings.NoGeneratedTerrain);
            });
        }

        // The tool bar's character button puts the editor into the character form: the editor's bars go and the play-mode
        // controls come; their time button thaws the editor's frozen time (the world's clock runs and a pendulum placed
        // from the catalog's Misc filter swings, and moves on when pushed) and freezes it again (the pushed pendulum held
        // still, moving on as pushed when thawed), and their mode button brings the editor back.
        [Fact]
        public void PlayModeControlsToggleTimeAndEditorForm()
        {
            InScenarioEditor(() =>
            {
                Click("Editor/CatalogPanel/Filters/Misc");
                Game.Tests.Gui.HudTests.Click(YGUIEditor.Instance.CatalogPanel.m_ListContentTr.GetComponentsInChildren<YGUIEditorCatalogListEntry>()
                    .Single(x => x.Entry.Prototype.GetID() == new AssetID(2818)).gameObject);
                Step(5);
                Input.SetKey(KeyCode.Mouse0, true);
                Step(1);
                Input.SetKey(KeyCode.Mouse0, false);
                Step(2);
                Input.SetKey(KeyCode.Mouse1, true); // a right click ends the placing
                Step(1);
                Input.SetKey(KeyCode.Mouse1, false);
                Step(1);
                CEntityScript pendulum = UnityEngine.Object.FindObjectsOfType<CEntityScript>().Single(x => (int)x.Entity.Prototype.ID == 2818);
                Action<bool> frozen = on =>
                {
                    float time = g.World.RealTimeSeconds;
                    Vector3 at = pendulum.transform.position;
                    Step(3);
                    Assert.Equal(on, time == g.World.RealTimeSeconds);
                    Assert.Equal(on, at == pendulum.transform.position);
                    Assert.Equal(on, !pendulum.GetComponent<Animator>().enabled);
                    Assert.Equal(on, pendulum.GetComponent<Rigidbody>().isKinematic);
                };
                Step(3); // the placed pendulum comes down onto the ground first
                frozen(true);
                Click("Editor/ToolBar/CharMode");
                Step(3);
                YGUIPanelEditModeControls controls = YGUICanvas.Instance.EditModeControlsPanel;
                Assert.True(CGameModeManager.Instance.HasPlayerControlMovement());
                Assert.True(controls.IsActive);
                Assert.False(YGUIEditor.Instance.m_ToolBar.gameObject.activeSelf);

                Click("EditModeControls/TimeFreeze");
                pendulum.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0.5f); // a push
                frozen(false);
                Click("EditModeControls/TimeFreeze");
                frozen(true);
                Click("EditModeControls/TimeFreeze");
                frozen(false);
                Assert.Equal(new Vector3(0, 0, 0.5f), pendulum.GetComponent<Rigidbody>().velocity);
                Click("EditModeControls/TimeFreeze");

                Step(3); // the mode switch waits out its short block
                Click("EditModeControls/ChangeMode");
                Step(3);
                Assert.False(CGameModeManager.Instance.HasPlayerControlMovement());
                Assert.False(controls.IsActive);
                Assert.True(YGUIEditor.Instance.m_ToolBar.gameObject.activeSelf);
            });
        }

        // The tool bar's mode buttons pick the selection widget the editor moves the selection with.
        [Fact]
        public void ToolBarModeButtonsPickTheSelectionWidget()
        {
            InScenarioEditor(() =>
            {
                Click("Editor/ToolBar/Modes/Rotate");
                Assert.Equal(SelectionPivotWidget.Rotation, g.Editor.SelectionWidget);
                Click("Editor/ToolBar/Modes/Select");
                Assert.Equal(SelectionPivotWidget.None, g.Editor.SelectionWidget);
            });
        }

        // The menu bar's View shows the editor's layers as toggles; switching off the game logic toggle hides the placed
        // game logic objects' marks.
        [Fact]
        public void ViewMenuHidesTheGameLogicLayer()
        {
            InScenarioEditor(() =>
            {
                var spawn = g.EditScripts.CreateEditGameLogicObject(SpawnPoint, g.Player.Position, Vector3.zero);
                Click("Editor/MenuBar/View");
                var item = YGUICanvas.Instance.transform.Find("Editor/MenuBar/ViewPanel/GameLogics").GetComponent<YGUIEditorViewToggleItem>();
                Assert.True(item.m_Toggle.isOn);
                item.m_Toggle.isOn = false;

                Assert.False(g.Editor.View.ShowGameLogics);
                Assert.False(spawn.GO.activeSelf);
            });
        }

        // A time trigger's panel shows its nested properties (the initial delay's duration within its time) beside its
        // plain ones (the repeat count), and its list of actions takes a new one (with the list of its kinds); the edits
        // are the trigger's once the panel is closed.
        [Fact]
        public void PropertyPanelEditsNestedProperties()
        {
            InScenarioEditor(() =>
            {
                var trigger = (EditTimeTrigger)g.EditScripts.CreateEditGameLogicObject(g.DB.GameLogics.Single(x => x.ClassName == "EditTimeTrigger"), g.Player.Position, Vector3.zero);
                YGUIGameLogicObjPanelsManager.ShowPanel(trigger); // as the object's double click opens it
                var panel = Assert.IsType<YGUIGameLogicObjPanel>(ylands.gui.g.PanelManager.Current);
                var elements = panel.m_ElementContentTr.GetComponentsInChildren<YGUIGLPanelElement>().Where(x => x.FieldInfo != null).ToList();
                var delay = (YGUIGLPanelElementFloat)elements.Single(x => x.FieldInfo.FullIdentifier.EndsWith(".Time.duration"));
                var delayKind = (YGUIGLPanelElementEnum)elements.Single(x => x.FieldInfo.FullIdentifier.EndsWith(".Time.kind"));
                var repeats = (YGUIGLPanelElementInt)elements.Single(x => x.FieldInfo.FullIdentifier.EndsWith(".RepeatCount"));
                delay.m_InputField.text = "12.5";
                delay.OnElementValueChanged();
                delayKind.m_DropDown.value = 1 - delayKind.m_DropDown.value; // the other of the two kinds
                delayKind.OnElementValueChanged();
                repeats.m_InputField.text = "3";
                repeats.OnElementValueChanged();
                Game.Tests.Gui.HudTests.Click(panel.m_ElementContentTr.GetComponentsInChildren<YGUIGLPanelElementArrayEntry>()
                    .Single(x => x.FieldInfo.FullIdentifier.EndsWith(".Actions")).transform.Find("Add").gameObject);
                Assert.Single(panel.m_ElementContentTr.GetComponentsInChildren<YGUIGLPanelElementDynClass>()); // the new action's kind
                Assert.Equal(5f, trigger.Time.duration); // the object takes the edits on closing
                panel.OnClosePressed();

                Assert.Equal(12.5f, trigger.Time.duration);
                Assert.Equal(EditTime.Kind.GameHours, trigger.Time.kind);
                Assert.Equal(3, trigger.RepeatCount);
                Assert.Single(trigger.Actions);
            });
        }
    }
}
