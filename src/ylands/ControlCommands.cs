/*
 * Player control commands for dyeing, emotes, equipment, extraction, recharging, hotbar editing,
 * interrupting and inventory moves. A client builds each command through a static Fire helper and
 * queues it with IControlCommand.EnqueueLocal. Write and Read carry the command's fields over a
 * UdpPacket, and each Read must mirror its Write field for field. Most commands' ExecuteMaster
 * validates the request against the player's world. It applies accepted changes through Wu* world
 * updates and ends by firing its Response, usually with a result code. Exceptions are logged with
 * ComposeExecutionErrorReport and, where a code exists, mapped to INTERNAL_ERROR.
 */
using UnityEngine;
using ylands.mp;
using UdpKit;
using System.Collections.Generic;
using ylands.gui;
using System;


namespace ylands
{
    /// <summary>
    /// Recolors a dyeable item with a dye item's color and uses up one unit of the dye. Both items
    /// travel as Yuids and are looked up again in the master's world.
    /// </summary>
    public class CmdDyeObject : ControlCommandBase<CmdDyeObject>
    {
        public enum RC
        {
            OK,
            INVALID_TARGET,
            INTERNAL_ERROR
        }

        public sealed class Response : CommandResponseBase<Response, CmdDyeObject, RC>
        {
        }

        /// <summary>
        /// Uid of the item to recolor; it may no longer resolve when the master runs, so
        /// ExecuteMaster checks for null.
        /// </summary>
        public Yuid Item;
        /// <summary>
        /// Uid of the dye item whose prototype color is applied and whose count drops by one.
        /// </summary>
        public Yuid Dye;

        public static void Fire(Item item, Item dye)
        {
            IControlCommand.EnqueueLocal(new CmdDyeObject { Item = item.Uid, Dye = dye.Uid });
        }

        /// <summary>
        /// An item can be dyed only when its prototype defines color variants.
        /// </summary>
        public static bool IsDyeableItem(Item item)
        {
            return item.Prototype.HasColorVariants;
        }

        public static bool IsDyeItem(Item item)
        {
            return item.Prototype.DyeColor != null;
        }

        /// <summary>
        /// Reads the color without a check, so call it only for items that pass IsDyeItem;
        /// ExecuteMaster checks that first.
        /// </summary>
        public static ETextureColors GetDyeItemColor(Item item)
        {
            return item.Prototype.DyeColor.Value;
        }

        /// <summary>
        /// The validation chain uses &amp;&amp; left to right, so the null checks run before any
        /// Prototype access. The slot index from IsPlayerItem is discarded; only the ownership
        /// result matters. Any failure jumps to end with INVALID_TARGET, and exactly one Response
        /// is fired on every path.
        /// </summary>
        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                var target = player.World.GetItem(Item);
                var dye = player.World.GetItem(Dye);
                int slotIdx;
                // The item and the dye must both be the player's own, in the inventory or worn.
                if (!(target != null && dye != null && IsDyeItem(dye) && IsDyeableItem(target)
                      && ItemUtils.IsPlayerItem(target, player, out slotIdx) && ItemUtils.IsPlayerItem(dye, player, out slotIdx)))
                {
                    rc = RC.INVALID_TARGET;
                    goto end;
                }

                // The color changes first and then the dye count drops by one, so each accepted
                // command uses exactly one unit of dye.
                WuChangeObjectColor.Fire(target, GetDyeItemColor(dye));
                dye.Count--;
                rc = RC.OK;
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

            end:
            Response.Fire(this, rc);
        }

        /// <summary>
        /// Fields are read in the order Write emits them: base data, then Item, then Dye.
        /// </summary>
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            Item = packet.ReadYuid();
            Dye = packet.ReadYuid();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteYuid(Item);
            packet.WriteYuid(Dye);
        }
    }

    #region emote
    /// <summary>
    /// Plays a player emote on the master and predicts it on the client straight away.
    /// </summary>
    public class CmdEmote : ControlCommandBase<CmdEmote>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK,
            CANT_EMOTE_IN_THIS_STATE,
        }

        public sealed class Response : CommandResponseBase<Response, CmdEmote, RC>
        {
            /// <summary>
            /// Runs on the issuing client. A rejection shows the localized "can't do that now"
            /// warning. OK and INTERNAL_ERROR both leave any special mode. An unknown code is
            /// reported as an unhandled case.
            /// </summary>
            public static void RespondLocal(Response response)
            {
                switch (response.Result)
                {
                    case RC.CANT_EMOTE_IN_THIS_STATE:
                        gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.cantDoThatNow", false));
                        break;

                    case RC.INTERNAL_ERROR:
                    case RC.OK:
                        g.DisableSpecialModes();
                        break;

                    default:
                        CDebug.UnhandledCase(response.Result);
                        break;
                }
            }
        }

        public PlayerEmote Emote { get; private set; }

        public CmdEmote() { }

        public static void Fire(PlayerEmote emote)
        {
            IControlCommand.EnqueueLocal(new CmdEmote() { Emote = emote });
        }

        public override void ExecuteMaster(Player player)
        {
            var rc = RC.OK;
            try
            {
                // Only dance emotes need the player to be able to move; every other emote plays in
                // any state.
                if (Emote.IsDance() && !player.CanMove)
                {
                    rc = RC.CANT_EMOTE_IN_THIS_STATE;
                }
                else
                {
                    player.Script.Animations.PlayEmote(Emote);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this, rc);
        }

        /// <summary>
        /// Plays the emote locally without waiting for the master, and without the CanMove check
        /// that ExecuteMaster makes.
        /// </summary>
        public override void PredictClient(Player player)
        {
            player.Script.Animations.PlayEmote(Emote);
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // The emote travels as an int and is cast back to PlayerEmote; it must match the int
            // written in Write.
            Emote = (PlayerEmote)packet.ReadInt();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteInt((int)Emote);
        }
    }

    #endregion

    /// <summary>
    /// Equips an item into a slot, or empties the slot when the reference is empty, and moves any
    /// previously equipped item into the inventory.
    /// </summary>
    public sealed class CmdEquip : ControlCommandBase<CmdEquip>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK,
            ALREADY_EQUIPPED,
            NOT_ENOUGH_INVENTORY_SPACE,
            BAD_SLOT,
            LOCKED_SLOT,
            BROKEN_ITEM,
        }

        public sealed class Response : CommandResponseBase<Response, CmdEquip, RC>
        {
        }

        /// <summary>
        /// Either YItemReference.Empty, meaning unequip, a reference to an inventory item, or a
        /// reference flagged zentaVioCatalogEntry, which is instantiated fresh on equip.
        /// </summary>
        public YItemReference ItemRef { get; private set; }
        public EquipmentSlot Slot { get; private set; }

        public CmdEquip() { }

        public static void Fire(Item item, EquipmentSlot slot)
        {
            IControlCommand.EnqueueLocal(new CmdEquip() { ItemRef = new YItemReference(item), Slot = slot });
        }

        /// <summary>
        /// Unequips by sending an empty reference; Execute resolves it to a null item.
        /// </summary>
        public static void Fire_Unequip(EquipmentSlot slot)
        {
            IControlCommand.EnqueueLocal(new CmdEquip() { ItemRef = YItemReference.Empty, Slot = slot });
        }

        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportEquip_PreExecute(this);
        }

        /// <summary>
        /// The checks run in a fixed order: locked slot, same item, broken item, wrong slot,
        /// catalog access, inventory position, then free space. Nothing is changed until every
        /// check passes, so a rejected request leaves the player untouched.
        /// </summary>
        private RC Execute(Player player)
        {
            if (player.EquipSlotLocked((int)Slot))
            {
                return RC.LOCKED_SLOT;
            }

            Item item = ItemRef.IsEmpty ? null : ItemRef.GetYItem(player.World);
            Item equippedItem = player.GetEquippedItem(Slot);

            // This also catches both being null, so unequipping an already empty slot returns
            // ALREADY_EQUIPPED.
            if (ReferenceEquals(item, equippedItem))
            {
                return RC.ALREADY_EQUIPPED;
            }

            if (item != null)
            {
                if (item.IsBroken)
                {
                    return RC.BROKEN_ITEM;
                }

                if (item.Prototype.EquipSlot != Slot)
                {
                    return RC.BAD_SLOT;
                }
            }

            if (item != null)
            {
                if (ItemRef.zentaVioCatalogEntry && !CatalogAccess.HasAccessTo(player, item.Entity))
                {
                    return RC.INTERNAL_ERROR;
                }
            }

            // For a real item this finds the slot holding it. For unequip or a catalog entry it
            // looks up null, meaning an empty slot. The same index later receives the previously
            // equipped item.
            var invSlot = player.Inventory.IndexOf(ItemRef.zentaVioCatalogEntry ? null : item);
            if (item != null)
            {
                // A real item that is not in the player's inventory cannot be equipped from here.
                if (!ItemRef.zentaVioCatalogEntry && invSlot < 0)
                {
                    return RC.INTERNAL_ERROR;
                }
            }

            // The old item needs somewhere to go. If the new item came from no inventory slot and
            // there is no empty slot, equipping is refused.
            if (equippedItem != null && invSlot < 0)
            {
                return RC.NOT_ENOUGH_INVENTORY_SPACE;
            }

            if (item != null)
            {
                // A catalog entry is not taken out of the inventory; a new instance is created and
                // added to the world for the player instead.
                if (ItemRef.zentaVioCatalogEntry)
                {
                    item = ItemUtils.CreateCatalogItemInstance(item);
                    item.Object.AddToWorld(player.World, player);
                }
                else
                {
                    WuInventoryRemove.Fire(player, invSlot, InventoryChangeCause.EQUIP_CHANGE);
                }

            }

            // The equipment slot is changed before the old item is added back. Example: equipping
            // a sword from slot 3 while wearing an axe removes the sword from slot 3, equips it,
            // then puts the axe into slot 3.
            WuEquipmentChange.Fire(player, Slot, item);
            if (equippedItem != null)
            {
                WuInventoryAdd.Fire(player, equippedItem, invSlot, InventoryChangeCause.EQUIP_CHANGE);
            }

            return RC.OK;
        }

        public override void ExecuteMaster(Player player)
        {
            RC rc;
            try
            {
                rc = Execute(player);
            }
            catch (Exception e)
            {
                rc = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this, rc);
        }

        /// <summary>
        /// Slot is read before ItemRef, the same order Write uses.
        /// </summary>
        public override void Read(UdpPacket d)
        {
            base.Read(d);
            Slot = (EquipmentSlot)d.ReadInt();
            ItemRef = d.ReadItemReference();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteInt((int)Slot);
            s.WriteItemReference(ItemRef);
        }
    }

    #region extraction
    /// <summary>
    /// Harvest command whose yield is the extractable ingredients of the recipe that produces the
    /// item. The HarvestCommandBase flow calls GetResultingItems and reports through FireResponse.
    /// </summary>
    public class CmdExtractItemIngredients : HarvestCommandBase<CmdExtractItemIngredients>
    {
        public sealed class Response : CommandResponseBase<Response, CmdExtractItemIngredients, RC_HarvestItem>
        {
        }

        public CmdExtractItemIngredients() { }

        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportExtractItem_PreExecute(this);
        }

        protected override IEnumerable<ItemCountPair> GetResultingItems(Item item)
        {
            return GetExtractedItems(item.Prototype);
        }

        /// <summary>
        /// Returns a new list filled by the overload below; it is empty when no recipe produces the
        /// prototype.
        /// </summary>
        public static IEnumerable<ItemCountPair> GetExtractedItems(ItemPrototype item)
        {
            var prodList = new List<ItemCountPair>();
            GetExtractedItems(item, prodList);
            return prodList;
        }

        /// <summary>
        /// Appends to pairList without clearing it. Only the first recipe in g.DB.Recipes whose
        /// product is this prototype is used; the break stops the scan after it. From that recipe,
        /// only ingredients marked Extractable that are item prototypes are added, each with its
        /// recipe count.
        /// </summary>
        public static void GetExtractedItems(ItemPrototype item, List<ItemCountPair> pairList)
        {
            foreach (var recipe in g.DB.Recipes)
            {
                if (recipe.ItemProduct.Item == item)
                {
                    foreach (var ing in recipe.Ingredients)
                    {
                        if (ing.Extractable &&
                            ing.Type == Recipe.IngredientType.ITEM_PROTOTYPE)
                        {
                            pairList.Add(new ItemCountPair { Item = ing.Item, Count = ing.Count });
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Connects the shared harvest flow to this command's own Response type.
        /// </summary>
        protected override void FireResponse(RC_HarvestItem rc)
        {
            Response.Fire(this, rc);
        }
    }
#endregion

    #region recharge

    /// <summary>
    /// Carries the uids of a rechargeable entity and an optional recharger over the network.
    /// </summary>
    public class CmdFullRecharge : ControlCommandBase<CmdFullRecharge>
    {
        public Yuid Rechargeable { get; private set; }

        public Yuid Recharger { get; private set; }


        public CmdFullRecharge() { }

        /// <summary>
        /// With no recharger given, Recharger is sent as Yuid.Empty.
        /// </summary>
        public static void Fire(RechargeableModule rechargeable, RechargerModule recharger = null)
        {
            IControlCommand.EnqueueLocal(new CmdFullRecharge() { Rechargeable = rechargeable.Entity.Uid, Recharger = recharger == null ? Yuid.Empty : recharger.Entity.Uid });
        }


        public override void Read(UdpPacket d)
        {
            base.Read(d);
            Rechargeable = d.ReadYuid();
            Recharger = d.ReadYuid();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteYuid(Rechargeable);
            s.WriteYuid(Recharger);
        }
    }
    #endregion

    /// <summary>
    /// Sets which hotbar slot is active; index -1 means an empty hand.
    /// </summary>
    public sealed class CmdHotbarActivate : ControlCommandBase<CmdHotbarActivate>
    {
        public sealed class Response : EmptyResponseBase<Response, CmdHotbarActivate>
        {
        }

        public CmdHotbarActivate() { }

        public static void Fire_Slot(int hotbarIndex)
        {
            IControlCommand.EnqueueLocal(new CmdHotbarActivate { ActivationIndex = hotbarIndex });
        }

        public static void Fire_EmptyHand()
        {
            IControlCommand.EnqueueLocal(new CmdHotbarActivate { ActivationIndex = -1 });
        }

        public int ActivationIndex { get; private set; }

        /// <summary>
        /// Invalid requests are corrected rather than rejected, and the Response is always fired,
        /// without a result code.
        /// </summary>
        public override void ExecuteMaster(Player player)
        {
            try
            {
                // Valid values run from -1 to HOTBAR_SLOT_COUNT - 1. For example, an index equal
                // to HOTBAR_SLOT_COUNT becomes -1.
                if (ActivationIndex < -1 || ActivationIndex >= Player.HOTBAR_SLOT_COUNT)
                {
                    Debug.LogError("Attempting to activate invalid hotbar index " + ActivationIndex);
                    ActivationIndex = -1;
                }

                // While the hotbar index is fixed, a warning is shown and the command falls back
                // to -1, but the index change is still fired.
                if (player.HotbarIndexFixed)
                {
                    gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.fixedHotbarIndex", false));
                    ActivationIndex = -1;
                }

                WuHotbarActiveIndexChange.Fire(player, ActivationIndex);
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            ActivationIndex = d.ReadInt();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteInt(ActivationIndex);
        }
    }

    /// <summary>
    /// Puts content into a hotbar slot and can optionally remove duplicates elsewhere and activate
    /// the slot. Immutable catalog items are first resolved into the item the slot should actually
    /// hold.
    /// </summary>
    public sealed class CmdHotbarSet : ControlCommandBase<CmdHotbarSet>
    {
        /// <summary>
        /// Packed into one byte on the wire; the two bits combine, so a value of 3 means both.
        /// </summary>
        [Flags]
        public enum Modifiers : byte
        {
            NONE = 0,
            REMOVE_DUPLICATES = 1,
            ACTIVATE = 2,
        }

        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK,
            NO_CATALOG,
            NOT_ENOUGH_INVENTORY_SPACE,
            HAS_FIXED_INDEX,
        }

        public sealed class Response : CommandResponseBase<Response, CmdHotbarSet, RC>
        {
        }

        public CmdHotbarSet() { }

        public override void OnBeforeLocalProcessing()
        {
            Analytics.ReportSetHotbarSlot_PreExecute(this);
        }

        /// <summary>
        /// The two booleans are packed into Flags. For example, bRemoveDuplicate true with
        /// bActivate false gives 1.
        /// </summary>
        public static void Fire(HotbarSlotData data, int index, bool bRemoveDuplicate, bool bActivate = false)
        {
            IControlCommand.EnqueueLocal(new CmdHotbarSet()
            {
                Data = data,
                Index = index,
                Flags = (Modifiers)((byte)(bRemoveDuplicate ? Modifiers.REMOVE_DUPLICATES : 0) |
                                    (byte)(bActivate ? Modifiers.ACTIVATE : 0))
            });
        }

        public HotbarSlotData Data { get; private set; }
        public int Index { get; private set; }
        public Modifiers Flags { get; private set; }

        public bool bRemoveDuplicate => (Flags & Modifiers.REMOVE_DUPLICATES) != 0;
        public bool bActivate => (Flags & Modifiers.ACTIVATE) != 0;

        /// <returns>If the hotbar slot was modified by the command (rejected because item already exists etc.)</returns>
        public static bool Apply(Player player, HotbarSlotData data, int index, bool bRemoveDuplicate)
        {
            // Out-of-range indexes are logged and leave every slot unchanged.
            if (index < 0 || index >= Player.HOTBAR_SLOT_COUNT)
            {
                Debug.LogError("invalid hotbar slot index");
                return false;
            }

            // Clears every other slot holding equivalent content, so the content ends up only at
            // index.
            if (bRemoveDuplicate)
            {
                for (var i = 0; i < Player.HOTBAR_SLOT_COUNT; i++)
                {
                    if (i != index && data.HoldEquivalentContent(player._hotbarSlots[i]))
                    {
                        WuHotbarSlotChange.Fire(player, new HotbarSlotData(), i);
                    }
                }
            }

            // The slot is only updated when its content actually differs. The purge of inactive
            // mutable catalog instances runs in both branches.
            if (!data.HoldEquivalentContent(player._hotbarSlots[index]))
            {
                WuHotbarSlotChange.Fire(player, data, index);
                player._PurgeInactiveMutableCatalogInstances(); // last active mutable can be destroyed now 
                return true;
            }
            else
            {
                player._PurgeInactiveMutableCatalogInstances(); // last active mutable can be destroyed now 
                return false;
            }
        }

        /// <summary>
        /// Checks catalog access for catalog-backed content types, then whether the active item may
        /// be swapped, then resolves immutable catalog items. Each rejection jumps to end, so Apply
        /// runs only for accepted requests.
        /// </summary>
        public override void ExecuteMaster(Player player)
        {
            RC rc = RC.OK;
            try
            {
                switch (Data.Type)
                {
                    case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                        if (!CatalogAccess.HasAccessTo(player, Data.Link.Prototype))
                        {
                            rc = RC.NO_CATALOG;
                            goto end;
                        }
                        break;

                    case HotbarSlotContentType.CUBE_ANIMAL:
                    case HotbarSlotContentType.CUBE_ENTITY:
                    case HotbarSlotContentType.CUBE_VEHICLE:
                        if (!CatalogAccess.HasAccessTo(player, Data.Entity))
                        {
                            rc = RC.NO_CATALOG;
                            goto end;
                        }
                        break;

                    default: break;
                }

                if (!player.CanSwapActiveItem)
                {
                    rc = RC.HAS_FIXED_INDEX;
                    goto end;
                }

                // compute target of hotbar slot for catalog items
                if (Data.Type == HotbarSlotContentType.ITEM)
                {
                    var item = Data.Item;
                    if ((item.Flags & ItemFlags.ImmutableCatalogReference) != 0)
                    {
                        if (!CatalogAccess.HasAccessTo(player, item.Entity))
                        {
                            rc = RC.NO_CATALOG;
                            goto end;
                        }

                        Item hotbarItem = null;
                        // Default keeps the immutable catalog item itself. CachedMutableInstance
                        // uses a per-player mutable copy. CreateRealInstance claims a real item,
                        // passing the prototype's MaxStackCount, and maps the claim's failure
                        // codes onto this command's codes.
                        switch (item.Prototype.CatalogHotbarInteraction)
                        {
                            case ItemCatalogHotbarInteraction.Default:
                                hotbarItem = item; // immutable, can reference directly
                                break;

                            case ItemCatalogHotbarInteraction.CachedMutableInstance:
                                hotbarItem = player.GetOrCreateMutableInstance(item);
                                break;

                            case ItemCatalogHotbarInteraction.CreateRealInstance:
                                var claimRC = CmdClaimCatalogItem.Execute(player, item, out hotbarItem, false, item.Prototype.MaxStackCount);
                                switch (claimRC)
                                {
                                    case CmdClaimCatalogItem.RC.OK: break;
                                    case CmdClaimCatalogItem.RC.INTERNAL_ERROR:
                                        rc = RC.INTERNAL_ERROR;
                                        goto end;
                                    case CmdClaimCatalogItem.RC.NO_CATALOG:
                                        rc = RC.NO_CATALOG;
                                        goto end;
                                    case CmdClaimCatalogItem.RC.NOT_ENOUGH_INVENTORY_SPACE:
                                        rc = RC.NOT_ENOUGH_INVENTORY_SPACE;
                                        goto end;
                                    default:
                                        CDebug.UnhandledCase(claimRC);
                                        break;
                                }
                                break;

                            default:
                                CDebug.UnhandledCase(item.Prototype.CatalogHotbarInteraction);
                                break;
                        }

                        // Data is replaced so that Apply stores the resolved item, not the catalog
                        // reference.
                        Data = new HotbarSlotData(hotbarItem);
                    }
                }

                // The result of Apply is ignored, so activation fires even when the slot already
                // held the same content.
                Apply(player, Data, Index, bRemoveDuplicate);
                if (bActivate)
                {
                    WuHotbarActiveIndexChange.Fire(player, Index);
                }
            }
            catch (Exception e)
            {
                rc = RC.INTERNAL_ERROR;
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            end:
            Response.Fire(this, rc);
        }

        /// <summary>
        /// Flags, Index, Data: Read must consume them in this order.
        /// </summary>
        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteByte((byte) Flags);
            s.WriteInt(Index);
            s.WriteHotbarSlot(Data);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            Flags = (Modifiers)d.ReadByte();
            Index = d.ReadInt();
            // The slot data is rebuilt against g.World, so any item it refers to is resolved in
            // the receiving side's world.
            Data = d.ReadHotbarSlot(g.World);
        }
    }

    /// <summary>
    /// Swaps the contents of two hotbar slots. Out-of-range indexes or equal contents change
    /// nothing, but a Response is still fired.
    /// </summary>
    class CmdHotbarSwap : ControlCommandBase<CmdHotbarSwap>
    {
        public sealed class Response : EmptyResponseBase<Response, CmdHotbarSwap>
        {
        }

        public CmdHotbarSwap() { }

        public static void Fire(int lhs, int rhs)
        {
            IControlCommand.EnqueueLocal(new CmdHotbarSwap { First = lhs, Second = rhs });
        }

        public int First { get; private set; }
        public int Second { get; private set; }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                if (First >= 0 && First < Player.HOTBAR_SLOT_COUNT && Second >= 0 && Second < Player.HOTBAR_SLOT_COUNT)
                {
                    if (!player._hotbarSlots[First].Equals(player._hotbarSlots[Second]))
                    {
                        // Both values are read before either update fires, so the second update
                        // still writes the original First content.
                        var firstSlot = player._hotbarSlots[First];
                        var secondSlot = player._hotbarSlots[Second];

                        WuHotbarSlotChange.Fire(player, secondSlot, First);
                        WuHotbarSlotChange.Fire(player, firstSlot, Second);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteInt(First);
            s.WriteInt(Second);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            First = d.ReadInt();
            Second = d.ReadInt();
        }
    }

    /// <summary>
    /// Stops the player's current action, or lowers a ranged weapon being prepared. It runs both as
    /// a client prediction and on the master.
    /// </summary>
    public class CmdInterrupt : EmptyControlCommandBase<CmdInterrupt>
    {
        public sealed class Response : EmptyResponseBase<Response, CmdInterrupt>
        {
        }

        public CmdInterrupt()
        {
        }

        /// <summary>
        /// An ongoing action takes priority over ranged weapon preparation. Only the master
        /// broadcasts the interruption to other clients.
        /// </summary>
        public static void Execute(Player player)
        {
            if (player.IsActing)
            {
                InterruptAction(player);
                if (g.IsMaster)
                {
                    WuInterruptProxyAction.Fire(player);
                }
            }
            else if (player.PreparingRanged && player.ActiveRangedWeapon != null)
            {
                player.RestRangedWeapon(true);
            }
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Execute(player);
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

            Response.Fire(this);
        }

        public override void PredictClient(Player player)
        {
            Execute(player);
        }

        private static void InterruptAction(Player player)
        {
            if (player.ExecutingAction != null)
            {
                CmdActBase.InterruptAction(player.ExecutingAction);
            }
        }

        /// <summary>
        /// Tells other clients to stop their copy of the player's action. Filter skips the local
        /// connection and the interrupting player's own connection, which already predicted the
        /// interrupt.
        /// </summary>
        class WuInterruptProxyAction : EntityScopedWorldUpdateBase
        {
            public static void Fire(Player player)
            {
                WorldUpdate.Dispatch(new WuInterruptProxyAction { _entityId = player.Uid });
            }

            public override bool Filter(ServerToClientConnection connection)
            {
                return !connection.IsLocal && connection.Player.Uid != _entityId;
            }

            public override bool UpdateClientState(ClientGameState state)
            {
                // Nothing happens if the entity no longer exists or is not a Player.
                if (g.World.GetEntity(_entityId) is Player player)
                {
                    InterruptAction(player);
                }

                return false;
            }
        }
    }

    #region InventorySwap

    /// <summary>
    /// Moves a stack between two inventory slots. Depending on the contents it splits into an empty
    /// slot, merges into a stack of the same prototype, or swaps the slots.
    /// </summary>
    class CmdInventorySwap : ControlCommandBase<CmdInventorySwap>
    {
        /// <summary>
        /// Sentinel meaning "move the whole stack"; any value of zero or below has the same effect.
        /// </summary>
        public const int kMoveAllSlot1Stacks = -1;

        private class Response : EmptyResponseBase<Response, CmdInventorySwap>
        {
        }

        public int Slot1;
        public int Slot2;
        /// <summary>
        /// How many units to move out of Slot1; it is normalized on the master.
        /// </summary>
        public int MovedSlot1Stacks;

        public CmdInventorySwap() { }

        public static void Fire(int slot1, int slot2, int movedSlot1Stacks = kMoveAllSlot1Stacks)
        {
            IControlCommand.EnqueueLocal(new CmdInventorySwap { Slot1 = slot1, Slot2 = slot2, MovedSlot1Stacks = movedSlot1Stacks });
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                var modSize = player.Inventory.Slots.Length;
                // Out-of-range slots make the command do nothing, though a Response is still sent.
                if (Slot1 < 0 || Slot1 >= modSize) { goto end; }
                if (Slot2 < 0 || Slot2 >= modSize) { goto end; }

                var item1 = player.Inventory.Slots[Slot1];
                var item2 = player.Inventory.Slots[Slot2];

                // An empty Slot1 changes nothing, even if Slot2 holds an item.
                if (item1 != null)
                {
                    if (MovedSlot1Stacks <= 0)
                    {
                        MovedSlot1Stacks = item1.Count;
                    }

                    // Keeps the amount between 1 and the stack size. For example, asking for 50
                    // from a stack of 10 moves 10.
                    MovedSlot1Stacks = Mathf.Clamp(MovedSlot1Stacks, 1, item1.Count); // basic sanity check

                    if (item2 == null)
                    {
                        // A partial move into an empty slot creates a new entity of the same
                        // variant holding the moved amount and reduces the source stack. A full
                        // move falls through to the plain swap.
                        if (MovedSlot1Stacks < item1.Count) // split stacks
                        {
                            var variant = EntityUtility.GetVariantDescriptor(item1.Entity);
                            var newItem = EntityUtility.CreateVariant(item1.Entity.Prototype, variant, Vector3.zero, Quaternion.identity).GetModule<Item>();
                            newItem._count = MovedSlot1Stacks;

                            item1.SetCount(item1.Count - MovedSlot1Stacks, ItemCountChangeCause.ContainerManagement);
                            newItem.Entity.AddToWorld(item1.World, item1.Entity.Storage);
                            WuInventoryAdd.Fire(player, newItem, Slot2, InventoryChangeCause.INVENTORY_MANAGEMENT);
                            goto end;
                        }
                    }
                    else if (ReferenceEquals(item1.Prototype, item2.Prototype))
                    {
                        // Merging is limited by free space. Example: max stack 20, Slot2 holds 15,
                        // moving 10 moves 5 and leaves the rest in Slot1. A full target changes
                        // nothing and does not swap.
                        var freeStackSpace = item2.Prototype.MaxStackCount - item2.Count;
                        if (freeStackSpace > 0)
                        {
                            int stacksToEqualize = Math.Min(MovedSlot1Stacks, freeStackSpace);

                            item2.SetCount(item2.Count + stacksToEqualize, ItemCountChangeCause.ContainerManagement);
                            // When the whole source stack was absorbed, hotbar slots pointing to
                            // it are redirected to the target stack before the source is removed
                            // from the inventory and the world.
                            if (stacksToEqualize == item1.Count)
                            {
                                for (var i = 0; i < Player.HOTBAR_SLOT_COUNT; ++i)
                                {
                                    if (player._hotbarSlots[i].Data == item1)
                                    {
                                        WuHotbarSlotChange.Fire(player, new HotbarSlotData(item2), i);
                                    }
                                }

                                WuInventoryRemove.Fire(player, Slot1, InventoryChangeCause.INVENTORY_MANAGEMENT);
                                item1.Entity.RemoveFromWorld();
                            }
                            else
                            {
                                item1.SetCount(item1.Count - stacksToEqualize, ItemCountChangeCause.ContainerManagement);
                            }
                        }

                        goto end;
                    }

                    // Reached for different prototypes, or for a full-stack move into an empty
                    // slot.
                    WuInventorySwap.Fire(player, Slot1, Slot2);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
            }

        end:
            Response.Fire(this);
        }

        /// <summary>
        /// Slot1, Slot2 and MovedSlot1Stacks are read in the order Write emits them.
        /// </summary>
        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            Slot1 = packet.ReadInt();
            Slot2 = packet.ReadInt();
            MovedSlot1Stacks = packet.ReadInt();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WriteInt(Slot1);
            packet.WriteInt(Slot2);
            packet.WriteInt(MovedSlot1Stacks);
        }
    }
    #endregion
}
