/*
 * World update that raises a horse's loyalty while its master rides it. Fire checks that the
 * mounted player is the master, applies the increase, and dispatches an update carrying only the
 * entity id. Clients apply the same increase.
 */
using UnityEngine;

namespace ylands
{
    public class WuHorseSetLoyaltyLevel : EntityScopedWorldUpdateBase
    {

        public WuHorseSetLoyaltyLevel()
        { }

        public static void Fire(Animal animal)
        {
            // When the horse has no rider, or the rider is not its master, nothing changes and
            // nothing is sent.
            if (animal.IsMounted() && animal.GetMountedPlayer().Uid == animal.MasterPlayerID)
            {
                animal.IncreaseLoyalty();

                WorldUpdate.Dispatch(new WuHorseSetLoyaltyLevel()
                {
                    _entityId = animal.Uid
                });
            }
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Animal animal = g.World.GetEntity(_entityId) as Animal;
            if (animal != null)
            {
                animal.IncreaseLoyalty();
                NotifyLocalListeners(state);
            }
            else
            {
                Debug.LogErrorFormat("Unable to resolve WuHorseSetLoyaltyLevel");
            }
            return false;
        }
    }
}
