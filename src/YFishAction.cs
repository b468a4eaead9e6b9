/*
 * Fishing action: CanPerform requires the player to face water, otherwise it returns
 * EcWrongOrientation and the local player gets a warning. When performed, one fish item is dropped
 * at the player's position with probability 0.6, or a no-catch warning appears.
 */
using System;
using ylands;
using ylands.gui;
using UnityEngine;

public class YFishAction : YAction {
    
    const float PROBABILITY_TO_CATCH_FISH = 0.6f;
    const int fishid = 3199;
    
    public YFishAction () {}

    public override ActionTargetFlags AllowedTargets {
        get {
            return ActionTargetFlags.UNSPECIFIED;
        }
    }

    /// <summary>
    /// Loaded on the first catch and then shared by all instances.
    /// </summary>
    static ItemPrototype FishProto;
    
    public const int EcWrongOrientation = 1;
    
    public override void ChangeWorldState (ActionExecution ae) {
        // Random.value lies in 0..1, so values below 0.6 catch a fish.
        if (UnityEngine.Random.value < PROBABILITY_TO_CATCH_FISH)
        {
             if (FishProto == null)
                FishProto = ylands.g.DB.GetItem(new AssetID(fishid));

            ItemUtils.SpawnItemDropSnapped(FishProto, 1, ae.Player.Position, 1f, ae.Player.EulerAngles.y, 0f);
        
        }
        else
        {
            ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.messages.noFishCaught"));
        }
    }
    
    public override int CanPerform(Player player, ActionTarget target) {
        Transform vTr = player.Transform;
        if (WaterUtil.IsFacingWater (player.World.Engine, vTr.position, vTr.forward, 1.5f, 2, 10))
            return 0;
        
        // The literal 1 matches EcWrongOrientation, which OnResult_Local checks.
        return 1;
    }
    
    public override void OnResult_Local (int errorCode, Player player, ActionTarget target) {
        if (errorCode == EcWrongOrientation) {
            ylands.gui.g.ShowWarning(LanguageManager.Instance.GetTextValue("general.message.fishingWrongOrientation"));
        }
    }
}
