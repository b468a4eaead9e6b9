/*
 * Runs a player's pick-up of a world entity's loot as a networked command. Fire queues the command
 * locally with the target's uid. On the client, PredictClient starts the looting pose at once. On
 * the server, ExecuteMaster answers right away through Response and starts MasterLootCoro, which
 * validates the target, magnetizes the loot toward the player, adds it to the inventory and sends
 * the real outcome through DelayedResponse to the issuing player only. The client ends its
 * predicted pose when Response reports failure or when DelayedResponse arrives.
 */
using System;
using UdpKit;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

// CmdLootEntity

namespace ylands
{
    public sealed class CmdLootEntity :
        ControlCommandBase<CmdLootEntity>
    {
        //Keep it 0, processing on the client takes for granted it's one frame long
        private const float BEND_DOWN_TIME = 0;
        private const float GET_UP_TIME = 0;

        public CmdLootEntity() { }

        public Yuid Entity { get; private set; }

        public static void Fire(Entity entity)
        {
            ControlCommandBase<CmdLootEntity>.EnqueueLocal(new CmdLootEntity {
                Entity = entity.Uid
            });
        }

        /// <summary>
        /// A target qualifies through a loot module holding a prototype with a positive count.
        /// Otherwise it needs an Item module that allows pickup; an entity with neither is not
        /// lootable.
        /// </summary>
        public static bool IsLootable(Entity target)
        {
            LootModule lootModule = target.GetModule<LootModule>();
            if (lootModule != null &&
                lootModule.Loot != null &&
                lootModule.Count > 0)
                return true;

            Item itemModule = target.GetModule<Item>();
            return itemModule != null && itemModule.CanPickup;
        }

        //Server
        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportLootEntity_PreExecute(this);
        }

        public override void ExecuteMaster(Player player)
        {
            // This result only tells whether the coroutine could be started. OK here does not mean
            // the loot was taken; DelayedResponse reports that later.
            RC result = RC.OK;
            try
            {
                player.Script.StartCoroutine(MasterLootCoro(player, Entity));
            }
            catch (Exception e)
            {
                result = RC.INTERNAL_ERROR;
                Debug.LogError(ComposeExecutionErrorReport(this, e));
            }
            Response.Fire(this, result);
        }

        private static System.Collections.IEnumerator
            MasterLootCoro(Player player, Yuid targetGuid)
        {
            //this flag should be set before starting to pick
            //because kit setup code might reaad it
            //and also essential for BCF logic

            Entity target = g.World.GetEntity(targetGuid);
            // The uid may no longer resolve. UOnInteractBegin runs only when it does, and is
            // matched by UOnInteractEnd at the end of the coroutine.
            if (target != null)
                target.UOnInteractBegin();

            player.IsLooting = true;
            player.Callbacks.OnPickStart.Invoke(target);


            // Starts as INVALID_TARGET, so any jump to finish that assigns nothing still reports a
            // failure.
            RC delayedResult = RC.INVALID_TARGET;
            Coroutine magnetizeCoro = null;

            player.Script.ToggleAnimationLoop("PickUp", true);
            yield return YieldersUtil.WaitForSeconds(BEND_DOWN_TIME);
            //track the item we try to loot (important for caches)
            Item lootedItemInstance = null;
            ItemPrototype lootedItemProto = null;
            int lootedItemCount = 0;

            // The work is split into two try blocks around the yield because C# forbids yield
            // return inside a try that has a catch clause. Failures in the first block jump to
            // finish; failures in the second fall through to it, both with INTERNAL_ERROR.
            try
            {
                //~ refresh target as it can change in some pathological cases (e.g. FILL_CORPSE_WITH_LOOT)
                target = player.World.GetEntity(targetGuid);
                // A storage container that forbids picking out stored items blocks looting the
                // same way a vanished target does.
                if (target == null || (target.Storage != null && !target.Storage.AllowPickingStoredItems()))
                {
                    delayedResult = RC.INVALID_TARGET;
                    goto finish;
                }

                //~ extract the loot
                LootModule lootModule = target.GetModule<LootModule>();
                // The loot module takes priority. A target carrying both modules is looted as a
                // prototype and count, and lootedItemInstance stays null on that path.
                if (lootModule != null)
                {
                    lootedItemProto = lootModule.Loot;
                    lootedItemCount = lootModule.Count;
                }
                else
                {
                    lootedItemInstance = target.GetModule<Item>();
                    lootedItemProto = lootedItemInstance.Prototype;
                    lootedItemCount = lootedItemInstance.Count;
                }

                //~ validate we can loot it
                if (lootedItemProto == null ||
                    lootedItemCount == 0 ||
                    (lootedItemInstance != null && !lootedItemInstance.CanPickup))
                {
                    delayedResult = RC.INVALID_TARGET;
                    goto finish;
                }

                //~ check for empty inventory space
                if (!player.Inventory.HasSpaceFor(lootedItemProto, lootedItemCount))
                {
                    delayedResult = RC.NOT_ENOUGH_INVENTORY_SPACE;
                    goto finish;
                }

                //--
                //we can loot the item

                //Magnetize looted object
                if (lootedItemInstance != null)
                {
                    // An existing item is moved as itself. With CanPickup cleared, a second loot
                    // attempt during the flight fails the validation above.
                    magnetizeCoro = WuMagnetizeLootedObject.Fire_ExistingEntity(lootedItemInstance, player);
                    //void interactions during magnetization
                    lootedItemInstance.CanPickup = false;
                }
                else
                {
                    // For loot-module targets the loot is only a prototype and count, so a fresh
                    // object is magnetized and the target receives the looted event. The module is
                    // then removed unless the target has left the world; after removal the target
                    // no longer passes the loot-module branch of IsLootable.
                    magnetizeCoro = WuMagnetizeLootedObject.Fire_LootModule(target, lootedItemProto, player);
                    target.HandleEvent("_int.looted",player);
                    if (target.World != null) 
                        WuRemoveModule.Fire(target, lootModule);
                    //the looting coroutine is spawned as WU
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                delayedResult = RC.INTERNAL_ERROR;
                goto finish;
            }

            //we wait for the potentially spawned WU
            if (magnetizeCoro != null)
                yield return magnetizeCoro;

            //once the coroutine is executed, we can add it
            try
            {
                // The prototype path creates a new inventory item with lootedItemCount. The
                // instance path adds the existing Item object itself.
                if (lootedItemInstance == null) //not unique item
                {
                    lootedItemInstance = player.AddItem(lootedItemProto, lootedItemCount,
                        InventoryChangeCause.LOOT_MANUAL, true);
                }
                else
                {
                    Item addedItem = player.AddItem(lootedItemInstance,
                        InventoryChangeCause.LOOT_MANUAL, true);
                    // CanPickup is restored only when AddItem returned the very instance that was
                    // looted. Otherwise the looted instance stays unpickable.
                    if (addedItem == lootedItemInstance)
                        lootedItemInstance.CanPickup = true;
                }
                player.Callbacks.OnActiveHotbarSlotChange.Invoke();
                delayedResult = RC.OK;
            }
            catch (Exception ex)
            {
                delayedResult = RC.INTERNAL_ERROR;
                Debug.LogException(ex);
            }

        // Every path ends here, so the issuer gets exactly one DelayedResponse, the pose is
        // lowered and IsLooting is cleared. Failure callbacks fire before the get-up wait; success
        // callbacks fire after it.
        finish:
            DelayedResponse.Fire(player, delayedResult);

            if (delayedResult != RC.OK) player.Callbacks.OnPickInterrupted.Invoke(target);

            player.Script.ToggleAnimationLoop("PickUp", false);
            yield return YieldersUtil.WaitForSeconds(GET_UP_TIME);

            if (delayedResult == RC.OK) player.Callbacks.OnPickEnd.Invoke(target);

            player.IsLooting = false;


            if (target != null)
                target.UOnInteractEnd();
        }

        //Client
        public override void PredictClient(Player player)
        {
            ClientPredictStart(player);
        }

        /// <summary>
        /// Mirrors the start of MasterLootCoro on the issuing client, so the pose shows without
        /// waiting for the server round trip.
        /// </summary>
        private static void ClientPredictStart(Player player)
        {
            player.IsLooting = true;
            player.Script.ToggleAnimationLoop("PickUp", true);
        }

        /// <summary>
        /// Runs as a coroutine so that IsLooting clears only after the get-up wait, in the same
        /// order as the server.
        /// </summary>
        private static void ClientPredictEnd(Player player)
        {
            player.Script.StartCoroutine(ClientPredictEndCoro(player));
        }

        private static System.Collections.IEnumerator ClientPredictEndCoro(Player player)
        {
            player.Script.ToggleAnimationLoop("PickUp", false);
            yield return YieldersUtil.WaitForSeconds(GET_UP_TIME);

            player.IsLooting = false;
        }

        //-- Packet el framework
        public override void Read(UdpPacket d)
        {
            // Fields are read after the base data in the order Write emits them; the two methods
            // must stay in step.
            base.Read(d);
            Entity = d.ReadYuid();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteYuid(Entity);
        }

        /// <summary>
        /// INTERNAL_ERROR is negative and OK stays 0, while the remaining codes count up from 1 in
        /// declaration order. Reordering them changes the int that DelayedResponse writes to the
        /// wire.
        /// </summary>
        public enum RC
        {
            INTERNAL_ERROR = -1,

            OK = 0,
            CANT_ACT,
            INVALID_TARGET,
            NOTHING_TO_LOOT,
            NOT_ENOUGH_INVENTORY_SPACE,
            ILLEGAL_ACTION
        }

        public sealed class Response : CommandResponseBase<Response, CmdLootEntity, RC>
        {
            public override bool UpdateClientState(ClientGameState state)
            {
                // Only a failed immediate response ends the prediction here. On OK the pose stays
                // until DelayedResponse arrives.
                if (Result != RC.OK)
                {
                    ClientPredictEnd(Command.Issuer);
                }

                return base.UpdateClientState(state);
            }
        }


        /// <summary>
        /// Sent as a world update because it arrives only after the coroutine finishes. Filter
        /// limits delivery to the connection of the player who looted.
        /// </summary>
        public sealed class DelayedResponse : WorldUpdate
        {
            private Player _exclusiveTarget;
            public RC Result { get; private set; }

            public static void Fire(Player target, RC result)
            {
                Dispatch(new DelayedResponse {
                    _exclusiveTarget = target,
                    Result = result
                });
            }

            public override bool Filter(ServerToClientConnection connection)
            {
                return connection.Player == _exclusiveTarget;
            }

            public override bool UpdateClientState(ClientGameState state)
            {
                // Filter ensures only the looting player's client receives this, so ending the
                // local player's pose ends the right one.
                if (g.Player != null)
                    ClientPredictEnd(g.Player);

                NotifyLocalListeners(state);
                return false;
            }


            protected override void DoDeserialize(BinaryDeserializer d)
            {
                Result = (RC)d.ReadInt();
            }

            protected override void DoSerialize(BinarySerializer s)
            {
                s.Write((int)Result);
            }
        }
    }
}
