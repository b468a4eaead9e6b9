namespace ylands
{
	public enum DamageType
	{
		/// <summary>
		/// _BEGIN shares the value 0 with Pure.
		/// </summary>
		_BEGIN = 0,

		// WARNING do not change names of enumeration items!
		// Changing the names of damage types ruins armor piercing and damage resistances all across the ar

		[Script(Name = "Pure", Description = "")]
		Pure = 0,

		/// <summary>
		/// The Script name must match the member name.
		/// </summary>
		[Script(Name = "Crushing", Description = "")]
		Crushing = 1,

		[Script(Name = "Slashing", Description = "")]
		Slashing = 2,

		[Script(Name = "Piercing", Description = "")]
		Piercing = 3,

		[Script(Name = "Energy", Description = "")]
		Energy = 4,

		[Script(Name = "Fire", Description = "")]
		Fire = 5,

		[Script(Name = "Cold", Description = "")]
		Cold = 6,

		[Script(Name = "Explosive", Description = "")]
		Explosive = 7,

		/// <summary>
		/// _END is 8, so _COUNT counts the eight damage types.
		/// </summary>
		_END,

		_COUNT = _END
	}
}
