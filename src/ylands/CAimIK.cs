/*
 * Each frame points the aim solver along the player's aim direction, from one unit above the
 * player out to the weapon's effective range; otherwise the last target is kept.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace ylands {
    /// <summary>
    /// Ik logic for aiming the arms (at mouse)
    /// </summary>
    public class CAimIK : MonoBehaviour {

        public AimIK aimIK;

        public Player player;

        public void Update() {

            if (player != null && player.ActiveRangedWeapon != null && g.CameraMgr.activeCamera != null && g.CameraMgr.IsCenterCameraRayValid()) {
                Ray r = new Ray(player.Transform.position + Vector3.up, player.AimDirection);
                _aimTarget = r.GetPoint(player.ActiveRangedWeapon.Facet.EffectiveRange);
            }

            aimIK.solver.IKPosition = _aimTarget;
        }

        private Vector3 _aimTarget;
    }
}
