/*
 * Brings a dead player back. Fire picks the spawn point, resets orientation and velocity, starts
 * the rise from ragdoll and moves the character, and the update is dispatched only when that move
 * completes. Receivers run Apply from NotifyLocalListeners, which clears the dead flag, restores
 * default states, places the character, clears the ragdoll and raises the alive and HP callbacks.
 */
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public class WuPlayerCharacterRespawn : EntityScopedWorldUpdateBase
    {
        public Vector3 RespawnPosition;
        public Vector3 RespawnOrientation;

        public static void Fire(Player character)
        {
            Vector3 respawnPos = character._respawnPoint;
            // The counter is incremented before CanRespawn is consulted.
            character._respawnCount++;

            // When respawning is not allowed, the character comes back where it currently stands.
            if (!character.CanRespawn())
            { respawnPos = character.Position; }

            // The server moves to the point raised by 0.5, and the event below carries
            // that same position.
            respawnPos.y += 0.5f;

            character.Orientate(character._respawnRotation);
            character.Motion.Velocity = Vector3.zero;
            WuRiseFromRagdoll.Fire(character, true);
            // Dispatch happens in the completion callback, so clients get the update only after
            // the move finishes.
            character.DoMaybeLongMove(respawnPos,
                ()=>{
                    var wu = new WuPlayerCharacterRespawn() {
                        RespawnPosition = respawnPos,
                        RespawnOrientation = character._respawnRotation,
                        _entityId = character.Uid
                    };

                    Dispatch(wu);
                });
        }

        protected override void DoSerialize(BinarySerializer s)
        {
            // Base fields go first; DoDeserialize must read in this same order.
            base.DoSerialize(s);
            s.Write(RespawnPosition);
            s.Write(RespawnOrientation);
        }

        protected override void DoDeserialize(BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            this.RespawnPosition = d.ReadVector3();
            this.RespawnOrientation = d.ReadVector3();
        }
        
        private static void Apply(Player character, Vector3 respawnPosition, Vector3 respawnOrientation)
        {
            // A fresh array of seven matches the seven state definitions.
            character._guiStateStages = new UnitStateStage[7];
            character._SetFlag(EntityFlags.Dead, false);
            character.StatesLoadDefaults();

            character.Orientate(respawnOrientation);
            character.Relocate(respawnPosition);

            if( !UnityObjectExtensions.IsNull(character.RagdollController) )
            {
                character.RagdollController.ClearRagdollFromPlayer(respawnPosition, respawnOrientation);
            }

            character.Callbacks.OnAliveStateChange(true);
            character.Callbacks.OnAliveStateChanged(character);
            character.Callbacks.OnHpChanged(character);

            // Runs after Relocate, so position history starts at the respawn point.
            character.InitHistoryPositions(character.Position);

            if (!UnityObjectExtensions.IsNull(character.Script))
            { character.Script.OnRespawn(); }
        }

        public override void NotifyLocalListeners(ClientGameState state)
        {
            base.NotifyLocalListeners(state);

            var character = g.World.GetEntity(this._entityId) as Player;
            WuPlayerCharacterRespawn.Apply(character, this.RespawnPosition, this.RespawnOrientation);
        }
    }
}
