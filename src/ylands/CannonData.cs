/*
 * Holds scene references set on the cannon's game object; Cannon reads them for aiming, camera
 * placement, the barrel end and particle effects.
 */
using UnityEngine;

namespace ylands
{
    public class CannonData : MonoBehaviour
    {
        public Transform CannonTransform;
        public Transform RotX;
        public Transform RotY;
        public Transform RotXPivot;
        public Transform RotYPivot;
        public Transform RotationCameraPosition;
        public Transform FPSCameraPosition;
        public Transform BarrelEnd;
        public ParticleSystem SparklerParticle;
        public ParticleSystem[] ShotParticles;
    }
}
