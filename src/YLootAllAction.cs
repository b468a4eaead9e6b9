/*
 * Loots an entity's LootModule into the player's inventory as one action. Start scales the action
 * duration by the loot count. ChangeWorldState adds the loot only if the whole count fits, then
 * raises the looted event and removes the module so the entity cannot be looted again; otherwise
 * it shows a warning.
 */
using UnityEngine;
using ylands;

public class YLootAllAction : YAction {
	public override void ChangeWorldState(ActionExecution ae) {
		var lootModule = ae.Target.Entity.GetModule<LootModule>();
		var entity = ae.Target.Entity;
		if (lootModule != null) {
			var itemProto = lootModule.Loot;
			if (itemProto != null) {
				if (ae.Player.Inventory.HasSpaceFor(itemProto, lootModule.Count, false)) {
					ae.Player.AddItem(itemProto, lootModule.Count, InventoryChangeCause.LOOT_MANUAL, false);
					entity.HandleEvent("_int.looted", this);
					entity.RemoveModule(lootModule);
				}
				else {
					ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.messages.notEnoughInvSpace"));
				}
			}
			else {
				Debug.LogError("looting invalid proto from " + entity);
			}
		}
	}

	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.ENTITY;
		}
	}

	public override void Start(ActionExecution ai) {
		var lootModule = ai.Target.Entity.GetModule<LootModule>();
		var count = (lootModule != null) ? lootModule.Count : 0;
		ai.Art = ArtBundle.Get(ai.Player.ActiveItem, ai.Target.Entity);
		// Each looted unit adds 0.3, so a count of 5 adds 1.5 to DurationBase.
		ai.Duration = DurationBase + 0.3f * count;
		ai.Duration = Mathf.Max(ai.Duration, 0f); // clamp to non-negative
	}
}
