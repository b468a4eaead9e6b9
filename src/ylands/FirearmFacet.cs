/*
 * Adds firearm settings to the shared ranged weapon data: recoil, automatic fire, magazine size,
 * fire rate and reload sound. The facet reserves one property slot, and each new instance gets a
 * FireArmModule that references this facet.
 */
namespace ylands
{
	public class FirearmFacet : RangedWeaponFacet
	{
		public override int ReservedPropertyCount
		{
			get
			{
				return 1;
			}
		}

		public override void SetupInstance(Entity newObject)
		{
			FireArmModule fireArmModule = newObject.GetOrAddModule<FireArmModule>();
			fireArmModule.FireArmFacet = this;
		}

		#region Fields

		[Editor(Name = "Recoil [0-50]", Description = "0 for stable shooting, 50 for completely uncontrollable weapon")]
		public float Recoil;

		[Editor(Description = "An automatic gun will support shooting while holding the trigger")]
		public bool IsAutomatic;

		public int MagazineSize;

		[Editor(Description = "Max count of rounds per second")]
		public float Firerate = 1f;

		[OptionalEditor(Group = "Sounds", Name = "Reload Sound")]
		public AudioReference ReloadSound;

		#endregion
	}
}
