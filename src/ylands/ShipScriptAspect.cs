/*
 * Keeps the anchor-up and anchor-down models on a boat in line with its IsAnchored flag, both when
 * the aspect attaches and on demand.
 */
using UnityEngine;
using ylands;

namespace ylands
{
    public class ShipScriptAspect : EntityScriptAspect 
    {
        public Transform AnchorUpModel;
        public Transform AnchorDownModel;

        public override void OnAttachedToEntityObject(Entity entity)
        { 
            base.OnAttachedToEntityObject(entity);
            SynchronizeGO(entity as Boat);
        }

        public void SynchronizeGO(Boat boat)
        {
            // Exactly one of the two models is active at any time.
            AnchorUpModel.gameObject.SetActive(!boat.IsAnchored);
            AnchorDownModel.gameObject.SetActive(boat.IsAnchored);
        }
    }
}
