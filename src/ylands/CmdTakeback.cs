/*
 * Lets a player undo a recent placement. The player's TakebackData records the placed entity, an
 * expiry and the item to return. CanTakeback validates that record, and ExecuteMaster destroys the
 * entity and returns the item when validation passes. Every outcome is sent back in a Response,
 * including an exception, which is mapped to INTERNAL_ERROR.
 */
using System;
using UnityEngine;

namespace ylands {
    public class CmdTakeback : EmptyControlCommandBase<CmdTakeback> {
        public const float TAKEBACK_WINDOW_SECONDS = 5.0f;
        public const float TAKEBACK_RADIUS_METERS2 = 25.0f;

        public CmdTakeback() { }
        /// <summary>
        /// Checks run in order: a recorded and unexpired entry, an entity that still exists, a
        /// distance within TAKEBACK_RADIUS_METERS2 (squared, so 5 units), and inventory room for
        /// the item when there is one. entity is set once the lookup runs, even if a later check
        /// fails.
        /// </summary>
        public static RC CanTakeback(Player player, out Entity entity, float slackTime) {
            entity = null;
            if (player._takeback.EntityUid.IsEmpty || player._takeback.ExpirationTime + slackTime < Time.time) {
                return RC.NOTHING_TO_TAKE_BACK;
            }
            entity = g.World.GetEntity(player._takeback.EntityUid);
            if (entity == null) { return RC.NOTHING_TO_TAKE_BACK; }
            if ((entity.Position - player.Position).sqrMagnitude > TAKEBACK_RADIUS_METERS2) {
                return RC.TOO_FAR_AWAY;
            }
            if (player._takeback.RecoveredItem != null
                && !player.Inventory.HasSpaceFor(player._takeback.RecoveredItem, 1, false)) {
                return RC.NOT_ENOUGH_INVENTORY_SPACE;
            }
            return RC.OK;
        }

        public override void OnBeforeLocalProcessing() {
            Analytics.ReportTakeback_PreExecute(this);
        }

        public override void ExecuteMaster(Player player) {
            RC result;
            try {
                Entity entity;
                // The master allows 0.5 s of slack past the expiry: an item placed at time 100
                // expires at 105 and can still be taken back until 105.5.
                result = CanTakeback(player, out entity, 0.5f);
                if (result == RC.OK) {
                    g.DestroyEntity(entity, true);
                    // A null RecoveredItem means the placed item had InfiniteUse, so nothing is
                    // returned to the inventory.
                    if (player._takeback.RecoveredItem != null)
                        player.AddItem(player._takeback.RecoveredItem,
                                       1,
                                       InventoryChangeCause.LOOT_AUTOMATIC, true);
                }
            }
            catch (Exception ex) {
                UnityEngine.Debug.LogError(ComposeExecutionErrorReport(this, ex));
                result = RC.INTERNAL_ERROR;
            }
            Response.Fire(this, result);
        }
        public sealed class Response : CommandResponseBase<Response, CmdTakeback, RC> {
            public Response() { }
        }
        public enum RC {
            INTERNAL_ERROR = -1,
            OK,
            TOO_FAR_AWAY,
            NOTHING_TO_TAKE_BACK,
            NOT_ENOUGH_INVENTORY_SPACE,
        }
    }

    // Client data

    public struct TakebackData {
        public float ExpirationTime;
        public Yuid EntityUid;
        public ItemPrototype RecoveredItem;

        public void StorePlacedItem(Item item) {
            // Only the expiry and the item are set here; EntityUid keeps whatever value it had.
            ExpirationTime = Time.time + CmdTakeback.TAKEBACK_WINDOW_SECONDS;
            RecoveredItem = item.InfiniteUse ? null : item.Prototype;
        }
    }
}
