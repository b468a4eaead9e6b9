/*
 * Chat command that adds items to the issuing player's inventory. The item is named by numeric
 * asset id or by name, with an optional count, and the inventory must have room for the whole
 * count.
 */
using System.Linq;
namespace ylands.cc
{
    [PublicCommand]
    internal class CCAddItem : WorldChangeConsoleCommand
    {
        private CCAddItem()
            : base("additem", "add item(s) to player inventory", 1f)
        {
        }
        protected override void ChangeState(ConsoleCommand.ExecutionContext context)
        {
            int count = 1;
            string[] bits = context.Input.Split(new char[0]);
            ItemPrototype prototype = null;
            // && binds tighter than ||. A second word that is not an integer warns, and so does a
            // parsed count of zero or less. With one word, count stays 1; with three or more
            // words, count also stays 1 and only the first word is used.
            if (bits.Length == 2 && !int.TryParse(bits[1], out count) || count <= 0)
            {
                context.WarningMessage("usage: /additem item_name|item_id [count]");
                return;
            }
            int id = 0;
            if (int.TryParse(bits[0], out id))
            {
                prototype = g.DB.GetItem(new AssetID(id));
                if (prototype == null)
                {
                    context.WarningMessage("invalid item id");
                    return;
                }
            }
            else
            {
                // The name is upper-cased and underscores become spaces before a case-sensitive
                // match on prototype Name; for example "stone_axe" becomes "STONE AXE".
                bits[0] = bits[0].ToUpper().Replace('_', ' ');
                prototype = g.DB.Items.FirstOrDefault((ItemPrototype x) => x.Name.Equals(bits[0]));
                if (prototype == null)
                {
                    context.WarningMessage("invalid item id");
                    return;
                }
            }
            Player instigator = context.Instigator;
            // Nothing is added unless the whole count fits. The add is tagged as a CHEAT inventory
            // change.
            if (instigator.Inventory.HasSpaceFor(prototype, count, false))
            {
                instigator.AddItem(prototype, count, InventoryChangeCause.CHEAT, false);
                context.SystemMessage("adding {0}x '{1}'", new object[]
                {
                    count, 
                    prototype.Name
                });
                return;
            }
            context.WarningMessage("not enough inventory space");
        }
    }
}
