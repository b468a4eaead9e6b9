/*
 * Marks a Light for volumetric fog. It adds itself to VolumetricFogManager while enabled and
 * removes itself when disabled. It also holds a squared camera distance and an index, which other
 * code sets through UpdateDistanceToCamera and UpdateIndex.
 */
using UnityEngine;

namespace GFX.VolumetricFog
{
    [RequireComponent(typeof(Light))]
    public class VolumetricFogLight : MonoBehaviour
    {
        public float IntensityMultiplier = 1.0f;
        public float RangeMultiplier = 0.7f;
        Light _light;
        float _distanceToCameraSq;

        /// <summary>
        /// Stays -1 until UpdateIndex assigns a value.
        /// </summary>
        int _index = -1;

        public Light Light
        {
            get { return _light; }
        }

        public int LightIndex
        {
            get { return _index; }
        }

        public void UpdateDistanceToCamera(Vector3 cameraPos)
        {
            // The squared distance skips a square root and still compares distances correctly.
            _distanceToCameraSq = (cameraPos - transform.position).sqrMagnitude;
        }

        public float DistanceToCameraSq
        {
            get { return _distanceToCameraSq; }
        }

        internal void UpdateIndex(int index)
        {
            _index = index;
        }

        void Awake()
        {
            _light = GetComponent<Light>();
        }

        void OnEnable()
        {
            VolumetricFogManager.AddLight(this);
        }

        void OnDisable()
        {
            VolumetricFogManager.RemoveLight(this);
        }
    }
}
