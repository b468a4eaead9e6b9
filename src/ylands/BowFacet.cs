/*
 * Adds bow settings to the shared ranged weapon data: draw time, animations and draw sound. Each
 * new instance gets a BowModule that points back at this facet.
 */
namespace ylands
{
	public class BowFacet : RangedWeaponFacet
	{
		public float DrawTime;
		public string ActorAnimation;

		[HideInEditor]
		public string CustomRangedDrawAnimation = string.Empty;

		[HideInEditor]
		public string CustomRangedReleaseAnimation = string.Empty;

		[OptionalEditor(Group = "Sounds", Name = "Draw Bow Sound")]
		public AudioReference DrawBowSound;

		public override void SetupInstance(Entity newObject)
		{
			BowModule bowModule = newObject.GetOrAddModule<BowModule>();
			bowModule.BowFacet = this;
		}
	}
}
