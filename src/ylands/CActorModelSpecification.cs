/*
 * Holds per-model settings for an actor: colliders for lying and sitting poses, a swim offset
 * defaulting to -1.45 and an actor height defaulting to 1.8.
 */
using UnityEngine;

namespace ylands
{
	public class CActorModelSpecification : MonoBehaviour
	{
		public GameObject LyingOnBedCollider;

		public GameObject LyingOnGroundCollider;

		public GameObject SittingOnChairCollider;

		public GameObject SittingOnGroundCollider;

		public float SwimOffset = -1.45f;

		public float ActorHeight = 1.8f;
	}
}
