/*
 * Network command that lets a player take copies of a catalog item into their inventory. Fire
 * queues it locally only for items flagged as immutable catalog references, carrying the variant
 * and requested count, and Read and Write move those two fields over UDP. On the master,
 * ExecuteMaster resolves the variant to an item, runs Execute, turns any exception into
 * INTERNAL_ERROR and always sends a Response with the result code.
 */
using System;
using UdpKit;
using UnityEngine;
using ylands.gui;

namespace ylands
{
  internal class CmdClaimCatalogItem : ControlCommandBase<CmdClaimCatalogItem>
  {
    public static void Fire(Item catalogItem, int stackCount)
    {
      if ((catalogItem.Flags & ItemFlags.ImmutableCatalogReference) == ItemFlags.None)
        return;
      IControlCommand.EnqueueLocal((IControlCommand) new CmdClaimCatalogItem()
      {
        ItemVariant = EntityUtility.GetVariantId(catalogItem.Entity),
        StackCount = stackCount
      });
    }

    public EntityVariantId ItemVariant { get; private set; }

    public int StackCount { get; private set; }

    /// <summary>
    /// Returns OK without adding anything when the item is null or not a catalog reference;
    /// newInstance is always left null. A stackable item becomes a single stack and needs one free
    /// slot. A non-stackable item becomes one instance per unit, capped at the free slot count; for
    /// example, 5 requested with 3 free slots gives 3 items, and only the first may take the hot
    /// slot.
    /// </summary>
    public static CmdClaimCatalogItem.RC Execute(Player player, Item item, out Item newInstance, bool forceHotSlot, int stackCount)
    {
      newInstance = (Item) null;
      if (item != null && (item.Flags & ItemFlags.ImmutableCatalogReference) != ItemFlags.None)
      {
        if (!CatalogAccess.HasAccessTo(player, item.Entity))
          return CmdClaimCatalogItem.RC.NO_CATALOG;
        if (item.Prototype.IsStackable)
        {
          if (player.Inventory.FreeSlotCount == 0)
            return CmdClaimCatalogItem.RC.NOT_ENOUGH_INVENTORY_SPACE;
          // For example, 0 requested becomes 1, and 500 requested with a maximum of 99 becomes 99.
          stackCount = Mathf.Clamp(stackCount, 1, item.Prototype.MaxStackCount);
          CmdClaimCatalogItem.AddCatalogItem(player, item, stackCount, forceHotSlot);
        }
        else
        {
          stackCount = Mathf.Min(stackCount, player.Inventory.FreeSlotCount);
          if (stackCount == 0)
            return CmdClaimCatalogItem.RC.NOT_ENOUGH_INVENTORY_SPACE;
          for (int index = 0; index < stackCount; ++index)
            CmdClaimCatalogItem.AddCatalogItem(player, item, 1, forceHotSlot && index == 0);
        }
      }
      return CmdClaimCatalogItem.RC.OK;
    }

    private static void AddCatalogItem(Player player, Item item, int stackCount, bool forceHotSlot)
    {
      // Creates a fresh instance, sets its count, adds it to the player's world, clears its
      // storage and places it in the inventory. The change cause records whether the hot slot may
      // be used.
      Item data = ItemUtils.CreateCatalogItemInstance(item);
      data._count = stackCount;
      data.Object.AddToWorld(player.World, player);
      data.Object._storage = null;
      player.AddItem(data, forceHotSlot ? InventoryChangeCause.FROM_CATALOG : InventoryChangeCause.FROM_CATALOG_NO_HOTSLOT, false);
    }

    public override void ExecuteMaster(Player player)
    {
      CmdClaimCatalogItem.RC rc = CmdClaimCatalogItem.RC.INTERNAL_ERROR;
      try
      {
        Item newInstance;
        // Commands arriving over the network always request the hot slot.
        rc = CmdClaimCatalogItem.Execute(player, g.DB.GetItemVariantInstance(this.ItemVariant), out newInstance, true, this.StackCount);
      }
      catch (Exception ex)
      {
        rc = CmdClaimCatalogItem.RC.INTERNAL_ERROR;
        UnityEngine.Debug.LogError((object) IControlCommand.ComposeExecutionErrorReport((IControlCommand) this, ex));
      }
      CmdClaimCatalogItem.Response.Fire(this, rc);
    }

    public override void Read(UdpPacket d)
    {
      // Fields must be read in the same order Write sends them.
      base.Read(d);
      this.ItemVariant = d.ReadEntityVariantId();
      this.StackCount = d.ReadInt();
    }

    public override void Write(UdpPacket s)
    {
      base.Write(s);
      s.WriteEntityVariantId(this.ItemVariant);
      s.WriteInt(this.StackCount);
    }

    public enum RC
    {
      INTERNAL_ERROR = -1,
      OK = 0,
      NOT_ENOUGH_INVENTORY_SPACE = 1,
      NO_CATALOG = 2,
    }

    public sealed class Response : CommandResponseBase<CmdClaimCatalogItem.Response, CmdClaimCatalogItem, CmdClaimCatalogItem.RC>
    {
    }
  }
}
