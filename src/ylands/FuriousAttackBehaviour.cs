/*
 * Two float chase distances and a return flag, as data version 0.
 */
namespace ylands
{
		[DataVersion(0)]
		public struct FuriousAttackBehaviour
		{
			public float chaseStartDistance;
			public float chaseStopDistance;
			public bool DoNotReturnToSpawnpoint;
		}
}
