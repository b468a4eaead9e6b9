/*
 * ItemPrototype is the editor-set item definition attached to an entity prototype. Its fields hold
 * stack size, equip, weapon and activation settings, and identity values such as ID, name, class
 * and max durability are read through from the owning EntityPrototype. SetupInstance gives each
 * new entity an Item module that points back at this prototype, with count 1, a random colour when
 * colour variants exist, and the default pickup flag. In XML an item is written as its numeric ID
 * and read back as a reference resolved through the database.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;
using ylands;

namespace ylands
{
	public class ItemPrototype : EntityPrototypeFacet, IDataDefinition
	{
        [UppercaseEditor] public string Description = string.Empty;

		/// <summary>
		/// Drives IsStackable (above 1), IsMutable and CanBreak, which are read by inventory
		/// merging, durability loss and breaking.
		/// </summary>
		[SliderEditor(1f, 999f)]
		public int MaxStackCount = 1;

		[HideInEditor]
		public float Reach = 1.5f;

		[Editor(Description = "When part of an entity lootlist this item will be added straight to player inventory (if there's space)")]
		public bool DropToInventory;

		[OptionalEditor(Name = "Action", Description = "Used instead of attack when this item is equipped")]
		public ActionUse AttackOverrideAction;

		[Editor(Name = "Interactions(->)")]
		public Interaction[] InteractionsAsSource;

		[Editor(Group = "Activation")]
		public bool ShowWhenActive;

		[Editor(Name = "Alternative parent", Group = "Activation")] 
		public bool EquipAlternativeParent;

		[Editor(Name = "Translation offset", Group = "Activation")] 
		public Vector3 EquipLinkTranslation = Vector3.zero;

		[Editor(Name = "Rotation offset", Group = "Activation")] 
		public Vector3 EquipLinkRotEuler = Vector3.zero;

		[Editor(Name = "Item scale", Group = "Activation")]
		public Vector3 EquipLinkScale = Vector3.one;

		[Editor(Name = "Pointing", Group = "Activation")]
		public PointingIK EquipPointingIK;

		[Editor(Name = "Slot", Group = "Equip")]
		public EquipmentSlot EquipSlot;

		[Editor(Group = "Equip")]
		public bool BlocksDamage;

		[Editor(Group = "Equip")]
		public float DamageBlockFactor = 1f;

		[OptionalEditor(Name = "Prefab", Group = "Equip")] 
		public PrefabReference EquipPrefab;

		[Editor(Group = "Equip", Description = "Hide hair for this headgear")]
		public bool HideHair;

		[Editor(Name = "On equip skills", Group = "Equip")]
		public PlayerAttribute[] OnEquipPassiveSkills;

		[Editor(Name = "On equip attributes", Group = "Equip")]
		public AttributeValuePair[] OnEquipPassiveAttributes;

		[Editor(Group = "Weapon")]
		public int WeaponDamage;

		[Editor(Group = "Weapon")]
		public DamageType WeaponDamageType;

		[Editor(Group = "Weapon")]
		public MeleeAttackAnimationType? MeleeAnimationOverride;

		[Editor(Name = "Cooldown", Group = "Weapon")]
		public float WeaponSpeed;

		public int DigStrength = 2;
		
		public bool CanHangInTheAir;

		public bool DefaultCanPickup = true;

		[Editor(Description = "What happens when you drag item from catalog to hotbar")]
		public ItemCatalogHotbarInteraction CatalogHotbarInteraction;

        public ActionUse ActionUse { get { return AttackOverrideAction; } }

		#region Custom XmlCodecs

		protected static ylands.persistence.XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			return new ylands.persistence.XmlCodec() {
				Writer = new ylands.persistence.XmlSerializer((obj, writer) => {
					var item = (ItemPrototype)obj;
					// A null prototype is written as ID 0.
					writer.WriteValue(item != null ? item.ID.m_Id : 0);
				}),
				Reader = new ylands.persistence.XmlDeserializer((reader, context) => {
					// The number read becomes an ITEM reference, which is passed to the database's
					// _GetOrPatchLater with the read context's graph.
					var reference = new DataDefinitionReference(DataDefinitionType.ITEM, new AssetID(reader.ReadContentAsInt()));
					return context.DB._GetOrPatchLater(reference, context.Graph);
				})
			};
		}
		#endregion

		public static AssetID UpdateAssetIdToCurrentVersion(AssetID inId, int fromYObjectVersion) {
			// IDs from data below version 26 use the pre-26 item map. All others go through the
			// entity ID upgrade with their version.
			if (fromYObjectVersion < 26) {
				return legacy.LegacyAssetIdMap.UpgradePre26LegacyItemId(inId);
			}
			return legacy.LegacyAssetIdMap.UpgradeEntityId(inId, fromYObjectVersion);
		}

        public override void SetupInstance(Entity newObject)
        {
            // Reuses an existing Item module if present and resets its prototype and count.
            Item item = newObject.GetOrAddModule<Item>();
            item.Prototype = this;
            item._count = 1;
            if (HasColorVariants)
            {
                item.CustomColor = CActorColorizer.GetRandomGeneralColor();
            }
            // Goes through SetFlags, so only the CanPickup bit changes.
            item.CanPickup = DefaultCanPickup;
        }

        void IDataDefinition.SetDB(IDataDefinitionProvider db)
		{
		}

		void IDataDefinition.OnBeginPlay()
		{
		}

        public bool Disabled { get { return EntityPrototype.Disabled; } }
        public AssetID ID { get { return EntityPrototype.ID; } }
        public ArtCategory ArtCategory { get { return EntityPrototype.ArtCategory; } }
        public TagSet Class { get { return EntityPrototype.Class; } }
        public int MaxDurability { get { return EntityPrototype.MaxHP; } }
        public string Name { get { return EntityPrototype.Name; } }
        public YAction Action { get { return AttackOverrideAction.Prototype; } }
        public ItemActionUseCost ActionUseCost { get { return AttackOverrideAction.Cost; } }
        public object ActionPayload { get { return AttackOverrideAction.Payload; } }
        /// <summary>
        /// One property, matching the single index 0 that Item.Flags uses.
        /// </summary>
        public override int ReservedPropertyCount { get { return 1; } }

        /// <summary>
        /// For example, MaxStackCount 1 with MaxHP 100 is non-stackable, mutable, breakable and
        /// repairable. MaxStackCount 50 is stackable and never breaks.
        /// </summary>
        public bool IsStackable { get {  return MaxStackCount > 1; } }
        public bool IsMutable { get { return !IsStackable; } }
        public bool CanBreak { get { return MaxStackCount == 1 && MaxDurability > 0; } }
        public bool CanBeRepaired { get { return CanBreak; } }

        public override string ToString()
        {
            return this.EntityPrototype.ToString();
        }

        AssetID IDataDefinition.GetID()
        {
            return ID;
        }

        string IDataDefinition.GetName()
        {
            return Name;
        }

        DataDefinitionType IDataDefinition.GetDefinitionType()
        {
            return DataDefinitionType.ITEM;
        }

        void IDataDefinition.SetID(AssetID id)
        {
            // The ID always comes from EntityPrototype, so it cannot be set here.
            throw new Exception("can't set id directly on this");
        }

        bool IDataDefinition.GetDisabled()
        {
            return Disabled;
        }

        public bool HasColorVariants { get { return EntityPrototype.HasColorVariants; } }
        public ETextureColors? DyeColor;

		[Editor(Description="Default color of colorable items")]
        public ETextureColors DefaultColor;

        public string GetNameTr() { return NameTr; }
        /// <summary>
        /// Localised through EntityGlobalization. Name gives the entity prototype's raw name.
        /// </summary>
        public string NameTr { get { return EntityGlobalization.GetLocalizedName(this); } }
        public string DescriptionTr { get { return EntityGlobalization.GetLocalizedDescription(this); } }

		public enum PointingIK
		{
			None,
			CameraDirection
		}
    }


	public class ItemIDAttribute : ReferenceEditorAttribute {}
}
