/*
 * A player's choice after death: leave, switch to another scenario role and character, or respawn.
 * Fire_* methods queue the command locally. Read and Write send the avatar only for a character
 * change. On the master, role limits are checked by counting living players in the role. A
 * character change builds a new player, hands the connection over and removes the old one. The
 * client's Response clears the local player when the command was a character change.
 */
using System.Collections.Generic;
using System;
using UdpKit;
using UnityEngine;
using TerrainEngine;
using ylands.mp;

namespace ylands {

    class CmdDeathReaction : ControlCommandBase<CmdDeathReaction> {
        #region Enums

        /// <summary>
        /// Any value other than OK means the master refused or failed the request.
        /// </summary>
        public enum RC {
            OK = 0,
            ROLE_UNAVAILABLE = 1,
            INTERNAL_ERROR = 2
        }

        public enum ReactionType {
            Respawn = 0,
            ChangeCharacter,
            BackToMainMenu
        }

        #endregion Enums

        #region Classes

        public sealed class Response : CommandResponseBase<Response, CmdDeathReaction, RC> {
            /// <summary>
            /// Clears the local player for every ChangeCharacter response, whatever its result
            /// code.
            /// </summary>
            public override void NotifyLocalListeners( ClientGameState state ) {
                base.NotifyLocalListeners(state);
                if (Command.Reaction == ReactionType.ChangeCharacter) {
                    g.LocalState.ChangeLocalPlayer(null);
                }
            }
        }
        #endregion Classes

        #region Fields

        ReactionType Reaction;
        ScenarioAvatarDescriptor Avatar;
        #endregion Fields

        #region Public static methods

        public static void Fire_Exit() {
            var command = new CmdDeathReaction {
                Reaction = ReactionType.BackToMainMenu
            };
            IControlCommand.EnqueueLocal(command);
        }

        public static void Fire_ChangeCharacter( ScenarioAvatarDescriptor avatar ) {
            var command = new CmdDeathReaction {
                Reaction = ReactionType.ChangeCharacter,
                Avatar = avatar
            };
            IControlCommand.EnqueueLocal(command);
        }

        public static void Fire_Respawn() {
            var command = new CmdDeathReaction {
                Reaction = ReactionType.Respawn
            };
            IControlCommand.EnqueueLocal(command);
        }

        /// <summary>
        /// A missing role counts as unavailable, and a negative MaxPlayerCount as unlimited.
        /// Otherwise each living player in the role uses one slot. For example, a limit of 3 with 2
        /// living players leaves 1, so the role is available; with 3 living players it is not.
        /// </summary>
        public static bool VerifyRoleIsAvailable( GameState state, Suid roleUid ) {
            // MP specific, but whatever.
            var role = state.Scenario.FindRole(roleUid);
            if (role == null) {
                return false;
            }
            int limit = role.MaxPlayerCount;
            if (limit < 0) {
                return true;
            }
            foreach (var player in state.World._players.Values) {
                if (player.ScenarioRoleID.Equals(role.Uid) && player.IsAlive) {
                    limit--;
                }
            }
            return limit > 0;
        }

        /// <summary>
        /// The current role is always listed, so a player can keep their role even when it is full.
        /// Other roles use the same living-player count as VerifyRoleIsAvailable but rely on
        /// HasUnlimitedPlayerCount rather than a negative limit.
        /// </summary>
        public static List<PlayerRole> GetAvailableRoles( GameState state, Suid currentRole = default(Suid) ) {
            var roles = new List<PlayerRole>();
            for (int i = 0; i < state.Scenario.PlayerRoles.Length; i++) {
                var role = state.Scenario.PlayerRoles[i];
                if (role.Uid == currentRole) {
                    roles.Add(role);
                    continue;
                }
                if (role.HasUnlimitedPlayerCount) {
                    roles.Add(role);
                    continue;
                }
                int limit = role.MaxPlayerCount;
                foreach (var player in state.World._players.Values) {
                    if (player.ScenarioRoleID.Equals(role.Uid) && player.IsAlive) {
                        limit--;
                    }
                }
                if (limit > 0) {
                    roles.Add(role);
                }
            }
            return roles;
        }
        #endregion Public static methods

        #region Instance methods

        public override void ExecuteMaster( Player player ) {
            var error = RC.OK;
            bool responseSent = false;
            try {
                var state = g.GameState;
                switch (Reaction) {
                // A local connection is left connected. In both cases the command answers OK.
                case ReactionType.BackToMainMenu: {
                        var connection = player.ControllingConnection;
                        if (!connection.IsLocal) {
                            connection.Connection.Disconnect(new ConnectionTerminatedToken(ConnectionTerminationCause.Requested)); // You hit the exit button
                        }
                    }
                    break;
                case ReactionType.ChangeCharacter: {
                        if (!VerifyRoleIsAvailable(state, Avatar.RoleId)) {
                            error = RC.ROLE_UNAVAILABLE;
                        } else {
                            // The response goes out before the new character is created and the
                            // connection is moved. responseSent stops a second response, even if a
                            // later step throws into the catch.
                            Response.Fire(this, error);
                            responseSent = true;
                            var newPlayer = CreateNewPlayerCharacter(state, player, Avatar);
                            WuPlayerCharacterChange.Fire(player.ControllingConnection, newPlayer);
                            // the corpse is created as a result of the player being removed.
                            player.CreateCorpseAndRemove();
                            return; // response has already been sent
                        }
                    }
                    break;
                case ReactionType.Respawn: {
                        // A player who cannot respawn gets INTERNAL_ERROR rather than
                        // ROLE_UNAVAILABLE. A corpse is left before the respawn update is sent.
                        if (player.CanRespawn()) {
                            if (!VerifyRoleIsAvailable(state, player.ScenarioRoleID)) {
                                error = RC.ROLE_UNAVAILABLE;
                            } else {
                                player.CreateCorpse();
                                WuPlayerCharacterRespawn.Fire(player);
                            }
                        } else {
                            error = RC.INTERNAL_ERROR;
                        }
                    }
                    break;
                }
            } catch (Exception e) {
                error = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }
            if (!responseSent) {
                Response.Fire(this, error);
            }
        }

        /// <summary>
        /// Callers must have confirmed the role exists, because FindRole's result is used directly
        /// for the loadout. Only SelrovelID is carried over from the old character.
        /// </summary>
        static Player CreateNewPlayerCharacter( GameState state, Player oldCharacter, ScenarioAvatarDescriptor avatar ) {
            Vector3 positionAndForward;
            Vector3 aimDirection;
            PlayerSetupUtility.GetValidStartingPosition(state.World, avatar.RoleId, out positionAndForward, out aimDirection);
            var player = PlayerSetupUtility.CreateNewPlayer(positionAndForward, aimDirection, avatar.Name, state.Settings, state.Scenario, avatar.RoleId, avatar.Character, state.Scenario.FindRole(avatar.RoleId).PlayerLoadout);
            player.SelrovelID = oldCharacter.SelrovelID;
            player.AddToWorld(state.World, null);
            return player;
        }

        /// <summary>
        /// The avatar fields follow the reaction byte only for ChangeCharacter. For other reactions
        /// Avatar stays null on the reading side.
        /// </summary>
        public override void Read( UdpPacket packet ) {
            base.Read(packet);
            Reaction = (ReactionType)packet.ReadByte();
            if (Reaction == ReactionType.ChangeCharacter) {
                Avatar = new ScenarioAvatarDescriptor();
                Avatar.RoleId = new Suid(packet.ReadUInt());
                Avatar.Name = packet.ReadString();
                Avatar.Character = CharacterBodyDescriptor.Read(packet);
            }
        }
        public override void Write( UdpPacket packet ) {
            base.Write(packet);
            packet.WriteByte((byte)Reaction);
            if (Reaction == ReactionType.ChangeCharacter) {
                packet.WriteUInt(Avatar.RoleId.Value);
                packet.WriteString(Avatar.Name);
                Avatar.Character.Write(packet);
            }
        }

        #endregion Instance methods
    }
}
