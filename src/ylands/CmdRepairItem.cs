/*
 * Network command that repairs one of a player's items by using up one repair kit from their
 * inventory. ExecuteMaster checks the target, collects kits into a shared static scratch list,
 * picks a kit, takes one from its stack and raises the item's HP, clamped to its maximum. It then
 * sends a Response with the result code and new HP. On the client the Response shows a warning for
 * failures and, on OK, writes the HP onto the local copy of the item.
 */
using System;
using System.Collections.Generic;
using UdpKit;
using UnityEngine;
using ylands.gui;
using ylands.persistence;

namespace ylands
{
  public class CmdRepairItem : ControlCommandBase<CmdRepairItem>
  {
    public Yuid ItemId;
    /// <summary>
    /// Sort key: how much HP the kit repairs.
    /// </summary>
    private static Func<Tuple<Item, int>, int> _sortByAmountRepaired = (Func<Tuple<Item, int>, int>) (tuple => tuple._2);
    /// <summary>
    /// Shared by every execution and cleared at the start of each one.
    /// </summary>
    private static List<Tuple<Item, int>> _availableRepairKitsScratch = new List<Tuple<Item, int>>();

    public static void Fire(Item item)
    {
      IControlCommand.EnqueueLocal((IControlCommand) new CmdRepairItem()
      {
        ItemId = item.Uid
      });
    }

    /// <summary>
    /// A target must be breakable, below maximum durability and not itself a repair kit.
    /// </summary>
    public static bool IsValidRepairTarget(Item item)
    {
      return item != null && item.Prototype.CanBreak && ((double) item.Durability != item.Prototype.MaxDurability && item.Entity.Prototype.GetFacet<ItemRepairKitFacet>() == null);
    }

    public override void ExecuteMaster(Player player)
    {
      CmdRepairItem.RC rc = CmdRepairItem.RC.INTERNAL_ERROR;
      float newHp = 0.0f;
      try
      {
        Item item = g.World.GetItem(this.ItemId);
        if (!CmdRepairItem.IsValidRepairTarget(item))
        {
          rc = CmdRepairItem.RC.INVALID_TARGET;
        }
        else
        {
          int slotIdx;
          // The item must belong to the requesting player.
          if (!ItemUtils.IsPlayerItem(item, player, out slotIdx))
          {
            rc = CmdRepairItem.RC.INVALID_TARGET;
          }
          else
          {
            CmdRepairItem._availableRepairKitsScratch.Clear();
            // Each non-empty slot holding a repair kit is added once, whatever its stack count.
            for (int index = 0; index < player.Inventory.Slots.Length; ++index)
            {
              Item slot = player.Inventory.Slots[index];
              if (slot != null)
              {
                ItemRepairKitFacet facet = slot.Entity.Prototype.GetFacet<ItemRepairKitFacet>();
                if (facet != null)
                  CmdRepairItem._availableRepairKitsScratch.Add(Tuple.Create<Item, int>(slot, facet.AmountRepaired));
              }
            }
            if (CmdRepairItem._availableRepairKitsScratch.Count == 0)
            {
              rc = CmdRepairItem.RC.NO_REPAIR_KITS;
            }
            else
            {
              // Kits are sorted by repair amount in ascending order, and the largest is the
              // default. The scan stops at the first kit repairing more than the missing HP and
              // takes the one before it. With kits of 10, 25 and 50 and 30 HP missing, it picks
              // 25; with 60 missing it picks 50; with 5 missing it picks 10. A single kit is
              // always chosen.
              int missingHp = item.Entity.MaxHP - item.Entity.HP;
              CmdRepairItem._availableRepairKitsScratch.SortBy<Tuple<Item, int>, int>(CmdRepairItem._sortByAmountRepaired);
              Tuple<Item, int> tuple = CmdRepairItem._availableRepairKitsScratch[CmdRepairItem._availableRepairKitsScratch.Count - 1];
              for (int index = 1; index < CmdRepairItem._availableRepairKitsScratch.Count; ++index)
              {
                if (CmdRepairItem._availableRepairKitsScratch[index]._2 > missingHp)
                {
                  tuple = CmdRepairItem._availableRepairKitsScratch[index - 1];
                  break;
                }
              }
              // Uses up one kit from the chosen stack.
              --tuple._1.Count;
              float hp = item.Entity.HP;
              float repairedHp = hp + (float) tuple._2;
              float maxHp = (float) item.Entity.MaxHP;
              // For example, 90 HP out of 100 plus a 25-point kit gives 100.
              newHp = Mathf.Clamp(repairedHp, 0.0f, maxHp);
              // Property 0 holds HP here, matching what the client writes in UpdateClientState.
              item.Entity._SetProperty(0, newHp);
              Entity.FlushPropertyChanges(item.Entity);
              // When the item had 0 HP and is held in the active hotbar slot, a slot change is
              // sent again for that slot.
              if ((double) hp == 0.0 && (object) item == player.GetActiveHotbarSlot().Data)
                WuHotbarSlotChange.Fire(player, player.GetActiveHotbarSlot(), player.GetActiveHotbarSlotIndex());
              rc = CmdRepairItem.RC.OK;
            }
          }
        }
      }
      catch (Exception ex)
      {
        rc = CmdRepairItem.RC.INTERNAL_ERROR;
        Debug.LogError((object) IControlCommand.ComposeExecutionErrorReport((IControlCommand) this, ex));
      }
      // Sent for every outcome; newHp stays 0 unless a repair happened.
      CmdRepairItem.Response.Fire(this, rc, newHp);
    }

    public override void Read(UdpPacket packet)
    {
      base.Read(packet);
      this.ItemId = packet.ReadYuid();
    }

    public override void Write(UdpPacket packet)
    {
      base.Write(packet);
      packet.WriteYuid(this.ItemId);
    }

    public enum RC
    {
      INTERNAL_ERROR = -1,
      OK = 0,
      INVALID_TARGET = 1,
      NO_REPAIR_KITS = 2,
    }

    public sealed class Response : CommandResponseBase<CmdRepairItem.Response, CmdRepairItem, CmdRepairItem.RC>
    {
      public float HP;

      protected override void DoDeserialize(BinaryDeserializer s)
      {
        base.DoDeserialize(s);
        // HP follows the base fields, in the same order DoSerialize writes them.
        this.HP = s.ReadFloat();
      }

      protected override void DoSerialize(BinarySerializer s)
      {
        base.DoSerialize(s);
        s.Write(this.HP);
      }

      public static void RespondLocal(CmdRepairItem.Response response)
      {
        // OK shows nothing, each failure shows its localized warning, and any other value is
        // reported as unhandled.
        switch (response.Result)
        {
          case CmdRepairItem.RC.INVALID_TARGET:
            global::ylands.gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.messages.cantRepairThis", false));
            break;
          case CmdRepairItem.RC.NO_REPAIR_KITS:
            global::ylands.gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.messages.noRepairKits", false));
            break;
          case CmdRepairItem.RC.INTERNAL_ERROR:
            global::ylands.gui.g.ShowWarning(g.LangManager.GetTextValue("general.messages.failed", false));
            break;
          case CmdRepairItem.RC.OK:
            break;
          default:
            CDebug.UnhandledCase((object) response.Result);
            break;
        }
      }

      public override bool UpdateClientState(ClientGameState state)
      {
        // Only a successful result writes the HP carried in the response onto the client copy; the
        // response is paired with its command first, which names the item.
        if (this.Result == CmdRepairItem.RC.OK && this.PairWithSourceCommand(g.LocalState))
        {
          Item item = g.World.GetItem(this.Command.ItemId);
          if (item != null)
            item.Entity._SetProperty(0, this.HP);
        }
        return base.UpdateClientState(state);
      }

      public static void Fire(CmdRepairItem command, CmdRepairItem.RC rc, float hp)
      {
        // The response is tied to its command, filled in and dispatched as a world update.
        CmdRepairItem.Response response = CommandResponseBase<CmdRepairItem.Response, CmdRepairItem>.Create(command);
        response.Result = rc;
        response.HP = hp;
        WorldUpdate.Dispatch((WorldUpdate) response);
      }
    }
  }
}
