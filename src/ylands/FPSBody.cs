using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Holds the body at a captured pose while FixedRotation is on. Also receives animation events.
	/// </summary>
	public class FPSBody : MonoBehaviour
	{
		public bool FixedRotation 
		{
			get { return _fixedRotation; } 

			// Turning it on captures the current pose. Turning it off keeps the old values but
			// stops applying them.
			set {
				_fixedRotation = value;

				if (value) {
					_rotation = transform.rotation;
					_position = transform.position;
				}
			}
		}

		private bool _fixedRotation;

		private Quaternion _rotation;
		private Vector3 _position;

		void Start()
		{
			_rotation = transform.rotation;
			_position = transform.position;
		}

		public void OnCallHorseEnd()
		{
			//this is empty method used in CTool.PlayMountAnim() when player's clicking on horse's icon in interface
		}

		public void OnMishapEnd()
		{
			//this is empty method because the Horse_Mishap animation is overlayed on an exisiting animation 
			//using animator layers and there isn't any straightforward method to detect when its finished

		}

		public void OnBrakeEnd()
		{
			//this is empty method because the Brake animation is overlayed on an exisiting animation 
			//using animator layers and there isn't any straightforward method to detect when its finished
		}

		public void OnAnimEventSoundPlay()
		{
			//this is empty method because modders can specify sound for some animations
			//generate from outside this script, so we need it to be existent but empty
		}

		private void LateUpdate()
		{
			// LateUpdate runs after animation, so the held pose overrides it this frame.
			if (FixedRotation) {
				transform.rotation = _rotation;
				transform.position = _position;
			}
		}
	}
}
