/*
 * Reloads the shooter's active firearm as a world update. Fire applies the reload locally and then
 * dispatches an update carrying the player and weapon ids, and each receiving client reruns Apply
 * in UpdateClientState. Apply clears IsReadyToShoot and tops up LoadedBulletsCount from inventory
 * ammo or hotbar cubes. A catalog item is filled straight to a full magazine. Apply then starts
 * the item's reload animation.
 */
using System;
using System.Collections.Generic;
using Bolt;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace ylands
{
    //===============================================
    public class WuReloadGun : EntityScopedWorldUpdateBase
    {
        public Yuid Weapon;

        public WuReloadGun () {}

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            // Weapon is written after the base fields, and DoDeserialize reads it back in the same
            // order as an unsigned int.
            s.Write(Weapon);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            Weapon = new Yuid(d.ReadUInt());
        }

        public static void Fire(Player player)
        {
            Apply(player);
            WuReloadGun update = new WuReloadGun { _entityId = player.Uid, Weapon = player.ActiveItem.Uid};
            WorldUpdate.Dispatch(update);
        }

            
        /// <summary>
        /// Returns false when the active item is not found, is not a firearm, or is a non-catalog
        /// gun with no ammo count and no hotbar cubes. IsReadyToShoot is cleared in every case.
        /// </summary>
        private static bool Apply(Player player)
        {
            player.IsReadyToShoot = false;
            Yuid id = player.ActiveItem.Uid;
            Entity e = g.World.GetEntity(id);

            if (e != null)
            {
                bool isCatalogItem = (e.GetModule<Item>().Flags & ItemFlags.Mask_CatalogObject) != ItemFlags.None;
                bool hasCubesInHotbar = player.HasCubeAmmoInHotbar(e);

                var eModule = e.GetModule<FireArmModule>();
                if (eModule != null)
                {
                    var ammoItem = player.GetAmmoItem(e);                   
                    if (!isCatalogItem)
                    {
                        int loaded;
                        if (ammoItem == null || ammoItem.Count == 0)
                        {
                            // With no inventory ammo, hotbar cubes fill the magazine completely.
                            if(!hasCubesInHotbar)
                                return false;
                            else
                                loaded = eModule.FireArmFacet.MagazineSize - eModule.LoadedBulletsCount;
                        }
                        else
                        {
                            ItemPrototype proto = ammoItem.Prototype;
                            IEnumerable<Item> allInstances = player.Inventory.GetAllInstances(proto);
                            int stacks = player.Inventory.CountStacks(proto);
                            // Loads enough to reach MagazineSize, capped by CountStacks. With a
                            // magazine of 6, 2 rounds loaded and 10 available, 4 are loaded. Those
                            // 4 are taken from the inventory items in order until the count runs
                            // out.
                            loaded = Mathf.Min(stacks, eModule.FireArmFacet.MagazineSize - eModule.LoadedBulletsCount);
                            int count = loaded;
                            foreach (Item item in allInstances)
                            {
                                if (count == 0)
                                {
                                    break;
                                }
                                int taken = Mathf.Min(count, item.Count);
                                item.Count = item.Count - taken;
                                count -= taken;
                            }

                            // When hotbar cubes exist, they top the magazine up to full without
                            // consuming more inventory items.
                            if (loaded < eModule.FireArmFacet.MagazineSize - eModule.LoadedBulletsCount && hasCubesInHotbar)
                            {
                                   loaded = eModule.FireArmFacet.MagazineSize - eModule.LoadedBulletsCount;
                            }
                               
                            
                        }
                        eModule.LoadedBulletsCount += loaded;
                    }
                    else
                    {
                        eModule.LoadedBulletsCount = eModule.FireArmFacet.MagazineSize;
                    }

                    // AnimationPlayed records that the reload animation started, and Shoot sets it
                    // back to false.
                    if(eModule.Facet.ItemAnimation != String.Empty)
                    {
                         player.ToggleActiveItemAnimation(eModule.Facet.ItemAnimation, true);   
                         eModule.AnimationPlayed = true;
                    }
                   
                    
                    return true;
                }
            }

            return false;
        }

       /// <summary>
       /// Receiving clients find the player by the update's entity id and rerun Apply. An unknown
       /// id goes straight to the base handling.
       /// </summary>
       public override bool UpdateClientState(global::ylands.ClientGameState state)
        {
            var player = g.World.GetEntity(this._entityId) as Player;
            if (player != null)
            {
                Apply(player);
            }

            return base.UpdateClientState(state);
        }
    }
}
