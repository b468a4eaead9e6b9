namespace ylands
{
	[EditorDisplayName( "Workstation" )]
	public class WorkstationFacet : EntityPrototypeFacet
	{
		/// <summary>
		/// Actual and unique workstation we are creating the workstation out of.
		/// </summary>
		[SerializeAsReference] [ReferenceEditor]
		public Workstation WorkstationDefinition;

		/// <summary>
		/// Crafting time will be multiplied with this value.
		/// If equal 0, you can not craft on this item at this stage.
		/// </summary>
		[Editor( Description = "Crafting time will be multiplied with this value. If equal 0, you can not craft on this item at this stage." )]
		public float CraftingTimeMultiplier;

		public override void SetupInstance(Entity newObject)
		{
			WorkstationModule workstation = new WorkstationModule();
			workstation.CraftingTimeMultiplier = CraftingTimeMultiplier;
			workstation.Model = WorkstationDefinition;
			newObject.AddModule( workstation );
		}
	}
}
