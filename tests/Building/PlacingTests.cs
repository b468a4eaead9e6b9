using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Xunit;
using ylands;
using PlaySceneTests = Game.Tests.Starts.PlaySceneTests;

namespace Game.Tests.Building
{
    // Placing from the hotbar and the replicator's copy, paste and cut in a newly generated yland hosted for play, driven
    // as the player drives them: the hotbar slot, the mouse's left key and motion, the mode key (F). They use the shipped
    // building block (20) and replicator (9101).
    [Collection("Engine")]
    public class PlacingTests
    {
        // The jobs share one start: the first test to run plays the game and checks every job in it, in this order;
        // each test then reports its own job's outcome.
        static readonly Action<Player>[] Jobs = { PlaceFromHotbar, CopyAndPaste, Cut, MouseLook };
        static Dictionary<Action<Player>, ExceptionDispatchInfo> s_Failures;

        static void Check(Action<Player> job)
        {
            if (s_Failures == null)
            {
                s_Failures = new Dictionary<Action<Player>, ExceptionDispatchInfo>();
                PlaySceneTests.PlayFromMainMenu(new string[0], PlaySceneTests.HostNewYland, () =>
                {
                    // The hotbar and its modes come when the loading screen has gone (after two seconds of real time).
                    var clock = System.Diagnostics.Stopwatch.StartNew();
                    while (!(g.World.bSimulating && ylands.gui.g.YCanvasGUI.m_HotbarPanel.IsVisible) && clock.Elapsed.TotalSeconds < 600)
                    {
                        EngineLoop.Step(0.1f);
                        System.Threading.Thread.Sleep(10);
                    }
                    // The player looks down at the ground a few steps ahead, as the mouse look turns the camera (once it
                    // has come down from the loading screen's view of the sky, in a second).
                    Frames(15);
                    g.CameraMgr.activeCamera.Rotate(new Vector3(0, -30, 0));
                    foreach (var each in Jobs)
                        s_Failures[each] = Run(each);
                });
            }
            ExceptionDispatchInfo failure;
            Assert.True(s_Failures.TryGetValue(job, out failure), "the game did not come to this job");
            failure?.Throw();
        }

        // A job's failure, if any; then the keys and mouse are let go, the modes ended and the blocks taken away.
        static ExceptionDispatchInfo Run(Action<Player> job)
        {
            try
            {
                job(g.Player);
                return null;
            }
            catch (Exception e)
            {
                return ExceptionDispatchInfo.Capture(e);
            }
            finally
            {
                Input.SetKey(KeyCode.Mouse0, false);
                Input.SetAxis("Mouse X", 0f);
                Input.SetAxis("Mouse Y", 0f);
                g.Placer.Disable();
                g.CopyPaster.Disable();
                foreach (Entity block in Blocks())
                    block.Destroy();
                Frames(5);
            }
        }

        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                EngineLoop.Step(0.1f);
        }

        static void Until(Func<bool> done, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            for (int i = 0; i < 30 && !done(); i++)
                EngineLoop.Step(0.1f);
            Assert.True(done(), "line " + line + ", placing: " + g.Placer.LastError);
        }

        // The player aims the placing preview: the mouse look turns the camera to the side, a step a frame (turns steps), the
        // preview following it over the ground; then the camera comes to rest and the preview with it.
        static void Aim(int turns = 8)
        {
            Until(() => g.Placer.IsActive);
            for (int i = 0; i < turns; i++)
            {
                g.CameraMgr.activeCamera.Rotate(new Vector3(3, 0, 0));
                Frames(1);
            }
            Vector3 last = new Vector3(float.NaN, 0, 0);
            Until(() =>
            {
                bool resting = g.Placer.PreviewPosition == last;
                last = g.Placer.PreviewPosition;
                return resting && g.Placer.ReadyToPlace;
            });
        }

        // A click of the mouse's left key, then a pause so that the next click is no double click.
        static void Click()
        {
            Input.SetKey(KeyCode.Mouse0, true);
            Frames(1);
            Input.SetKey(KeyCode.Mouse0, false);
            Frames(4);
        }

        // The building blocks that stand in the world.
        static List<Entity> Blocks()
        {
            return g.World._entities.Values.Where(e => e.Storage == null && e.Prototype.ID == new AssetID(20)).ToList();
        }

        // Building blocks got with /additem in the chat go to the hotbar's first slot, the active one, and turn the placing
        // preview on; a click places one of the stack where the preview stands, the block standing there with its collider.
        // Ten in a row: a look farther, five clicks with the aim resting (placing keeps on in a row, the camera pointed along
        // it); the next /additem, a look farther, a click on ground that cuts the cell's edge only; four after small looks.
        static void PlaceFromHotbar(Player player)
        {
            CSingleton<CChat>.Instance.ProcessConsoleInput("/additem 20 5");
            Frames(2);
            Item stack = player.GetHotbarSlot(0).Item;
            Assert.Same(stack, player.ActiveItem);
            Assert.Equal(new AssetID(20), stack.Prototype.ID);
            for (int i = 1; i <= 10; i++)
            {
                if (i == 6)
                    CSingleton<CChat>.Instance.ProcessConsoleInput("/additem 20 5");
                Aim(i == 1 || i == 6 ? 8 : i > 6 ? 2 : 0);
                Vector3 at = g.Placer.PreviewPosition;

                Click();

                Assert.Equal(i, Blocks().Count);
                var placed = Blocks().OrderBy(b => Vector3.Distance(at, b.Position)).First();
                Assert.True(Vector3.Distance(at, placed.Position) < 0.01f, i + ": " + at + " " + placed.Position);
                Assert.True(Physics.CheckSphere(placed.Position, 0.1f, g.Constant.LayerBuildingsMask), "collider");
            }
        }

        [Fact]
        public void ClickInPlacingModePutsTheBlockWhereThePreviewStands()
        {
            Check(PlaceFromHotbar);
        }

        // Two blocks ahead and to the right of where the player looks, at the height of that spot (where the volume's base
        // is taken), whatever the ground does there.
        static List<Entity> TwoBlocksAheadOf(Vector3 corner)
        {
            Vector3 forward = g.Camera.transform.forward;
            Vector3 ahead = Mathf.Abs(forward.x) > Mathf.Abs(forward.z) ? new Vector3(Mathf.Sign(forward.x), 0, 0) : new Vector3(0, 0, Mathf.Sign(forward.z));
            Vector3 right = new Vector3(ahead.z, 0, -ahead.x);
            return new[] { 1.5f, 3.5f }.Select(side => EntityDamageTests.Place(20, corner + ahead * 2.5f + right * side + Vector3.up * 0.75f)).ToList();
        }

        // With a replicator in the active hotbar slot, the player clicks the ground where they look, drags the mouse up
        // and right and clicks (the volume's base), moves it up and clicks (its height): the replicator takes the blocks
        // in the volume, after modeChanges presses of the mode key.
        static Item SelectWithReplicator(Player player, List<Entity> blocks, int modeChanges)
        {
            var replicator = player.AddItem(g.DB.GetItem(new AssetID(9101)), 1, InventoryChangeCause.CRAFT, true);
            CmdHotbarSet.Fire(new HotbarSlotData(replicator), 1, true, true);
            Until(() => g.CopyPaster.IsActive);
            for (int i = 0; i < modeChanges; i++)
            {
                Input.SetKey(KeyCode.F, true);
                Frames(1);
                Input.SetKey(KeyCode.F, false);
                Frames(1);
            }

            Click();
            Input.SetAxis("Mouse X", 25f);
            Input.SetAxis("Mouse Y", 25f);
            Frames(5);
            Input.SetAxis("Mouse X", 0f);
            Input.SetAxis("Mouse Y", 0f);
            Click();
            Input.SetAxis("Mouse Y", 20f);
            Frames(5);
            Input.SetAxis("Mouse Y", 0f);
            Click();
            return replicator;
        }

        // The player looks 30 degrees down, 25 degrees left of a world axis: the drag's mouse motion turns the camera 50
        // degrees right, and the volume's corner follows the axis nearest the camera's forward.
        static Vector3 WhereThePlayerLooks()
        {
            Vector3 angles = g.CameraMgr.activeCamera.transform.rotation.eulerAngles;
            g.CameraMgr.activeCamera.Rotate(new Vector3(Mathf.Round(angles.y / 90) * 90 - 25 - angles.y, Mathf.DeltaAngle(30, angles.x), 0));
            Frames(1);
            RaycastHit hit;
            Assert.True(Physics.Raycast(g.CameraMgr.GetLastValidCenterCameraRay(), out hit, 50, g.Constant.LayerTerrainMask), "look");
            return hit.point;
        }

        // Copying two blocks makes the replicator's blueprint of them and turns its placing preview on; the player turns
        // round, looking down again, and a click pastes the blueprint there as two new blocks, the first two staying where
        // they were.
        static void CopyAndPaste(Player player)
        {
            var blocks = TwoBlocksAheadOf(WhereThePlayerLooks());

            var replicator = SelectWithReplicator(player, blocks, 0).GetReplicator();

            Assert.Equal(2, replicator.ActiveBlueprint.StructurePieces.Count);
            Assert.Same(replicator.ActiveBlueprint, g.Placer.GetBlueprint());
            g.CameraMgr.activeCamera.Rotate(new Vector3(180, -45, 0));
            try
            {
                Aim();
                Vector3 at = g.Placer.PreviewPosition;
                Click();
                var copies = Blocks().Except(blocks).ToList();
                Assert.Equal(2, copies.Count);
                Assert.All(blocks, b => Assert.NotNull(b.World));
                Assert.All(copies, c => Assert.True(Vector3.Distance(c.Position, at) < 6f, at + " " + c.Position));
            }
            finally
            {
                g.CameraMgr.activeCamera.Rotate(new Vector3(-180, 0, 0));
            }
        }

        [Fact]
        public void ReplicatorCopyMakesABlueprintThatPastesAsNewBlocks()
        {
            Check(CopyAndPaste);
        }

        // In cut mode (one press of the mode key) the selected blocks leave the world and the replicator keeps their
        // blueprint.
        static void Cut(Player player)
        {
            var blocks = TwoBlocksAheadOf(WhereThePlayerLooks());

            var replicator = SelectWithReplicator(player, blocks, 1).GetReplicator();

            Assert.Empty(Blocks());
            Assert.Equal(2, replicator.ActiveBlueprint.StructurePieces.Count);
        }

        [Fact]
        public void ReplicatorCutTakesTheBlocksOutOfTheWorldIntoItsBlueprint()
        {
            Check(Cut);
        }

        // The mouse's motion turns the camera: to the right, then up, then down as far as it goes.
        static void MouseLook(Player player)
        {
            Vector3 before = g.Camera.transform.rotation.eulerAngles;
            Input.SetAxis("Mouse X", 5f);
            Frames(5);
            Input.SetAxis("Mouse X", 0f);
            Input.SetAxis("Mouse Y", 5f);
            Frames(5);
            Vector3 after = g.Camera.transform.rotation.eulerAngles;
            Assert.True(Mathf.DeltaAngle(before.y, after.y) > 5 && Mathf.DeltaAngle(before.x, after.x) < -2, before + " " + after);
            // Down as far as the mouse turns it, the view follows its pivot (the third-person camera's) to the player's feet.
            Input.SetAxis("Mouse Y", -20f);
            Frames(30);
            Input.SetAxis("Mouse Y", 0f);
            Transform view = g.CameraMgr.activeCameraTr;
            Assert.InRange(Vector3.Angle(view.forward, view.parent.forward), 0f, 1f);
            Assert.InRange(-(float)Math.Asin(view.forward.y) * Mathf.Rad2Deg, 72f, 74f);
        }

        [Fact]
        public void MouseMotionTurnsTheCamera()
        {
            Check(MouseLook);
        }
    }
}
