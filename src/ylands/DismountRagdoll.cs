/*
 * On the master only, ends a ragdoll fall. Once the head stops moving between frames and the
 * rigidbody is almost still, it asks RagdollHelper to stop the fall for a living player.
 */
using UnityEngine;

namespace ylands
{
	public class DismountRagdoll : MonoBehaviour
	{
		RagdollHelper _helper;
		Vector3 _impact;
		bool _checkEndOfMovement;
		Vector3 _oldPosition;
		Transform _head;
		Rigidbody _rigidbody;
		public Rigidbody impactTarget;

		void Start()
		{
			_helper = GetComponent<RagdollHelper>();
			_head = GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
			_rigidbody = GetComponentInChildren<Rigidbody>();

			_checkEndOfMovement = g.IsMaster;
		}

		void LateUpdate()
		{
			if (_checkEndOfMovement)
			{
				if (_oldPosition == _head.position)
				{
					if (_rigidbody.velocity.magnitude < 0.03f && _helper && _helper.Player != null && _helper.Player.IsAlive)
					{
						// The check flag is passed by reference, so StopFalling can switch this
						// check off.
						_helper.StopFalling(ref _checkEndOfMovement);
					}
				}
				_oldPosition = _head.position;
			}
		}
	}
}
