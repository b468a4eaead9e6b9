/*
 * Debug command that parses an item by numeric asset id or by name, with an optional second
 * integer. On a valid item it only logs an error and changes nothing in the world.
 */
using System;
using System.Linq;
namespace ylands.cc
{
    internal class CCDestroyItems : WorldChangeConsoleCommand
    {
        private CCDestroyItems()
            : base("destroyitems", "destroy all loaded items in the world of choosen type", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            int radius = 1;
            string[] bits = context.Input.Split(new char[0]);
            ItemPrototype itemPrototype = null;
            // A second word must parse as an integer above 0; with one word, radius stays 1.
            if (bits.Length == 2 && !int.TryParse(bits[1], out radius) || radius <= 0)
            {
                context.WarningMessage("usage: /destroyitems item item_name|item_id");
                return;
            }
            int id = 0;
            if (int.TryParse(bits[0], out id))
            {
                itemPrototype = g.DB.GetItem(new AssetID(id));
                if (itemPrototype == null)
                {
                    context.WarningMessage("invalid item id");
                    return;
                }
            }
            else
            {
                // As in additem, the name is upper-cased and underscores become spaces before a
                // case-sensitive match on prototype Name.
                bits[0] = bits[0].ToUpper().Replace('_', ' ');
                itemPrototype = g.DB.Items.FirstOrDefault((ItemPrototype x) => x.Name.Equals(bits[0]));
                if (itemPrototype == null)
                {
                    context.WarningMessage("invalid item id");
                    return;
                }
            }

            UnityEngine.Debug.LogError("reimplement this command");
        }
    }
}
