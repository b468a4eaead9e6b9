/*
 * Commands that change battery charge. discharge empties every rechargeable item in the caller's
 * inventory, and battery_charge fires the charge command for the active item.
 */
namespace ylands.cc
{
	internal class CCDischarge : ConsoleCommand
	{
		CCDischarge()
			: base(
				"discharge",
				"discharge all items in inventory")
		{
		}

		public override void Process(ExecutionContext context)
		{
			Player p = context.Instigator;
			foreach (var item in p.Inventory.AllItems)
			{
				// Entries without an entity, or whose entity has no RechargeableModule, are
				// skipped.
				if (item.Entity != null)
				{
					RechargeableModule rm = item.Entity.GetModule<RechargeableModule>();
					if (rm != null)
					{
						rm.SetCharge(0);
						// The Depleted event is raised after SetCharge(0), so its handlers run
						// once the charge is already zero.
						rm.Entity.HandleEvent("Depleted", null);
					}
				}
			}
			context.SystemMessage("ok");
		}
	}

	internal class CCChargeWithCartrige : ConsoleCommand
	{
		CCChargeWithCartrige()
			: base(
				"battery_charge",
				"charge active item with battery")
		{
		}

		public override void Process(ExecutionContext context)
		{
			Player p = context.Instigator;
			Item i = p.ActiveItem;
			if (i != null)
			{
				CmdChargeItem.Fire(i);
			}
			// "ok" is reported even when no item is active and nothing was fired.
			context.SystemMessage("ok");
		}
	}
}
