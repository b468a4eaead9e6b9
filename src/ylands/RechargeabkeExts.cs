/*
 * Adds player helpers for held tools. HoldsRechargeable returns the active item's
 * RechargeableModule, or null when there is no item or the item has no such module. HoldingTool
 * sets the "HoldingTool" animator flag. For a rechargeable tool it also sets "ToolType" and binds
 * the charge indicator to the object in the first visual slot.
 */
using UnityEngine;

namespace ylands
{
    public static class RechargeabkeExts
    {
        public static RechargeableModule HoldsRechargeable(this Player player)
        {
            return player.ActiveItem == null ? null : player.ActiveItem.Entity.GetModule<RechargeableModule>();
        }

        public static void HoldingTool(this Player player)
        {
            var rchargeable = player.HoldsRechargeable();
            player.Script.Animations.SetBoolParam("HoldingTool", rchargeable != null);
            if(rchargeable != null)
            {
                player.Script.Animations.SetIntParam("ToolType", (int)rchargeable.Facet.Type);
                GameObject activeSlot = player.Script.Visuals.GetVisualSlotObject(VisualSlot._BEGIN); 
                rchargeable.InitChargeIndicatior(activeSlot);
            }
        }
    }
}
