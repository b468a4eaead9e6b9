/*
 * Play-time side of a player role: it keeps no state of its own and answers death penalty, spawn
 * and respawn questions from its EditPlayerRole edit object.
 */
using ylands.scripts;
using ylands.persistence;
using UnityEngine;

namespace ylands.scripts
{
    public class PlayPlayerRole : PlayGameLogicObject
    {
        public override void ResetToDefaultValues()
        {

        }

        public DeathPenaltyType GetDeathPenalty()
        {
            return   (Eglo as EditPlayerRole).DeathPenalty;
        }

        protected override void DoSerialize(BinarySerializer bs)
        {
     
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
        {

            return true;
        }

        internal void GetNewSpawnPosition(HeightMapGenerator heightMap, YlandSettings settings, out Vector3 playerPosition, out Vector3 playerRotation)
        {
            (Eglo as EditPlayerRole).SpawnPlace.GetNewSpawnPosition(heightMap,settings, out playerPosition, out playerRotation); 
        }

        internal bool  GetRespawnPosition(Player player, out Vector3 position, out Vector3 rotation, out float respawnTime)
        {   
            // The delay is fixed at 3 here; the bool and the position come from the role's Respawn
            // settings.
            respawnTime = 3;

            return  (Eglo as EditPlayerRole).Respawn.GetRespawnPosition(player, out position, out rotation);
        }
    }
}
