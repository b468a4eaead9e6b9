/*
 * Console command mp that sets the game's network visibility and, from optional pass and count
 * arguments, the multiplayer password and player limit. It flags host info dirty when either of
 * those settings changes. Example: /mp on pass abc count 4.
 */
using System;
using UnityEngine;

using ylands.mp;

namespace ylands.cc {
    class ToggleMultiplayer : ConsoleCommand {

        ToggleMultiplayer() : base("mp", "Toggle multiplayer mode") { }

        public override void Process(ExecutionContext context) {
            var bits = context.Input.Split();

            if (bits.Length < 1) {
                context.WarningMessage("usage: /mp on/off [pass password] [count player_count]");
                return;
            }

            var visibility = NetworkGameVisibility.NONE;

            // Only on opens the game to LAN and internet; any other first token sets NONE.
            if (bits[0].Equals("on"))
                visibility = NetworkGameVisibility.LAN_AND_INTERNET;

            // The password starts empty, so a call without pass clears any existing password.
            string password = string.Empty;
            int playerCount = g.GameState.Settings.mMaxConcurrentPlayers;

            if (bits.Length > 1) {
                // Every token from the second on is checked as a keyword, and the token after it
                // is taken as its value.
                for (int i = 1; i < bits.Length; i++) {
                    ParseParams(bits, i, ref password, ref playerCount);
                }
            }
            GameVisibility.Instance.CurrentVisibility = visibility;

            int oldMaxConcurrentPlayers = g.GameState.Settings.mMaxConcurrentPlayers;
            if (playerCount != oldMaxConcurrentPlayers) {
                // max concurrent players
                g.GameState.Settings.mMaxConcurrentPlayers = playerCount;
                // signal that this is the info we'd display if game was to be listed
                GameVisibility.Instance.FlagHostInfoDirty();
            }
            // pass
            var oldPassword = g.GameState.Settings.mMpPassword;
            g.GameState.Settings.mMpPassword = password;
            if (oldPassword != g.GameState.Settings.mMpPassword) {
                // signal that this is the info we'd display if game was to be listed
                GameVisibility.Instance.FlagHostInfoDirty();
            }
        }

        void ParseParams(string[] bits, int index, ref string password, ref int playercount) {
            switch (bits[index]) {
                case "pass":
                    if (index + 1 < bits.Length && bits[index + 1] != null) password = bits[index + 1];
                    break;
                case "count":
                    if (index + 1 < bits.Length && bits[index + 1] != null) Int32.TryParse(bits[index + 1], out playercount);
                    // Limits below 2 are raised to 2. A failed TryParse leaves 0 in playercount,
                    // so count abc also gives 2.
                    if (playercount != 2) playercount = Mathf.Max(playercount, 2);
                    break;
            }
        }
    }
}
