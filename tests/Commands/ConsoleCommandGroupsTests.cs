/*
 * Tests console commands typed in the chat of a hosted test session, where session.Type returns
 * the reply text. InSession loads item and recipe definitions, swaps in an empty world-update
 * dispatcher, skips one uid and adds a player named Cid to the world, then runs the test body; it
 * restores the dispatcher and removes the definitions even when the body throws. The other tests
 * use a bare session and put back any global setting they change in a finally block. Checks read
 * the replies and also the game state each command should have changed.
 */
using System;
using System.Reflection;
using UnityEngine;
using ylands;
using ylands.mp;
using Xunit;

// Console commands typed in the chat of a hosted game (ConsoleCommandTests.Session), grouped by what they act on.
[Collection("Engine")]
public class ConsoleCommandGroupsTests
{
    // The session with the shipped definitions (the helmet of 50 HP, 2710, and the loom's cloth recipe, 2706), and Cid, a player made and added to the world
    // as the game does (the session's own players are not entities of its world).
    static void InSession(Action<ConsoleCommandTests.Session, Player> body)
    {
        // The returned definitions string is kept so the finally block can remove exactly these
        // definitions.
        string definitions = ControlCommandTests.LoadDefinitions();
        var dispatcher = WorldUpdateDispatcher.CurrentDispatcher;
        // The previous dispatcher is saved and put back in the finally block, so later tests keep
        // their dispatcher.
        WorldUpdateDispatcher.CurrentDispatcher = EmptyWorldUpdateDispatcher.Instance;
        try
        {
            using (var session = new ConsoleCommandTests.Session())
            {
                g.World._AllocateYuid(); // past the uids of Ann and Bob
                // After the skipped uid Cid gets uid 3, the number the tests type in /mpp 3 and
                // /respawn 3.
                var cid = Player.Create(Vector3.zero, Quaternion.identity, new CharacterBodyDescriptor(), "Cid", default(Suid));
                cid.AddToWorld(g.World, null);
                body(session, cid);
            }
        }
        finally
        {
            WorldUpdateDispatcher.CurrentDispatcher = dispatcher;
            DefinitionsTests.RemoveDefinitions(definitions);
        }
    }

    [Fact]
    public void PasswordVisibilityMpAreaAndNameChangeTheHostedGame()
    {
        using (var session = new ConsoleCommandTests.Session())
        {
            Assert.Equal("Password changed.", session.Type("/password secret"));
            Assert.Equal("secret", g.GameState.Settings.mMpPassword);

            session.Type("/sgw lan");
            // GameVisibility and its static Instance property are not public, so the current mode
            // is read through reflection.
            var visibility = typeof(Server).Assembly.GetType("ylands.mp.GameVisibility");
            Assert.Equal(NetworkGameVisibility.LAN, visibility.GetProperty("CurrentVisibility").GetValue(
                visibility.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)));
            // An unknown mode name is echoed back in the reply, and the mode is not changed.
            Assert.Equal("public is not a visibility mode", session.Type("/sgw public"));

            Assert.Equal("Yland MpArea set to 4 blocks centered at [1, 2, 3]", session.Type("/setmparea 1 2 3 4"));
            Assert.Equal(new VectorI3(1, 2, 3), g.GameState.Settings.MpAreaOverride.Value.Center);
            // A half extent of 0 is rejected and only the usage line is returned.
            Assert.Equal("usage: /setmparea centerX centerY centerZ halfExtent", session.Type("/setmparea 1 2 3 0"));

            // The rest of the line, space included, becomes the name: "Far Isle".
            session.Type("/rename Far Isle");
            Assert.Equal("Far Isle", g.GameState.Settings.mName);
        }
    }

    // The local player grants up to its own level (the host's, 100).
    [Fact]
    public void PrivilegeIsGrantedToAPlayerByUid()
    {
        InSession((session, cid) =>
        {
            Assert.Equal("3's privilege level = 7", session.Type("/mpp 3 7"));
            Assert.Equal(7f, PlayerPrivilege.Get(cid));
            // Asking for 500 leaves Cid at 100, the most the host can grant.
            session.Type("/mpp 3 500");
            Assert.Equal(100f, PlayerPrivilege.Get(cid));
            Assert.Equal("9 is not a player", session.Type("/mpp 9 1"));
        });
    }

    [Fact]
    public void CheatsChangeTheOwnCharacter()
    {
        InSession((session, cid) =>
        {
            // Cid becomes the local player so the cheats below act on Cid's character.
            g.LocalState.ChangeLocalPlayer(cid);
            cid.USetStateValue((int)UnitState.HP, new StatisticValue(50f, 100f));
            // State 0 is body health: 50 - 5 gives 45, and /dumpstates then shows it against the
            // max of 100 set above.
            Assert.Equal("BODY HEALTH=45", session.Type("/modstate 0 -5"));
            Assert.StartsWith("BODY HEALTH 45/100; HUNGER ", session.Type("/dumpstates"));

            Assert.Equal("FLYING=1", session.Type("/mba flying 1"));
            Assert.Equal(1f, cid.GetAttributeValue(PlayerAttribute.FLYING));

            session.Type("/runner 2.5");
            Assert.Equal(2.5f, cid.SpeedHackMod);

            session.Type("/learn 2706");
            Assert.True(cid.KnowHow.KnowsRecipe(g.DB.GetRecipe(new AssetID(2706))));
            // An id with no recipe behind it gives an error reply, and nothing is learned.
            Assert.Equal("9603 is not a recipe", session.Type("/learn 9603"));
        });
    }

    // An entity is killed by its uid; the instigator can't kill itself this way and only a dead player is revived.
    [Fact]
    public void KillAndRespawnActOnEntitiesByUid()
    {
        InSession((session, cid) =>
        {
            Entity helmet = Item.Create(g.DB.GetItem(new AssetID(2710)), 1).Object;
            helmet.AddToWorld(g.World, null);
            // The reply names the killed item in upper case.
            Assert.Equal("perish HELMET!", session.Type("/kill " + helmet.Uid.Value));
            Assert.False(helmet.IsAlive);
            Assert.Equal("unknown target", session.Type("/kill -self"));
            // Uid 3 is Cid, who is alive, so respawn refuses it.
            Assert.Equal("3 is not a dead player", session.Type("/respawn 3"));
        });
    }

    // The building blocks lying in the world are fixed: no more picked up nor stacked with others; other items stay as they were.
    [Fact]
    public void FixBuildingBlocksFixesTheBlocksInTheWorld()
    {
        InSession((session, cid) =>
        {
            // Asset 20 is the building block; the helmet is the control item that must stay as it
            // was.
            Item block = Item.Create(g.DB.GetItem(new AssetID(20)), 1), helmet = Item.Create(g.DB.GetItem(new AssetID(2710)), 1);
            block.Object.AddToWorld(g.World, null);
            helmet.Object.AddToWorld(g.World, null);
            Assert.True(block.CanPickup);

            session.Type("/fixbbs");
            Assert.False(block.CanPickup);
            // Only the RejectsInWorldStacking bit is checked; other flags may be set or not.
            Assert.Equal(ItemFlags.RejectsInWorldStacking, block.Flags & ItemFlags.RejectsInWorldStacking);
            Assert.True(helmet.CanPickup);
        });
    }

    [Fact]
    public void WorldSelfTestsReadBackTheWorld()
    {
        using (var session = new ConsoleCommandTests.Session())
        {
            Assert.Equal("Ok", session.Type("/tsall"));
            Assert.Equal("Ok", session.Type("/tsall mp"));
            // Both texts are compared without trailing whitespace.
            Assert.Equal(g.GameState.World.GetStatString().TrimEnd(), session.Type("/worldstats").TrimEnd());
        }
    }

    [Fact]
    public void DiagnosticTogglesSetWhatTheyName()
    {
        using (var session = new ConsoleCommandTests.Session())
        {
            try
            {
                // An argument of 1 disables the indicator, and the finally block turns it back on
                // for later tests.
                Assert.Equal("saving indicator: disabled", session.Type("/saveind 1"));
                Assert.True(YGUISavingIndicator.SaveIndicatorDisabled);

                PlayerPrefs.SetString("lastGenFeebackSentForVer", "7");
                session.Type("/resetfeedback");
                Assert.Equal("0", PlayerPrefs.GetString("lastGenFeebackSentForVer", null));

                // Marking the hints read makes GetHintEntry stop returning them, so the NotEmpty
                // check below proves /resethints cleared the read state.
                foreach (var hint in TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null))
                    hint.MarkAsRead();
                Assert.Equal("tutorial hints read state cleared", session.Type("/resethints"));
                Assert.NotEmpty(TutorialHintEntryProcessor.GetHintEntry("OpenCharPanel", AssetID.INVALID, null));
            }
            finally
            {
                YGUISavingIndicator.SaveIndicatorDisabled = false;
            }
        }
    }
}
