/*
 * Admin command that drops a named player's privilege to 0 and removes their "Name (SelrovelID)"
 * line from admins.txt in the root save folder. It rewrites the file by copying every other line
 * to a side file, then deleting the original and moving the copy into its place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ylands.persistence;

namespace ylands.cc
{
    [PublicCommand]
    internal class CCDemotePlayer : WorldChangeConsoleCommand
    {
        private CCDemotePlayer()
            : base("demote", "demotes a player from admin status", 100f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            Player player = (from x in g.GameState.Players
                                 where x.Value.NameTr.ToLower() == context.Input.ToLower()
                                 select x).FirstOrDefault<KeyValuePair<Yuid, Player>>().Value;
            string path = YSaveManager.RootSaveFolder + "/admins.txt";
            // This check comes before the player lookup result is used. Without admins.txt, even
            // an existing player is reported as not an admin and keeps their privilege.
            if (!File.Exists(path))
            {
                context.WarningMessage("Player " + context.Input + " is not an admin, cannot demote.");
                return;
            }
            if (player != null)
            {
                context.WarningMessage("Player " + player.NameTr + " has been demoted.");
                player.SetPrivilegeAccessLevel(0f);
                string line = string.Empty;
                using (StreamReader streamReader = new StreamReader(path))
                {
                    using (StreamWriter streamWriter = new StreamWriter(path + "_output.txt"))
                    {
                        while ((line = streamReader.ReadLine()) != null)
                        {
                            // The match is exact and case-sensitive, in the same format that
                            // promote appends. Every matching line is dropped, so duplicates left
                            // by repeated promotions go too.
                            if (string.Compare(line, player.NameTr + " (" + player.SelrovelID + ")") != 0)
                            {
                                streamWriter.WriteLine(line);
                            }
                        }
                    }
                }
                // The swap runs only after the using blocks have closed both the reader and the
                // writer.
                File.Delete(path);
                File.Move(path + "_output.txt", path);
                return;
            }
            context.WarningMessage("Player " + context.Input + " does not exist.");
        }
    }
}
