using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A bird flying back and forth between two ylands: its object moves along the path at
    /// Speed, facing the way it flies, and turns around at each end.
    /// </summary>
    public class FlockingBird
    {
        public const float Speed = 12f;

        public readonly GameObject GO;

        private readonly Vector3 _from;
        private readonly Vector3 _to;
        private bool _towardsEnd = true;

        public FlockingBird(Vector3 from, Vector3 to, Vector3 start)
        {
            _from = from;
            _to = to;
            GO = new GameObject("FlockingBird");
            GO.transform.position = start;
        }

        public void UpdateBird()
        {
            Vector3 target = _towardsEnd ? _to : _from;
            Vector3 position = Vector3.MoveTowards(GO.transform.position, target, Speed * Time.deltaTime);
            Vector3 direction = target - position;
            if (direction.sqrMagnitude < 0.01f)
                _towardsEnd = !_towardsEnd;
            else
                GO.transform.rotation = Quaternion.LookRotation(direction);
            GO.transform.position = position;
        }
    }
}
