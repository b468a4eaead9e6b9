/*
 * Runs the multiplayer character-selection handshake. The server sends the roles a joining player
 * may pick, and the client shows a role wizard. The client then returns the chosen avatar. The
 * server checks that the role is still available, then either creates and registers the player or
 * sends the selection again. Sends between server and client go through the two message base
 * classes, which skip serialization for a local target and otherwise write a packet. A coroutine
 * waits after selection until the local character's object exists and is controlled.
 */
using System.Collections;
using ylands.persistence;
using ylands.gui;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

namespace ylands.mp
{
    public static class AvatarSpawnRequest
    {
        /// <summary>
        /// Polls once per frame with no timeout. It ends only when the character's GameObject
        /// exists and its Bolt entity is controlled by this client.
        /// </summary>
        public static IEnumerator AwaitLocalCharacterSpawnCoro(Player localCharacter)
        {
            // Entity reception is switched on before waiting so the character's network entity can
            // arrive at all.
            BoltNetwork.SetCanReceiveEntities(true);
            while (true)
            {
                // Yields before checking, so at least one frame passes even if the character is
                // already ready.
                yield return null;
                var playerObj = localCharacter.GO;
                if (playerObj && localCharacter.BoltScript.isControlled)
                    break;
            }
        }
    }

    public sealed class CharacterSelectionMessage : ServerToClientMessage
    {
        /// <summary>
        /// Replaced by a new list on every deserialize; order on the wire matches list order.
        /// </summary>
        public List<PlayerRole> AvailableRoles;

        public CharacterSelectionMessage()
        {
        }
        
        /// <summary>
        /// Wire layout is the base fields, a role count, then each role in the layout of ReadRole.
        /// </summary>
        protected override void DoDeserialize(BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            var numRoles = ReadCount(d);
            AvailableRoles = new List<PlayerRole>();
            for (int i = 0; i < numRoles; i++)
            {
                var role = new PlayerRole();
                // The role is added before it is filled, so if ReadRole throws partway the list
                // keeps a partly read role.
                AvailableRoles.Add(role);
                ReadRole(role, d);
            }
        }

        /// <summary>
        /// Field order must match WriteRole exactly. PlayerLoadout must already be set on the role,
        /// since only its Equipment array is assigned here.
        /// </summary>
        public static void ReadRole(PlayerRole role, BinaryDeserializer s)
        {
            role.Uid = s.ReadSuid();
            role.Name = s.ReadString();
            role.Description = s.ReadString();
            role.MaxPlayerCount = (int) s.ReadInt();
            var numEquipment = ReadCount(s);
            var equipment = new List<EntityVariantId>();
            for (int i = 0; i < numEquipment; i++)
                equipment.Add(s.ReadEntityVariantId());
            role.PlayerLoadout.Equipment = equipment.ToArray();
        }

        /// <summary>
        /// A zero count is valid and yields an empty list. A negative count such as -1 throws
        /// InvalidDataException instead of silently reading nothing.
        /// </summary>
        private static int ReadCount(BinaryDeserializer d)
        {
            var count = (int) d.ReadInt();
            if (count < 0)
                throw new System.IO.InvalidDataException("Invalid element count: " + count);
            return count;
        }

        /// <summary>
        /// Writes the equipment length before the ids, which is the shape ReadRole expects.
        /// </summary>
        public static void WriteRole(PlayerRole role, BinarySerializer s)
        {
            s.Write(role.Uid);
            s.Write(role.Name);
            s.Write(role.Description);
            s.Write(role.MaxPlayerCount);
            s.Write(role.PlayerLoadout.Equipment.Length);
            for (int i = 0; i < role.PlayerLoadout.Equipment.Length; i++)
                s.Write(role.PlayerLoadout.Equipment[i]);
        }

        protected override void DoSerialize(BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(AvailableRoles.Count);
            for (int i = 0; i < AvailableRoles.Count; i++)
                WriteRole(AvailableRoles[i], s);
        }

        public override void ProcessOnClient(ClientGameState context)
        {
            // On confirm, the chosen avatar goes to the server and UI raycasts are turned off so
            // the wizard can't be clicked again. Fact cycling on the loading screen also resumes.
            Action<ScenarioAvatarDescriptor> onDone = avatar =>
            {
                ClientToServerMessage.Send(new Response { Avatar = avatar });
                YGUICanvas.Instance.GraphicRaycasterEnabled = false;

                var loadingScreen = YGUILoadingScreen.Instance;
                loadingScreen.ToggleFactCycling(true);
            };
            // No cancel handler is passed, so the default one below is used.
            CharacterSelectionMessage.ShowYlandSceneLoadingCharacterSelection(AvailableRoles, onDone);
        }

        public static void ShowYlandSceneLoadingCharacterSelection(List<PlayerRole> availableRoles, Action<ScenarioAvatarDescriptor> onDone, Action onCancel = null)
        {
            // Starts from a random body and name with an empty role id.
            var avatar = new ScenarioAvatarDescriptor();
            PlayerSetupUtility.GenerateRandomAvatarData(out avatar.Character, out avatar.Name);
            avatar.RoleId = Suid.Empty;

            if (onCancel == null)
            {
                // The default cancel shuts the session down, and only in its callback clears the
                // game mode and loads the "Starter" scene.
                onCancel = () =>
                {
                    CommonLogic.Shutdown(() =>
                    {
                        CGameModeManager.SetMode(null);
                        SceneManager.LoadScene("Starter");
                    });
                };
            }

            var creator = YGUICanvas.Instance._characterCreator;
            var creatorPosition = YGUICanvas.Instance._characterCreatorPosition;
            YGUICanvas.Instance.RoleSelectionWizard(availableRoles, avatar, onDone, onCancel);
            // Runs after the wizard is opened. Moving both objects to the end of their sibling
            // order makes Unity UI draw them above their siblings.
            creator.transform.SetAsLastSibling();
            creatorPosition.transform.SetAsLastSibling();
            // These steps undo what the onDone handler in ProcessOnClient sets up.
            YGUICanvas.Instance.GraphicRaycasterEnabled = true;
            YGUILoadingScreen.Instance.ToggleFactCycling(false);
            UiLoadingOverlay.Instance.IsLoadingSignEnabled = false;
        }
        
        public static void Send(ServerToClientConnection target, GameState state)
        {
            var msg = new CharacterSelectionMessage();
            // The role list is computed from the game state at the moment of sending.
            msg.AvailableRoles = CmdDeathReaction.GetAvailableRoles(state);
            Send(target,  msg);
        }

        /// <summary>
        /// The "tchc" console command opens the selection screen locally with no-op handlers, so
        /// confirming or cancelling changes nothing.
        /// </summary>
        private class CCTChC : ConsoleCommand
        {
            private CCTChC()
                : base("tchc", "test char selection")
            {
            }

            public override void Process(ExecutionContext context)
            {
                CharacterSelectionMessage.ShowYlandSceneLoadingCharacterSelection(
                    CmdDeathReaction.GetAvailableRoles(g.GameState), x => {},
                    () => {});
            }
        }

        public sealed class Response : ClientToServerMessage
        {
            public ScenarioAvatarDescriptor Avatar;
            
            public Response()
            {
            }

            public override void ProcessOnServer(ServerToClientConnection sender)
            {
                var world = sender.Server.State;
                // If the check fails, a fresh role list is sent and the client is asked to choose
                // again rather than being rejected. This repeats until a valid role is chosen.
                if (CmdDeathReaction.VerifyRoleIsAvailable(world, Avatar.RoleId))
                {
                    // The new player is created from the connection's id and the avatar, added to
                    // the world, and only then registered as a remote player of the server.
                    var newPlayer = PlayerSetupUtility.CreateNewPlayer(world, sender.SelrovelId, Avatar);
                    newPlayer.AddToWorld(world.World, null);
                    sender.Server.AddRemotePlayer(sender, newPlayer);
                }
                else
                {
                    CharacterSelectionMessage.Send(sender, world);
                }
            }

            protected override void DoDeserialize(BinaryDeserializer d)
            {
                base.DoDeserialize(d);
                // Reads name, role id, then body, in the same order DoSerialize writes them.
                Avatar = new ScenarioAvatarDescriptor();
                Avatar.Name = d.ReadString();
                Avatar.RoleId = d.ReadSuid();
                Avatar.Character = CharacterBodyDescriptor.Read(d);
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                base.DoSerialize(s);
                s.Write(Avatar.Name);
                s.Write(Avatar.RoleId);
                Avatar.Character.Write(s);
            }
        }
    }
    
    public abstract class ClientToServerMessage : Message
    {
        public abstract void ProcessOnServer(ServerToClientConnection sender);

        protected ClientToServerMessage()
        {
        }
        
        /// <summary>
        /// When a server runs in this process, the message is queued under the server's local
        /// connection without being serialized. Otherwise the client sends it over the network.
        /// </summary>
        public static void Send(ClientToServerMessage message)
        {
            if (Server.Instance)
                Server.Instance.AddClientRequest(Server.Instance.GetLocalConnection(), message);
            else
                Client.Instance.SendMessage(message);
        }

        /// <summary>
        /// Has no fields of its own; subclasses call base first and then handle their fields.
        /// </summary>
        protected override void DoDeserialize(BinaryDeserializer d)
        {
        }

        protected override void DoSerialize(BinarySerializer s)
        {
        }
    }
    
    public abstract class ServerToClientMessage : Message
    {
        protected ServerToClientMessage()
        {
        }

        public virtual void ProcessOnClient(ClientGameState context)
        {
        }
        
        public static void Send(ServerToClientConnection target, ServerToClientMessage message)
        {
            // A local target gets the message object queued straight into local state, skipping
            // serialization.
            if (target.IsLocal)
            {
                g.LocalState.AddServerMessage(message);
                return;
            }

            // A remote target gets the message written into a stream and sent as one packet on the
            // connection's aux stream.
            var stream = Utility.BeginWriteMessage();
            message.Write(stream);
            target.AuxMessageStream.SendPacket(Utility.EndWriteMessage(stream));
        }

        protected override void DoDeserialize(BinaryDeserializer d)
        {
        }

        protected override void DoSerialize(BinarySerializer s)
        {
        }
    }
}
