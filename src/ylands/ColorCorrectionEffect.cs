using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Post effect of a game camera that grades colours by the ylands around: it keeps their
    /// centres and, each frame, the distance from the camera to the nearest one, which the grading
    /// shader reads.
    /// </summary>
    public class ColorCorrectionEffect : MonoBehaviour
    {
        private YlandCenter[] _ylandCenters = new YlandCenter[0];

        /// <summary>
        /// Flat distance from the camera to the nearest yland centre, in metres.
        /// </summary>
        public float DistanceToNearestYland { get; private set; }

        public void InitYlandCenters(YlandCenter[] centers)
        {
            _ylandCenters = centers ?? new YlandCenter[0];
        }

        void LateUpdate()
        {
            Vector3 position = transform.position;
            float nearest = float.MaxValue;
            foreach (YlandCenter center in _ylandCenters)
                nearest = Mathf.Min(nearest, Vector2.Distance(center.Position, new Vector2(position.x, position.z)));
            DistanceToNearestYland = nearest;
        }
    }
}
