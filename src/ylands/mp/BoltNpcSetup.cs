namespace ylands.mp
{
	/// <summary>
	/// Network side of an animal: once its Bolt entity is attached, the state's transform follows
	/// the animal's object.
	/// </summary>
	public class BoltNpcSetup : Bolt.EntityEventListener<IAnimalState>
	{
		public override void Attached()
		{
			state.SetTransforms(state.Transform, transform);
		}
	}
}
