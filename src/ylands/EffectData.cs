/*
 * Bundles a world position with audio and particle fields for one effect, as a value struct.
 */
namespace ylands
{
	public struct EffectData
	{
		public UnityEngine.Vector3 Position;

		public AudioReference Audio;

		public int AudioClipId;

		public Entity AudioSource;

		public PrefabReference ParticlePrefab;

		public float ParticleScale;

		public UnityEngine.Transform ParticleParent;
	}
}
