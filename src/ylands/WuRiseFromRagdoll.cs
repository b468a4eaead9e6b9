/*
 * Network update that ends a player's ragdoll, either by starting the get-up blend or, when
 * ClearOnly is set, by clearing the ragdoll at once. Fire sends it, and receivers apply it in
 * UpdateClientState, skipping players they cannot find.
 */
using UnityEngine;

namespace ylands
{
    public class WuRiseFromRagdoll : WorldUpdate
    {
        public Yuid PlayerId;

        public Vector3 TargetPosition;

        public float TargetFacing;

        public bool ClearOnly;

        public static void Fire(Player player, bool clearOnly)
        {
            var wu = new WuRiseFromRagdoll();

            wu.PlayerId = player.Uid;
            // The player's current position and yaw are the fallback target, kept when there is no
            // ragdoll controller.
            wu.TargetFacing = player.EulerAngles.y;
            wu.TargetPosition = player.Position;
            wu.ClearOnly = clearOnly;

            if (player.RagdollController != null)
            {
                // With a controller, the target becomes the estimated stand-up point and is
                // applied here first; without one nothing is applied locally, but the update is
                // still dispatched.
                player.RagdollController.GetApproximateRootTransform(out wu.TargetPosition, out wu.TargetFacing);

                Apply(player, wu.TargetPosition, wu.TargetFacing, clearOnly);
            }


            Dispatch(wu);
        }

        private static void Apply(Player player, Vector3 position, float facing, bool clearOnly)
        {
            // The player is moved to the target before the ragdoll is cleared or starts rising.
            // The check below uses Unity's object truth test, so a destroyed controller counts as
            // absent.
            player.RelocateAndOrientate(position, new Vector3(0f, facing, 0f), true);

            if (player.RagdollController)
            {
                if (clearOnly)
                {
                    player.RagdollController.ClearRagdollFromPlayer(position, new Vector3(0f, facing, 0f));    
                }
                else
                {
                    player.RagdollController.RiseFromRagdoll(position, facing);
                }
                
            }
            else
            {
                player.RelocateAndOrientate(position, new Vector3(0f, facing, 0f), true);
            }
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            s.Write(PlayerId);
            s.Write(TargetPosition);
            s.Write(TargetFacing);
            s.Write(ClearOnly);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            PlayerId = new Yuid(d.ReadUInt());
            TargetPosition = d.ReadVector3();
            TargetFacing = d.ReadFloat();
            ClearOnly = d.ReadBool();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var player = state.World.GetEntity(PlayerId) as Player;
            if (player != null)
            {
                Apply(player, TargetPosition, TargetFacing, ClearOnly);
            }

            return base.UpdateClientState(state);
        }
    }
}
