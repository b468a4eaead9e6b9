/*
 * World update that changes an animal's domestication level when a player feeds it. Fire applies
 * the change where it is called, which can also tame the animal, and then dispatches the update.
 * Clients repeat only the level change in UpdateClientState. The player id and modifier are
 * serialized in the same order they are read back.
 */
using System;
using UnityEngine;

namespace ylands
{
    public class WuHorseSetDomesticationLevel : EntityScopedWorldUpdateBase
    {
        public Yuid FeedingPlayer;
        public int ModifierValue;

        public WuHorseSetDomesticationLevel()
        { }

        public static void Fire(Animal animal, Player player, int value)
        {
            // The change is applied before dispatch, so the caller's side holds the new level when
            // the update goes out.
            ApplyMaster(animal, player, value);

            WorldUpdate.Dispatch(new WuHorseSetDomesticationLevel()
            {
                _entityId = animal.Uid,
                FeedingPlayer = player.Uid,
                ModifierValue = value
            });
        }

        private static int ApplyMaster(Animal animal, Player player, int value)
        {
            int result = animal.ModDomesticationLocal(value, player.Uid);

            // Taming happens only when the animal has no master and the new level has reached the
            // prototype's minimum to tame. The feeding player becomes the master and is asked to
            // name the animal, and the animal's pending property changes are flushed.
            if (animal.MasterPlayerID == Yuid.Empty && result >= animal.Prototype.Behaviour.Domestication.MinimalLevelToTame)
            {
                animal.MasterPlayerID = player.Uid;
                QueryUserInput.SubmitQuery(new SetHorseNameQuery()
                {
                    Target = player,
                    UidPayload = animal.Uid,
                    LocalVersion = animal.Version
                });
                Entity.FlushPropertyChanges(animal);           
            }

            return result;
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(FeedingPlayer);
            s.Write(ModifierValue);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            // The id is written as a Yuid and read back from a uint.
            FeedingPlayer = new Yuid(d.ReadUInt());
            ModifierValue = d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            Animal animal = g.World.GetEntity(_entityId) as Animal;
            if (animal != null)
            {
                Player player = g.World.GetEntity(FeedingPlayer) as Player;
                if (player != null)
                {
                    // Clients apply only the level change here. The returned level and the taming
                    // check are not used.
                    animal.ModDomesticationLocal(ModifierValue, player.Uid);
                    NotifyLocalListeners(state);
                }
            }
            else
            {
                Debug.LogErrorFormat("Unable to resolve WuHorseSetDomesticationLevel");
            }
            return false;
           
        }
    }
}
