/*
 * Carries a character along with a boat it stands on. OnControllerColliderHit records the
 * BoatController found in the hit object's parents. FollowContactPoint then shifts the player by
 * how far the stored local contact point moved in world space. It re-anchors that point and clears
 * the vehicle, so carrying continues only if a new hit arrives before the next call. ResetDelta
 * re-anchors without moving the player.
 */
using UnityEngine;

namespace ylands
{
	public class PlayerInVehicle : MonoBehaviour
	{
		private BoatController _currentController;
		private GameObject _currentVehicle;
		private GameObject _lastVehicle;
		private Vector3 _contactLocalPosition;
		private Vector3 _contactWorldPosition;

		private Vector3 _lastDelta;

		public Player Player { get; set; }

		public Vector3 LastDelta
		{
			get { return _lastDelta; }
		}

		public VehicleController CurrentVehice
		{
			get { return _currentController; }
		}

	    public void ResetDelta()
	    {
	        if(_currentVehicle)
	            _contactLocalPosition = _currentVehicle.transform.InverseTransformPoint(transform.position);
	        _contactWorldPosition = transform.position;

	        _lastDelta = Vector3.zero;

	        _lastVehicle = _currentVehicle;
	        _currentVehicle = null;
	    }

		public void OnControllerColliderHit(ControllerColliderHit hit)
		{
			_currentController = hit.gameObject.GetComponentInParent<BoatController>();
			if ( _currentController != null )
				_currentVehicle = _currentController.gameObject;
		}

		public void FollowContactPoint()
		{
			_lastDelta = Vector3.zero;
			if (_currentVehicle != null)
			{
				// Applied only when the same vehicle was touched on the previous call. For
				// example, a boat drifting 1 unit along x yields a delta of (1,0,0).
				if (_lastVehicle == _currentVehicle)
				{
					Vector3 newWorldPosition = _currentVehicle.transform.TransformPoint(_contactLocalPosition);
					Vector3 delta = newWorldPosition - _contactWorldPosition;

					transform.position += delta;
					_lastDelta = delta;
				}

				_contactLocalPosition = _currentVehicle.transform.InverseTransformPoint(transform.position);
				_contactWorldPosition = transform.position;
			}

			_lastVehicle = _currentVehicle;
			_currentVehicle = null;
			_currentController = null;
		}
	}
}
