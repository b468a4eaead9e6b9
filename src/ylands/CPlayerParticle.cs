/*
 * Spawns dust particles under a player's feet. Awake takes the foot bones from the humanoid
 * Animator. Each step skips when a non-terrain collider lies below the left foot, reads the voxel
 * at the player's position, switches to water and lifts the particle to the swim surface when
 * water lies above it, picks a prefab for that voxel and plays a pooled non-looping system at the
 * offset position. Single-foot steps are throttled by distance moved between calls.
 */
using UnityEngine;
using Player = ylands.Player;

namespace ylands
{
    public class CPlayerParticle : CUnitParticle
    {
        /// <summary>
        /// Must be assigned from outside; used to compute the water surface height.
        /// </summary>
        public Player _player;

        
        private Transform _leftFoot;
        private Transform _rightFoot;
        /// <summary>
        /// Position at the previous single-foot call, used by the distance throttle.
        /// </summary>
        private Vector3 _prevPosition;

        // Minimal distance user needs to travel before starting showing particles
        public float MinimalDistance = 1f;

        // Particles are displayed under player feet, these values are used to tweak their position
        public Vector3 Offset = new Vector3(0, -.4f, 0);
        public Vector3 JumpOffset = new Vector3(0, -.2f, 0);

        private void Awake()
        {
            base.Awake();

            _leftFoot = GetComponent<Animator>().GetBoneTransform(HumanBodyBones.LeftFoot);
            _rightFoot = GetComponent<Animator>().GetBoneTransform(HumanBodyBones.RightFoot);
        }

        public void DisplayParticle(Vector3 position, Vector3 voxelPosition, bool isJumping = false)
        {
            RaycastHit hit = new RaycastHit();
            Ray r = new Ray(_leftFoot.position, -Vector3.up);
            // Any collider outside the terrain layers within 15 units below the left foot
            // suppresses the particle, whichever foot it is for.
            Physics.Raycast(r, out hit, 15f, ~g.Constant.LayerTerrainMask);
            if (hit.collider != null)
            {
                return;
            }

            Voxel waterVoxel;
            Voxel topVoxel = GetVoxel(m_Unit.World.Engine, out waterVoxel, voxelPosition);

            Voxel stepVoxelType = topVoxel;
            // The water voxel is the one directly above the ground voxel.
            if (IsWater(waterVoxel))
            {
                stepVoxelType = waterVoxel;

                // Really simple detection wheter he feet on on water surface 
                var engine = _player.World.Engine;
                position = new Vector3(position.x, _player.Motion.SwimInfo.CalculateHeight(engine, transform.position), position.z);
            }

            // Get particle, there should always be particle -> default or if its water then water
            PrefabReference particleReference = GetVoxelParticle(stepVoxelType, isJumping);

            // A voxel without a prefab shows nothing; e.g. stepping, not jumping, on water with no
            // water entry gets no default prefab.
            if (!particleReference.IsValid)
            {
                return;
            }

            // Return unused particle, or create another one
            if (particleReference.IsValid)
            {
                ParticleSystem particleInstance = getUnusedParticleSystem(stepVoxelType, isJumping);

                // Position particle systems
                position += Offset;
                // Offset is added to every particle, so jump particles end up at JumpOffset plus
                // Offset below the foot.
                particleInstance.transform.position = position;

                var main = particleInstance.main;
                main.loop = false;
                particleInstance.Play();
            }
        }

        public override void ShowFootstepParticle()
        {
            // Left foot
            Vector3 position = (_leftFoot.position + JumpOffset);

            // Both feet pass the body position for the voxel lookup, so they use the same surface.
            DisplayParticle(position, transform.position, true);

            // Right foot
            position = (_rightFoot.position + JumpOffset);

            DisplayParticle(position, transform.position, true);
        }

        public override void ShowFootstepParticle(bool left, bool force = false)
        {
            // _prevPosition updates on every call, so distance counts from the last call, not the
            // last particle; e.g. two 0.6-unit moves with MinimalDistance 1 both show nothing.
            if (!force && Vector3.Distance(_prevPosition, transform.position) < MinimalDistance)
            {
                _prevPosition = transform.position;
                return;
            }

            _prevPosition = transform.position;

            Vector3 position = left ?
                (_leftFoot.position) :
                (_rightFoot.position);

            DisplayParticle(position, transform.position);
        }
    }
}
