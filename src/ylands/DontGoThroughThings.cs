using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Keeps a fast rigidbody (arrow, bullet, grenade) from passing through thin colliders between
    /// two physics steps: the path of each step is ray cast, and on a hit the body is put back in
    /// front of the hit, or a trigger that was crossed is told. Hits count only after the body has
    /// travelled MinDistanceToTravel, so it does not strike whoever threw it.
    /// </summary>
    public class DontGoThroughThings : MonoBehaviour
    {
        public bool sendTriggerMessage = false;
        public LayerMask layerMask = -1;
        /// <summary>
        /// Part of the body's smallest extent by which it is kept out of what it hit.
        /// </summary>
        public float skinWidth = 0.1f;
        public float MinDistanceToTravel;

        private float _minimumExtent;
        private float _partialExtent;
        private float _sqrMinimumExtent;
        private float _travelled;
        private Vector3 _previousPosition;
        private Rigidbody _rigidbody;
        private Collider _collider;

        void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
            _collider = GetComponent<Collider>();
            Vector3 extents = _collider.bounds.extents;
            _minimumExtent = Mathf.Min(Mathf.Min(extents.x, extents.y), extents.z);
            _partialExtent = _minimumExtent * (1f - skinWidth);
            _sqrMinimumExtent = _minimumExtent * _minimumExtent;
            _previousPosition = _rigidbody.position;
        }

        /// <summary>
        /// Starts a new flight from where the body is now.
        /// </summary>
        public void Reset()
        {
            _previousPosition = _rigidbody.position;
            _travelled = 0f;
        }

        void FixedUpdate()
        {
            Vector3 movementThisStep = _rigidbody.position - _previousPosition;
            float movementSqrMagnitude = movementThisStep.sqrMagnitude;

            if (movementSqrMagnitude > _sqrMinimumExtent)
            {
                float movementMagnitude = Mathf.Sqrt(movementSqrMagnitude);
                RaycastHit hitInfo;
                if (_travelled >= MinDistanceToTravel &&
                    Physics.Raycast(_previousPosition, movementThisStep, out hitInfo, movementMagnitude, layerMask.value) &&
                    hitInfo.collider != null)
                {
                    if (hitInfo.collider.isTrigger)
                    {
                        if (sendTriggerMessage)
                            hitInfo.collider.SendMessage("OnTriggerEnter", _collider, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        _rigidbody.position = hitInfo.point - (movementThisStep / movementMagnitude) * _partialExtent;
                    }
                }
                _travelled += movementMagnitude;
            }

            _previousPosition = _rigidbody.position;
        }
    }
}
