/*
 * Data definition that, on each Apply, lowers an item's Durability by a random amount with chance
 * DamageProbability.
 */
using System;
using ylands.persistence;

namespace ylands {
	[DataVersion(0)]
	public sealed class ActiveItemWearAndTear : DataDefinition {
		private SFastRandom _random;
		public int MinDamage = 1;
		public int MaxDamage = 1;
		public float DamageProbability = 0.5f;

		public ActiveItemWearAndTear() {
			this._random = new SFastRandom(DateTime.Now.Ticks);
		}
		
		public override DataDefinitionType Type {
			get {
				return DataDefinitionType.ACTIVE_ITEM_WEARTEAR;
			}
		}
		
		public void Apply(Item weapon) {
			if (this._random.randomFloat() < this.DamageProbability) {
				// The argument is the count of values from MinDamage to MaxDamage, so 1 to 3 gives
				// 3. Equal bounds skip the draw.
				var damage = (this.MinDamage != this.MaxDamage) ? (this.MinDamage + this._random.randomIntAbs(this.MaxDamage + 1 - this.MinDamage)) : this.MinDamage;
				weapon.Durability -= damage;
			}
		}
	}
}
