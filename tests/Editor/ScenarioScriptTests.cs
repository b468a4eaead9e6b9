using System.Linq;
using UnityEngine;
using ylands;
using ylands.scripts;
using Xunit;
using Game.Tests.Starts;

[Collection("Engine")]
public class ScenarioScriptTests
{
    // A time trigger that sends an event to an entity: validated (its entity is not chosen yet) and saved with
    // the scenario, it loads back with its delay and its action.
    [Fact]
    public void TimeTriggerIsValidatedAndSavedWithTheScenario()
    {
        g.GameState = new GameState();
        try
        {
            ConsoleCommandTests.WithShippedDefinitions(() =>
            {
                var scripts = new EditScenarioScripts();
                var trigger = new EditTimeTrigger { Prototype = g.DB.GetGameLogic(new AssetID(4)), Time = new EditTime { duration = 7 } };
                trigger.Actions = new EditScriptAction[] { new EditSendEntityEventAction() };
                scripts.AddGameLogicObjectToWorld(trigger);

                Assert.Single(scripts.GetGameLogicErrors());
                Assert.True(scripts.HasErrors());

                var scenario = new ScenarioSaveData();
                scenario.SerializeScenarioSettings(new ScenarioSettings { Name = "Bay" });
                scenario.SerializeScenarioScripts(scripts);
                var loaded = new ScenarioSaveData();
                loaded.FromBytes(scenario.ToBytes());

                var loadedTrigger = (EditTimeTrigger)loaded.LoadScenarioScripts().GetEditGameLogicObjects(typeof(EditTimeTrigger)).Single();
                Assert.Equal(7f, loadedTrigger.Time.duration);
                Assert.IsType<EditSendEntityEventAction>(loadedTrigger.Actions.Single());
                Assert.Equal(trigger.Uid, loadedTrigger.Uid);
            });
        }
        finally
        {
            g.GameState = null;
        }
    }

    // An event listener's target of the kind "Entity type", chosen by a placed gate: another gate is its target, also once
    // the chosen one is destroyed, and a lever is not.
    [Fact]
    public void EntityTypeTargetTakesEveryEntityOfTheChosenTypeAlsoOnceTheChosenIsGone()
    {
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            ConsoleCommandTests.WithShippedDefinitions(() =>
            {
                var world = new WorldData(new YlandSettings());
                g.GameState = new GameState(new ScenarioSettings(), new EditScenarioScripts(), world);
                System.Func<int, Entity> place = id =>
                {
                    var prototype = g.DB.GetEntity(new AssetID(id));
                    var entity = Entity.Create(prototype, Vector3.zero, Quaternion.identity, prototype.WorldPrefabs[0]);
                    entity.AddToWorld(world, null);
                    return entity;
                };
                Entity chosen = place(2815), gate = place(2815), lever = place(2817);
                var target = new EditActionEntityPrototypeTarget { EntityID = chosen.Uid };

                Assert.True(target.TestEntityTarget(gate));
                Assert.False(target.TestEntityTarget(lever));
                chosen.Destroy();
                Assert.True(target.TestEntityTarget(gate));
            });
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            g.GameState = null;
        }
    }

    // In the scenario editor, a lever, a gate and a leg-hold trap placed as the catalog places them, and two event listeners
    // on the lever: its switch-on sends the gate's open event and the trap's arm event, its switch-off the gate's close
    // event and a door event to the lever. The play button saves the scenario and test-plays it: the use key on the lever
    // opens the gate and arms the trap; a second use shuts the gate, and the door event leaves the lever off.
    [Fact]
    public void LeverScriptOpensAndShutsTheGateAndArmsTheTrapInTestPlay()
    {
        PlaySceneTests.PlayFromMainMenu(new string[0], PlayModeTests.EditNewEmptyWorldScenario, () =>
        {
            Vector3 at = g.Player.Position;
            for (int x = -2; x <= 2; x += 2) // a floor of walls laid flat: the empty world has no ground
                for (int z = -2; z <= 2; z += 2)
                    Put(2813, at + new Vector3(x, -0.125f, z), 90);
            Entity lever = Put(2817, at + new Vector3(0, 0, 1.5f)), gate = Put(2815, at + new Vector3(2, 0, 3)), trap = Put(803, at + new Vector3(-2, 0, 3));
            g.EditScripts.CreateEditGameLogicObject(g.DB.GetGameLogic(new AssetID(1)), at + Vector3.up * 0.1f, Vector3.zero);
            Listen(lever, 8815, Send(trap, 16));
            ThroughPanel(lever, gate);
            Listen(lever, 8816, Send(gate, 12), Send(lever, 11));
            Game.Tests.Gui.HudTests.Click(ylands.gui.YGUICanvas.Instance.transform.Find("Editor/PlayButton").gameObject);
            WorkstationTests.Until(() => g.Mode is DebugScenarioGamePlayMode && g.IsGameReady && g.World.bSimulating, 3000);
            Game.Tests.Gui.GuiPanelTests.WaitForPlay();
            System.Func<int, Entity> placed = id => g.World._entities.Values.Single(x => x.Prototype.ID == new AssetID(id));
            var door = placed(2815).GetModule<DoorModule>();
            var switched = placed(2817).GetModule<LeverSwitchModule>();
            WorkstationTests.Until(() => g.Focusables.Focus != null && g.Focusables.Focus.Entity == placed(2817)); // it stands ahead of the spawn

            var error = System.Console.Error;
            var log = new System.IO.StringWriter();
            System.Console.SetError(log);
            try
            {
                WorkstationTests.Click(KeyCode.Mouse1, 1);
                Assert.True(switched.IsActive);
                Assert.True(door.IsOpen);
                Assert.True(placed(803).GetModule<LegHoldTrapModule>().IsActive);
                WorkstationTests.Frames(10);
                WorkstationTests.Click(KeyCode.Mouse1, 1);
                Assert.False(switched.IsActive);
                Assert.False(door.IsOpen);
            }
            finally { System.Console.SetError(error); error.Write(log); }
            Assert.DoesNotContain("Exception", log.ToString());
        });
    }

    // A user's event listener made through its property panel (a double click on its scene-list line): the lever's id
    // typed in, the panel closed and opened again, its interaction SWITCH_ON chosen, an action added and made a sent
    // event, the gate's id typed in and OPEN chosen; Close keeps it.
    static void ThroughPanel(Entity lever, Entity gate)
    {
        var listener = g.EditScripts.CreateEditGameLogicObject(g.DB.GetGameLogic(new AssetID(5)), lever.Position, Vector3.zero);
        System.Func<ylands.gui.YGUIGameLogicObjPanel> open = () =>
        {
            WorkstationTests.Frames(1);
            var line = ylands.gui.YGUIEditor.Instance.m_LvlEntListPanel.m_ListContentTr.GetComponentsInChildren<ylands.gui.YGUIEditorLvlEntsListEntry>().Single(x => x.Entry == listener).gameObject;
            Game.Tests.Gui.HudTests.Click(line);
            Game.Tests.Gui.HudTests.Click(line);
            System.Threading.Thread.Sleep(600); // a kind's list takes no choice in its first half second
            return (ylands.gui.YGUIGameLogicObjPanel)ylands.gui.g.PanelManager.Current;
        };
        var panel = open();
        System.Func<System.Func<ylands.gui.YGUIGLPanelElement, bool>, ylands.gui.YGUIGLPanelElement> last = which => panel.m_ElementContentTr.GetComponentsInChildren<ylands.gui.YGUIGLPanelElement>().Last(x => x.FieldInfo != null && which(x));
        System.Action<Entity> type = on => { var f = last(x => x is ylands.gui.YGUIGLPanelElementYUID).m_InputField; f.ActivateInputField(); f.text = on.Uid.Value.ToString(); f.DeactivateInputField(); };
        System.Action<System.Type, string> choose = (element, option) => { var d = last(x => x.GetType() == element).m_DropDown; d.value = d.options.FindIndex(o => o.text == option); };
        type(lever);
        Game.Tests.Gui.HudTests.Click(panel.transform.Find("Close").gameObject);
        panel = open();
        choose(typeof(ylands.gui.YGUIGLPanelElementDataDefinition), "SWITCH_ON");
        Game.Tests.Gui.HudTests.Click(last(x => x is ylands.gui.YGUIGLPanelElementArrayEntry).transform.Find("Add").gameObject);
        System.Threading.Thread.Sleep(600);
        choose(typeof(ylands.gui.YGUIGLPanelElementDynClass), "_SEND EVENT TO ENTITY");
        type(gate);
        choose(typeof(ylands.gui.YGUIGLPanelElementDataDefinition), "OPEN");
        Game.Tests.Gui.HudTests.Click(panel.transform.Find("Close").gameObject);
    }

    // Placed as the editor's catalog places it (ItemBusinessLogic.PlaceInEditor), tilted about x by that many degrees.
    static Entity Put(int id, Vector3 position, float tilt = 0)
    {
        return CmdPlace.Place(PlacingMode.Free, CmdPlace.PlaceSourceType.EntityVariantId, (uint)id, 0, 1, position, Quaternion.Euler(tilt, 0, 0), null);
    }

    static EditSendEntityEventAction Send(Entity target, int entityEvent)
    {
        return new EditSendEntityEventAction { Target = new ScriptRealEntity { _entityID = target.Uid }, Event = g.DB.GetEntityEvent(new AssetID(entityEvent)) };
    }

    // An event listener on the player's interaction (by its action id) with the entity, running the actions.
    static void Listen(Entity on, int action, params EditScriptAction[] actions)
    {
        var listener = (EditEventListener)g.EditScripts.CreateEditGameLogicObject(g.DB.GameLogics.Single(x => x.ClassName == "EditEventListener"), on.Position, Vector3.zero);
        listener.Event = new EditOnPlayerInteractionWithEntityEvent { EntityTarget = new EditActionConcreteEntityTarget { Target = on.Uid }, Action = g.DB.GetAction(new AssetID(action)) };
        listener.Actions = actions;
    }
}
