/*
 * Adds the payload's items and emits the event only when the inventory has space for all of them;
 * otherwise nothing is added and a warning shows. A null or empty payload does nothing, not even
 * the event.
 */
using System;
using ylands;
using ylands.gui;

[ActionPayloadType (typeof (ItemCountPair[]))]
public class YHarvestAction : YEmitEvtAction {
	public YHarvestAction () {}

	public override void ChangeWorldState (ActionExecution ae) {
		ItemCountPair[] products = (ItemCountPair[])ae.Action.Payload;
		if (products != null && products.Length > 0) {
			if (ae.Player.Inventory.HasSpaceFor (products)) {
				foreach (ItemCountPair product in products)
					ae.Player.AddItem (product.Item, product.Count, InventoryChangeCause.LOOT_MANUAL, false);
				SendEvent (ae);
			}
			else
				ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.messages.notEnoughInvSpace"));
		}
	}
}
