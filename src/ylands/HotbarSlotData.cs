/*
 * Describes one hotbar slot's content as a type tag, an untyped payload and an optional entity
 * variant. Each constructor sets the tag to match its payload, and the typed accessors cast with
 * as, returning null for any other kind. Equivalence checks compare tags first, then either
 * payload identity plus variant or, for items, item-specific rules.
 */
namespace ylands
{
	public struct HotbarSlotData {
		public HotbarSlotContentType Type;
		public object Data;
		public EntityVariantDescriptor Variant;

		public HotbarSlotData(Item item) {
			this.Data = item;
			this.Variant = default(EntityVariantDescriptor);
			this.Type = HotbarSlotContentType.ITEM;
		}

		public HotbarSlotData(AnimalPrototype animal, EntityVariantDescriptor variant) {
			Data = animal;
			Variant = variant;
			Type = HotbarSlotContentType.CUBE_ANIMAL;
		}

		public HotbarSlotData(EntityPrototype entity, EntityVariantDescriptor variant) {
			Data = entity;
			Variant = variant;
			Type = HotbarSlotContentType.CUBE_ENTITY;
		}

		public HotbarSlotData(VehiclePrototype entity, EntityVariantDescriptor variant) {
			Data = entity;
			Variant = variant;
			Type = HotbarSlotContentType.CUBE_VEHICLE;
		}

		public HotbarSlotData(GameLogicPrototype gameLogic) {
			this.Data = gameLogic;
			this.Variant = default(EntityVariantDescriptor);
			this.Type = HotbarSlotContentType.GAME_LOGIC;
		}

		public HotbarSlotData(SpawnChainLink link, EntityVariantDescriptor variant) {
			this.Variant = variant;
			this.Data = link;
			this.Type = HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK;
		}

		public bool IsEmpty {
			get { return this.Type == HotbarSlotContentType.EMPTY; }
		}

		public Item Item {
			get { return Data as Item; }
		}
		public VehiclePrototype Vehicle {
			get { return Data as VehiclePrototype; }
		}
		public AnimalPrototype Animal {
			get { return Data as AnimalPrototype; }
		}
		public EntityPrototype Entity {
			get { return Data as EntityPrototype; }
		}
		/// <summary>
		/// None of these constructors sets RECIPE, so this yields a recipe only when Data is
		/// assigned directly.
		/// </summary>
		public Recipe Recipe {
			get { return Data as Recipe; }
		}
		public GameLogicPrototype GameLogic {
			get { return Data as GameLogicPrototype; }
		}
		public SpawnChainLink Link {
			get { return Data as SpawnChainLink; }
		}

		public bool HoldsEquivalentItem(Item other) {
			return this.Type == HotbarSlotContentType.ITEM && HoldsEquivalentItem_ItemType(other);
		}

		public bool HoldsEquivalentItem(ItemPrototype proto) {
			// Matches only a mutable prototype that is this exact instance; an immutable proto
			// always gives false.
			return this.Type == HotbarSlotContentType.ITEM && proto.IsMutable && this.Item.Prototype == proto;
		}

		private bool HoldsEquivalentItem_ItemType(Item other) {
			// Expects the slot to hold an item. Mutable items match only the same instance;
			// otherwise an infinite-use slot rejects a finite item, and the rest match on
			// prototype and prefab, so two separate items of one type and variant count as
			// equivalent.
			Item item = this.Item;
			
			//If this is a mutable item, compare Item
			if (item.Prototype.IsMutable) {
				return item == other;

			//If infinite is not the same, does not equal
			} else if (item.InfiniteUse && !other.InfiniteUse) {
				return false;

			//Compare prototype and entity prefab (variant)
			} else {
				return item.Prototype == other.Prototype
						&& item.Entity.Prefab == other.Entity.Prefab;
			}
		}
                                                                
		public bool HoldEquivalentContent(HotbarSlotData other) {
			// Differing tags never match, which also keeps the ITEM branch from reading a non-item
			// payload.
			if (this.Type != other.Type) {
				return false;
			}

			switch (this.Type) {
				case HotbarSlotContentType.EMPTY:
				case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
				case HotbarSlotContentType.CUBE_ANIMAL:
				case HotbarSlotContentType.CUBE_ENTITY:
				case HotbarSlotContentType.RECIPE:
				case HotbarSlotContentType.CUBE_VEHICLE:
				case HotbarSlotContentType.GAME_LOGIC:
					// Payloads compare by reference, e.g. two slots holding the same
					// EntityPrototype with different variants are not equivalent.
					return this.Data == other.Data && this.Variant.Equals(other.Variant);

				case HotbarSlotContentType.ITEM:
					return HoldsEquivalentItem_ItemType(other.Item);

				// Types not listed above land here and compare unequal.
				default:
					CDebug.UnhandledCase(this.Type);
					return false;
			}
		}

		public override string ToString() {
			return string.Format("({0} {1})", Type.ToString(), this.Data != null ? this.Data.ToString() : "null");
		}
	}
}
