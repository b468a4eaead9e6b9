/*
 * Describes one loot entry holding either a concrete item or an item prototype with a count and
 * loot step, with Type telling which is stored.
 */
using System;
using ylands.persistence;

namespace ylands {
	public struct EntityLootModule {

		public object PrototypeOrInstance;
		public EntityLootType Type;
		public byte PrototypeCount;
		public byte PrototypeLootStep;

		public EntityLootModule(Item item) {
			this.PrototypeOrInstance = item;
			this.Type = EntityLootType.INSTANCE;
			this.PrototypeCount = this.PrototypeLootStep = 0;
		}

		public EntityLootModule(ItemPrototype proto, int count, int lootStep) {
			this.PrototypeOrInstance = proto;
			this.Type = EntityLootType.PROTOTYPE;
			// Both are narrowed to bytes, so a count of 300 is stored as 44.
			this.PrototypeCount = (byte)count;
			this.PrototypeLootStep = (byte)lootStep;
		}

		public int Count {
			get {
				if (Type == EntityLootType.PROTOTYPE) {
					return this.PrototypeCount;
				}
				else if (Type == EntityLootType.INSTANCE) {
					return ((Item)PrototypeOrInstance).Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// Casts without checking Type, so using the accessor for the other kind throws.
		/// </summary>
		public Item Instance {
			get { return (Item)this.PrototypeOrInstance; }
		}

		public ItemPrototype Prototype {
			get { return (ItemPrototype)this.PrototypeOrInstance; }
		}
	}
}
