/*
 * Holds the design data for one entity kind: prefabs, facets, interactions, durability, drop list
 * and placement settings. After registration it derives runtime flags from the first world prefab.
 * It also forwards registration and play start to each facet and totals the properties the facets
 * reserve. XML loading re-links every facet to its prototype after deserialization.
 */
using System.Linq;
using UnityEngine;
using ylands;
using ylands.persistence;
using ylands.scripts;
using System;
using ylands.legacy;

namespace ylands {
	public class EntityPrototype : DataDefinition {

		/// <summary>
		/// The values are used directly as catapult damage by GetCatapultDamage, so MEDIUM yields
		/// 500.
		/// </summary>
		public enum Destruction_Factor {
			ZERO_DAMAGE = 0,
			SMALL = 50,
			MEDIUM = 500,
			LARGE = 8000
		}

		public bool EnableFocusHighlight = true;

		[TrendingTagEditor(Name = "Trending", CustomOrder = -2)]
		public int TrendingVersion = 0;

		[Editor(Name = "Tags")]
		public TagSet Class;
		public ArtCategory ArtCategory;

		public PrefabReference[] WorldPrefabs;

		[OptionalEditor]
		public PrefabReference UiPrefabOverride = default(PrefabReference);

		public bool ForceMeshCombining = false;
		[FieldNameAlias("Modules"), Editor(Expand = ExpandState.Expanded)]
		public EntityPrototypeFacet[] Facets = EmptyArray<EntityPrototypeFacet>.Instance;

		[Editor(Name = "(->)Interactions")]
		public Interaction[] Interactions;

		[HideInEditor]
		public VectorI3 GridDimensions;
		[HideInEditor]
		public bool[] GridCollisions;

		public bool DigFlag = false;

		[Editor(Name = "HP/Durability"), FieldNameAlias("InitialHP")]
		public int MaxHP;
		public float Weight = 0;
		
		[FieldNameAlias("DropList")]
		public ItemCountPair[] SourceElements;
		[Editor(Expand = ExpandState.Collapsed)]
		public DamageMitigation Resistances;

		public Destruction_Factor DestructionFactor = Destruction_Factor.SMALL;

		public bool CanBeUsedWhenPlacedAskew = true;

		private int _facetPropertyCount = 0;
		public PlacerBusinessLogic.TerrainRequired RequiredTerrain;

		[HideInEditor]
		public string LegacyDeserializerName;

		public EntityPrototype() { }

		[HideInEditor]
		public int GetCatapultDamage() {
			Destruction_Factor factor = this.DestructionFactor;
			return (int)factor;
		}

		public float DDFactor { get; set; }

		#region design data wrapper
		public virtual Entity New() {
			return new Entity();
		}

		/// <summary>
		/// Base entity properties; GetTotalPropertyCount adds facet ones only after OnAfterRegister
		/// has summed them, and before that the facet share is 0.
		/// </summary>
		protected virtual int PropertyCount { get { return 2; } }

		public int GetEnitityPropertyCount() {
			return PropertyCount;
		}

		public int GetTotalPropertyCount() {
			return PropertyCount + _facetPropertyCount;
		}
		#endregion

		#region runtime resolved values
		/// <summary>
		/// Bits from ERuntimeFlags, set only in OnAfterRegister and never cleared.
		/// </summary>
		private uint RuntimeFlags { get; set; }

		protected enum ERuntimeFlags : uint {
			HasColorVariants = 1u << 0,
			HasLightSources = 1u << 1,
		}

		public bool HasColorVariants { get { return (RuntimeFlags & (uint)ERuntimeFlags.HasColorVariants) != 0; } }
		public bool HasLightSources { get { return (RuntimeFlags & (uint)ERuntimeFlags.HasLightSources) != 0; } }
		#endregion

		public static int ID_DISPLAY_BLOCK = 2159;

		/// <summary>
		/// Returns the first facet assignable to T, subclasses included, or null when none matches.
		/// </summary>
		public T GetFacet<T>() where T : EntityPrototypeFacet {
			for(int i = 0; i < Facets.Length; ++i) {
				if(Facets[i] is T) {
					return (T)Facets[i];
				}
			}
			return null;
		}

		public static AssetID UpdateAssetIdToCurrentVersion(AssetID inId, int fromYObjectVersion) {
			return LegacyAssetIdMap.UpgradeEntityId(inId, fromYObjectVersion);
		}

		public override string ToString() {
			return string.Format("{0}@{1} {2}", Name, ID.ToString(), GetType().ToString());
		}

		/// <summary>
		/// Only WorldPrefabs[0] is inspected: a ColorableObjectScript on its root sets
		/// HasColorVariants, and a Light anywhere below sets HasLightSources. Facets register
		/// before their reserved counts are summed. The sum is reset first, so a repeated call does
		/// not double it.
		/// </summary>
		public override void OnAfterRegister() {
			if (WorldPrefabs.Length > 0) {
				var prefab = WorldPrefabs[0].Prefab;
				var colorable = prefab.GetComponent<ColorableObjectScript>();
				if (colorable) {
					RuntimeFlags |= (uint)ERuntimeFlags.HasColorVariants;
				}
				if (prefab.GetComponentInChildren<Light>()) {
					RuntimeFlags |= (uint)ERuntimeFlags.HasLightSources;
				}
			}

			for (int i = 0; i < Facets.Length; ++i) {
				Facets[i].OnAfterRegister();
			}

			_facetPropertyCount = 0;
			for (int i = 0; i < Facets.Length; ++i) {
				_facetPropertyCount += Facets[i].ReservedPropertyCount;
			}
		}

		public override void OnBeginPlay() {
			for (int i = 0; i < Facets.Length; ++i) {
				Facets[i].OnBeginPlay();
			}
		}

		/// <summary>
		/// Points every facet back at proto; BuildEntityXmlCodec runs this after each XML
		/// deserialization.
		/// </summary>
		public static void FixupFacetPointers(EntityPrototype proto) {
			for (int i = 0; i < proto.Facets.Length; ++i) {
				proto.Facets[i].EntityPrototype = proto;
			}
		}

		/// <summary>
		/// Only reference bindings are supported, written as ENTITY references; anything else
		/// throws.
		/// </summary>
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			if (pa is SerializeAsReferenceAttribute) {
				return MakeReferenceXmlCodec(DataDefinitionType.ENTITY);
			}
			throw new Exception($"no codec for binding of type {pa.GetType()}");
		}

		public sealed override DataDefinitionType Type => DataDefinitionType.ENTITY;

		protected static XmlCodec BuildEntityXmlCodec(Type type) {
			var x = new XmlVersionedSerializerBuilder(type);
			x.PostDeserialize = ctx => {
				EntityPrototype.FixupFacetPointers((EntityPrototype)ctx.Instance);
			};
			var d = x.Build();
			return new XmlCodec {
				Writer = new XmlSerializer(d.Serialize),
				Reader = new XmlDeserializer(d.Deserialize),
			};
		}

		static XmlCodec GetCustomXmlCodec() {
			return BuildEntityXmlCodec(typeof(EntityPrototype));
		}

		public string NameTr => EntityGlobalization.GetLocalizedName(this);

		/// <summary>
		/// Options are checked in array order. The first wins that matches the category set, or has
		/// no valid class when considerAny is set, and whose action agrees to be offered. On false,
		/// selection stays default.
		/// </summary>
		public static bool SelectInteraction(Interaction[] options, TagSet categorySet, Player context, ActionTarget target, out Interaction selection, bool considerAny) {
			selection = default(Interaction);

			for (int i = 0; i < options.Length; ++i) {
				var other = options[i];
				var action = other.Action;

				if (((!other.SupportedClass.IsValid) && considerAny) || categorySet.Contains(other.SupportedClass)) {
					if (action.ShouldOfferAsAction(context, target)) {
						selection = other;
						return true;
					}
				}
			}

			return false;
		}

		public override string GetNameTr() {
			return NameTr;
		}


		/// <summary>
		/// Set only at runtime and not serialized; a non-null link marks the prototype as internal
		/// to a spawn chain.
		/// </summary>
		[NonSerialized]
		private SpawnChainLink m_ParentLink = null;

		public SpawnChainLink ParentLink {
			get { return m_ParentLink; }
			set { m_ParentLink = value; }
		}

		public bool IsSpawnChainInternal {
			get { return m_ParentLink != null; }
		}
	}

	public class EntityIDAttribute : ReferenceEditorAttribute {

	}
}
