/*
 * Defines a crafting recipe as data: a product that is either an item stack or an entity, the
 * workstations (with required upgrades) it can be made on, a duration, and a list of ingredients.
 * Each ingredient matches materials by class tag, exact item prototype or item group. Its craft
 * effect decides whether crafting consumes the matched count or only damages durability. Crafting
 * reads these fields to count possible crafts and to apply costs. The product name doubles as the
 * recipe name, so Name is derived and left out of serialization.
 */
using System;
using System.Linq;
using ylands.persistence;
using UnityEngine;

namespace ylands
{
	[AlternateTypeNames("ylands.YRecipe")]
	public sealed class Recipe : DataDefinition
	{
		public enum IngredientType
		{
			/// <summary>
			/// Type selects which of Class, Item or Group an ingredient uses; matching ignores the
			/// other two.
			/// </summary>
			OBJECT_CLASS	= 0,
			ITEM_PROTOTYPE	= 1,
			ITEM_GROUP		= 2,
		}

		public enum IngredientCraftEffect
		{
			Consume					= 0,  // reduce ingredient stack count by the count specified
			DurabilityLossCustom	= 1,  // reduce durability by amout specified in Ingredient.DurabilityDamage
			DurabilityLossPreset	= 2,  // reduce durability by a preset amount
		}

		[DataVersion(0)]
		public sealed class WorkstationPrerequisite
		{
			[SerializeAsReference]
			[ReferenceEditor]
			public Workstation Workstation;

			[SerializeAsReference(Target = RAT.PREFAB)]
			[Editor(Description= "All of specific upgrades must be installed on workstation")]
			[ReferenceEditor(Target = RAT.PREFAB)]
			public ItemPrototype[] Upgrades;
		}

		[DataVersion(0)]
		public sealed class Ingredient
		{
			public IngredientType						Type;

			[SerializeAsReference]
			public ItemPrototype						Item;

			[SerializeAsReference]
			public CatalogItemGroup						Group;

			public Tag									Class;
			public IngredientCraftEffect				CraftEffect;
			public int                                  Count;
			public DurabilityLoss                       DurabilityDamage;
            public bool                                 Extractable;

			/// <summary>
			/// In Crafting, only consumed ingredients divide the available material count. Needing
			/// 3 with 10 on hand allows 3 crafts, while a non-consumed ingredient whose Count is
			/// present never limits the craft count.
			/// </summary>
			public bool									Consumed		{ get { return CraftEffect == IngredientCraftEffect.Consume; } }

			public string Name
			{
				get
				{
					// A type outside the three cases yields an empty name.
					switch (Type)
					{
					case IngredientType.ITEM_PROTOTYPE:
						return Item.Name;
					case IngredientType.ITEM_GROUP:
						return Group.Name;
					case IngredientType.OBJECT_CLASS:
						return Class.IsValid ? Class.Info.Name : string.Empty;
					}

					return string.Empty;
				}
			}

			public string NameTr
			{
				get
				{
					switch (Type)
					{
						case IngredientType.ITEM_PROTOTYPE:
							return Item.NameTr;
						case IngredientType.ITEM_GROUP:
							return Group.NameTr;
						case IngredientType.OBJECT_CLASS:
							return Class.IsValid ? Class.Info.NameTr : string.Empty;
					}

					return string.Empty;
				}
			}
		}

		/// <summary> Does this recipe produce object or item? (only one or the other may be set at any given time).</summary>
		public TagSet											ProductClass	{ get { return EntityProduct != null ? EntityProduct.Class : ItemProduct.Item.Class; } }

        [OptionalEditor(Name = "Item")]
		[FieldNameAlias("Product")]
		public ItemCountPair									ItemProduct;

		[ReferenceEditor(Name = "Entity", Optional = true)]
        [SerializeAsReference]
		public EntityPrototype									EntityProduct;

		/// <summary>
		/// Crafting filters recipes for a workstation by comparing each entry's Workstation with
		/// the module's model. A recipe with an empty array never passes that filter.
		/// </summary>
		public WorkstationPrerequisite[]						Workstations;

        [Editor(Name = "Learn With Ingredients", Description="LearnIfAllIngredientsWereEncountered")]
        public bool												LearnIfAllIngredientsWereEncountered = true;

        [TimeSpanEditor]
        public float											Duration = 60;

		public Ingredient[]										Ingredients;

		/// <summary>Is recipe part of recipes known from start? All rcipes disabled by default.</summary>
		public bool												MustKnowToCraft
		{
			// Returns the learn-with-ingredients flag unchanged, so by default this is true.
			get { return LearnIfAllIngredientsWereEncountered; }
		}

		public string							Name
		{
			get
			{
				string result = null;
				if (EntityProduct != null)
					result = EntityProduct.Name;
				else
					result = ItemProduct.Item.Name;

				// As a side effect, caches the derived name into the base Name, and turns a null
				// product name into an empty string.
				return base.Name = result ?? string.Empty;
			}
			set
			{
				Debug.LogError("naming recipes not supported");
			}
		}

		public override string				GetName()
		{
			return Name;
		}

		public string							NameTr
		{
			get
			{
				if (EntityProduct != null)
					return EntityProduct.NameTr;

				// NOTE: Product is definitely set because EntityProduct is null, see name getter code.
				return ItemProduct.Item.NameTr;
			}
		}

		public override string				GetNameTr()
		{
			return NameTr;
		}

		#region overrides

		public sealed override DataDefinitionType Type { get { return DataDefinitionType.RECIPE; } }

		static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute) return MakeReferenceXmlCodec(DataDefinitionType.RECIPE);
			throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}

		private static XmlCodec GetCustomXmlCodec()
		{
			var serializerBuilder = new XmlVersionedSerializerBuilder(typeof(Recipe));
			// Name is dropped from the serialized fields because the getter always recomputes it
			// from the product.
			serializerBuilder.SerializedFields = PersistenceUtil.GetAutoSerializedFields(typeof(Recipe)).Where(x => !string.Equals(x.Name, "Name")).ToArray();
			var serializer = serializerBuilder.Build();
			return new XmlCodec(serializer.Deserialize, serializer.Serialize);
		}

		public override void OnAfterRegister()
		{
			foreach (var ingredient in Ingredients)
			{
				// After registration, a preset durability loss overwrites any authored
				// DurabilityDamage with a fixed absolute loss.
				if (ingredient.CraftEffect == IngredientCraftEffect.DurabilityLossPreset)
					ingredient.DurabilityDamage = new DurabilityLoss{ Type = DurabilityLossType.ABSOLUTE, Value = 10 };
			}
		}
		#endregion
	}
}
