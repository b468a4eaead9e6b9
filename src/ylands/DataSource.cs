/*
 * Loads game definitions from XML text resources into per-kind dictionaries keyed by integer ID.
 * Each definition is mirrored in one combined map keyed by definition type and ID, and lookups are
 * served from both. InitSingleton calls __LoadAll once, which creates the shared collections,
 * loads tags and resolves their cross-references, then loads every other kind in a fixed order and
 * resolves references that pointed at definitions not yet loaded. _GetOrPatchLater queues such
 * unresolved references and _ResolvePendingPatches writes them back. Derived caches are built
 * afterwards: catalog item instances per entity variant, an inventory container entity per tag and
 * an entity-to-catalog-group map, and then every definition gets its begin-play callback.
 */
using Base.Assets;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using ylands.persistence;
using ylands.legacy;
using Debug = UnityEngine.Debug;

namespace ylands
{
	/// <summary>
	/// Database of certain definition types.
	/// This object is the container that contains the basic parameters for
	/// specification objects and provides access to them.
	/// </summary>
	public class DataSource : IDataDefinitionProvider
	{
		/// <summary>
		/// The map stores lambdas instead of the dictionaries, because every field is still null
		/// here and each loader later replaces its dictionary with a new instance; invoking the
		/// lambda at registration time reads whichever dictionary the field holds then. Only
		/// __RegisterDefinitionSlowDynamic consults this map.
		/// </summary>
		public DataSource()
		{
			// poor-man's dynamic registry. just add type entries here, no other changes required.
			// make sure, generic parameters and parameter types match functions below!
			// no other function calls are required.
			_assetRegistries = new Dictionary<Type, Func<IDictionary>> {
				{ typeof(TagInfo), () => m_Tags },
				{ typeof(StatusEffect), () => m_StatusEffects },

				{ typeof(ItemPrototype), () => _items },
				{ typeof(EntityPrototype), () => _entities },
				{ typeof(Recipe), () => m_Recipes },
				{ typeof(Workstation), () => m_Workstations },
				{ typeof(YAction), () => m_Actions },
				{ typeof(EntityEvent), () => m_EntityEvents },
				{ typeof(SpawnChain), () => m_SpawnChains },
				{ typeof(ArtKit), () => m_ArtKits},
				{ typeof(ArtKitBundle), () => m_ArtKitBundles},
				{ typeof(HeatInteraction), () => m_HeatInteractions },

				{ typeof(GlobalHeatDefinition), () => m_GlobalHeatDefinitions },
				{ typeof(GlobalAIDefinition), () => m_GlobalAIDefinitions },
				{ typeof(SpawnDefinition), () => m_SpawnDefinitions },
				{ typeof(RandomEncounter), () => m_RandomEncounters },

				{ typeof(YNoise), () => m_Noises },
				{ typeof(BiomeArea), () => m_BiomeAreas },
				{ typeof(Biome), () => m_Biomes },
				{ typeof(Biotope), () => m_Biotopes },
				{ typeof(LandscapeDefinition), () => m_Landscapes },
				{ typeof(CaveDefinition), () => m_Caves },
				{ typeof(CaveStructure), () => m_CaveStructures },
				{ typeof(CaveStructurePart), () => m_CaveParts },
				{ typeof(CaveStructurePassageRule), () => m_CaveRules },
				{ typeof(CaveStructureShape), () => m_CaveShapes },

				{ typeof(Voxel), () => m_Voxels },
				{ typeof(Vein), () => m_Veins },
				{ typeof(YlandTheme), () => m_YlandThemes },
				{ typeof(AmbientAudio), () => m_AmbientAudios },
				{ typeof(SoundEffect), () => m_SoundEffects },
				{ typeof(ParticleEffect), () => m_ParticleEffects },
				{ typeof(CatalogItemGroup), () => m_CatalogItemGroups },
				{ typeof(GameLogicPrototype), () => m_GameLogics },
			};
		}

		/// <summary>
		/// Indexed by the low byte of a voxel ID, so GetVoxel(byte) is a plain array read with no
		/// dictionary lookup. Slots for IDs never loaded stay null. Byte values run from 0 to 255,
		/// so the array holds 256 entries, one for every byte value.
		/// </summary>
		private readonly Voxel[] _fastVoxelAccess = new Voxel[256];

		/// <summary>
		/// Walks every registered definition and keeps those whose runtime type is the given type
		/// or derives from or implements it, so passing a base class or interface collects several
		/// kinds at once. Cost is linear in the total number of definitions; a new list is returned
		/// on each call, empty when nothing matches.
		/// </summary>
		public List<IDataDefinition> GetDefinitionsOfType(Type type)
		{
			var result = new List<IDataDefinition>();
			foreach (var d in _allDefinitions.Values)
			{
				if (type.IsAssignableFrom(d.GetType()))
				{
					result.Add(d);
				}
			}
			return result;
		}

		/// <summary>
		/// Each enumeration here is a live view over a backing dictionary's values, so it reflects
		/// later registrations and removals, and changing the dictionary while a caller enumerates
		/// it throws. Before the matching loader has run the field is null and reading the property
		/// throws.
		/// </summary>
		public IEnumerable<IDataDefinition> AllDefinitions { get { return _allDefinitions.Values; } }
		public IEnumerable<Recipe> Recipes { get { return m_Recipes.Values; } }
		public IEnumerable<Workstation> Workstations { get { return m_Workstations.Values; } }
		public IEnumerable<ArtKit> ArtKits { get { return m_ArtKits.Values; } }
		public IEnumerable<ArtKitBundle> ArtKitBundles { get { return m_ArtKitBundles.Values; } }
		public IEnumerable<SpawnChain> SpawnChains { get { return m_SpawnChains.Values; } }
		public IEnumerable<YAction> Actions { get { return m_Actions.Values; } }
		public IEnumerable<EntityEvent> EntityEvents { get { return m_EntityEvents.Values; } }
		public IEnumerable<EntityPrototype> Entities { get { return _entities.Values; } }
		public IEnumerable<ItemPrototype> Items { get { return _items.Values; } }
		public IEnumerable<HeatInteraction> HeatInteractions { get { return m_HeatInteractions.Values; } }
		public IEnumerable<GlobalHeatDefinition> GlobalHeatDefinitions { get { return m_GlobalHeatDefinitions.Values; } }
		public IEnumerable<GlobalAIDefinition> GlobalAIDefinitions { get { return m_GlobalAIDefinitions.Values; } }
		public IEnumerable<SpawnDefinition> SpawnDefinitions { get { return m_SpawnDefinitions.Values; } }
		public IEnumerable<RandomEncounter> RandomEncounters { get { return m_RandomEncounters.Values; } }
		public IEnumerable<YNoise> Noises { get { return m_Noises.Values; } }
		public IEnumerable<BiomeArea> BiomeAreas { get { return m_BiomeAreas.Values; } }
		public IEnumerable<Biome> Biomes { get { return m_Biomes.Values; } }
		public IEnumerable<Biotope> Biotopes { get { return m_Biotopes.Values; } }
		public IEnumerable<LandscapeDefinition> Landscapes { get { return m_Landscapes.Values; } }
		public IEnumerable<CaveDefinition> Caves { get { return m_Caves.Values; } }
		public IEnumerable<CaveStructure> CaveStructures { get { return m_CaveStructures.Values; } }
		public IEnumerable<CaveStructurePart> CaveParts { get { return m_CaveParts.Values; } }
		public IEnumerable<CaveStructurePassageRule> CaveRules { get { return m_CaveRules.Values; } }
		public IEnumerable<CaveStructureShape> CavePassages { get { return m_CaveShapes.Values; } }
		public IEnumerable<Voxel> Voxels { get { return m_Voxels.Values; } }
		public IEnumerable<Vein> Veins { get { return m_Veins.Values; } }
		public IEnumerable<YlandTheme> YlandThemes { get { return m_YlandThemes.Values; } }
		public IEnumerable<AmbientAudio> AmbientAudios { get { return m_AmbientAudios.Values; } }
		public IEnumerable<SoundEffect> SoundEffects { get { return m_SoundEffects.Values; } }
		public IEnumerable<ParticleEffect> ParticleEffects { get { return m_ParticleEffects.Values; } }
		public IEnumerable<CatalogItemGroup> CatalogItemGroups { get { return m_CatalogItemGroups.Values; } }
		public IEnumerable<StatusEffect> StatusEffects { get { return m_StatusEffects.Values; } }
		public IEnumerable<TagInfo> Tags { get { return m_Tags.Values; } }
		/// <summary>
		/// These two hold single objects rather than collections; their loaders fall back to a
		/// default object when loading, parsing or casting the resource throws.
		/// </summary>
		public ArtPresets ArtPresets { get { return m_ArtPresets; } }
		public RandomEncounterSettings RandomEncounterSettings { get { return m_RandomEncounterSettings; } }
		public IEnumerable<GameLogicPrototype> GameLogics { get { return m_GameLogics.Values; } }
		/// <summary>
		/// Set by __LoadActiveItemWearAndTear, the first loader __LoadAll runs; a failed load
		/// leaves a default-constructed instance here.
		/// </summary>
		public ActiveItemWearAndTear ItemWearAndTearInfo { get; private set; }

		public int BiotopesCount { get { return m_Biotopes.Count; } }

		public int SpawnChainsCount
		{
			get
			{
				return m_SpawnChains.Count;
			}
		}

		public int ItemsCount
		{
			get
			{
				return _items.Count;
			}
		}

		public int RecipesCount
		{
			get
			{
				return m_Recipes.Count;
			}
		}

		/// <summary>
		/// Null until InitializeCatalogItems has filled _catalogItems, which it skips in the editor
		/// outside play mode; reading it before then throws.
		/// </summary>
		public IEnumerable<Item> CatalogItems { get { return _catalogItems.Values; } }

		/// <summary>
		/// Delegates to the ID overload; proto must be non-null because its ID is read directly.
		/// </summary>
		public CatalogItemGroup GetContainingGroup(EntityPrototype proto)
		{
			return GetContainingGroup(proto.ID);
		}

		/// <summary>
		/// Reads the map built by SetupEntityToCatalogGroupMap near the end of __LoadAll; an entity
		/// that belongs to no group gives null.
		/// </summary>
		public CatalogItemGroup GetContainingGroup(AssetID entityPrototypeId)
		{
			CatalogItemGroup result;
			_entityToGroup.TryGetValue(entityPrototypeId, out result);
			return result;
		}

		/// <summary>
		/// Returns the shared catalog instance for one prototype, prefab index and colour
		/// combination, or null for a variant that was never listed. _catalogItems must already
		/// exist.
		/// </summary>
		public Item GetItemVariantInstance(EntityVariantId id)
		{
			Item catalogItem;
			_catalogItems.TryGetValue(id, out catalogItem);
			return catalogItem;
		}

		/// <summary>
		/// Like the other ID getters below, this casts the AssetID to int and uses TryGetValue, so
		/// an unknown ID leaves the out value at its default and returns null instead of throwing.
		/// </summary>
		public StatusEffect GetStatusEffect(AssetID id)
		{
			StatusEffect se;
			m_StatusEffects.TryGetValue((int)id, out se);
			return se;
		}

		/// <summary>
		/// The key combines definition type and ID, so the same numeric ID under two different
		/// types refers to two separate entries.
		/// </summary>
		public IDataDefinition GetDataDefinition(DataDefinitionReference definitionReference)
		{
			IDataDefinition result;
			_allDefinitions.TryGetValue(definitionReference, out result);
			return result;
		}

		public IEnumerable<KeyValuePair<DataDefinitionReference, List<PatchEntry>>> PendingPatchReferences { get { return _pendingPatchReferences; } }

		/// <summary>
		/// Used while deserializing a reference to another definition. An empty reference gives
		/// null, and a registered one is returned at once. For a reference not yet registered, it
		/// records the root holder (element 0, so the list must not be empty) and the minimal value
		/// path, then returns null, so the field stays null until _ResolvePendingPatches writes the
		/// definition through that path. All references to the same missing definition share one
		/// list.
		/// </summary>
		public object _GetOrPatchLater(DataDefinitionReference data, List<ValueHolder> valueDestination)
		{
			if (data.IsEmpty)
				return null;

			var definition = GetDataDefinition(data);
			if (null == definition)
			{
				List<PatchEntry> patchList;
				_pendingPatchReferences.TryGetValue(data, out patchList);

				if (null == patchList)
				{
					// The chained assignment stores the new list in the dictionary and in the
					// local at once, so the Add below lands in the list the dictionary keeps.
					_pendingPatchReferences[data] = patchList = new List<PatchEntry>();
				}

				var patchEntry = new PatchEntry() {
					Destination = valueDestination[0].Holder,
					Path = ValueHolder.ExtractMinimal(valueDestination),
				};
				patchList.Add(patchEntry);
			}

			return definition;
		}

		// patch all helpers that use our ID system. caller has to make sure the
		// type stays identical. we _might_ know the type for the default access
		// though.
		public void _ResolvePendingPatches()
		{
			// A new dictionary is built instead of removing entries from the one being enumerated,
			// which would throw inside the foreach.
			var stillPending = new Dictionary<DataDefinitionReference, List<PatchEntry>>();

			foreach (var patchable in _pendingPatchReferences)
			{
				var id = patchable.Key;
				IDataDefinition definition;
				if (_allDefinitions.TryGetValue(id, out definition))
				{
					foreach (var patchEntry in patchable.Value)
					{
						// Each recorded path receives the now-registered definition; entries
						// resolved here are dropped because they are not copied into stillPending.
						ValueHolder.SetValue(patchEntry.Path, definition);
					}
				}
				else
				{
					stillPending[patchable.Key] = patchable.Value;
				}
			}

			// Unresolved references survive this call, so the second call in __LoadAll can still
			// resolve references queued during the tag pass.
			_pendingPatchReferences = stillPending;

			// Any recipe that still points at a missing definition is unregistered from both
			// m_Recipes and _allDefinitions; for example, if recipe 12 refers to an item that no
			// file defines, GetRecipe(12) returns null afterwards. Destinations of other types
			// stay registered with the field left null, and the entries themselves stay queued.
			if (_pendingPatchReferences.Count > 0)
			{
				foreach (var patchableRef in _pendingPatchReferences)
				{
					foreach (var patchEntry in patchableRef.Value)
					{
						var recipe = patchEntry.Destination as Recipe;
						if (null != recipe)
						{
							m_Recipes.Remove((int)recipe.ID);
							_allDefinitions.Remove(new DataDefinitionReference(recipe.Type, recipe.ID));
						}
					}
				}
			}
		}

		/// <summary>
		/// One context is reused for every parse and is created lazily with this DataSource as its
		/// provider. It throws when the context's Graph is not empty, so each caller must leave it
		/// empty, and RootObject is reset on every call.
		/// </summary>
		public persistence.Context _GetLoadContextChecked()
		{
			if (null == _loadContext)
			{
				_loadContext = new persistence.Context(this, null);
			}
			else if (_loadContext.Graph.Count != 0)
			{
				throw new Exception("non empty load context");
			}

			_loadContext.RootObject = null;
			return _loadContext;
		}


		/// <summary>
		/// Checks the per-item cache first, then looks for an interaction whose Source is this
		/// exact item, and only then for the first interaction whose valid SourceTag is in the
		/// item's entity class. The first hit is cached by item ID. A miss is not cached, so an
		/// item with no match rescans every interaction on each call. A null item returns null.
		/// </summary>
		public HeatInteraction GetHeatInteractionForItem(ItemPrototype item)
		{
			HeatInteraction result = null;
			// When the cache lookup succeeds, result already holds the cached interaction and
			// control falls through to the return.
			if (item != null && !_resolvedItemToHeatInteraction.TryGetValue((int)item.ID, out result))
			{
				foreach (var interaction in m_HeatInteractions.Values)
				{
					if (interaction.Source == item)
					{
						var temp = interaction;
						// required to make sure exactly this item goes into the cache,
						// not something later assigned to 'result'
						_resolvedItemToHeatInteraction[(int)item.ID] = temp;
						return temp;
					}
				}

				// The tag search starts only after the direct search has checked every
				// interaction, so a direct Source match wins even over a tag match that comes
				// earlier in dictionary order.
				foreach (var interaction in m_HeatInteractions.Values)
				{
					if (interaction.SourceTag.IsValid && item.EntityPrototype.Class.Contains(interaction.SourceTag))
					{
						var temp = interaction;
						// required to make sure exactly this item goes into the cache,
						// not something later assigned to 'result'
						_resolvedItemToHeatInteraction[(int)item.ID] = temp;
						return temp;
					}
				}
			}
			return result;
		}

		public HeatInteraction GetHeatInteraction(AssetID id)
		{
			HeatInteraction i;
			m_HeatInteractions.TryGetValue((int)id, out i);
			return i;
		}

		public GlobalHeatDefinition GetGlobalHeatDefinition(AssetID id)
		{
			GlobalHeatDefinition i;
			m_GlobalHeatDefinitions.TryGetValue((int)id, out i);
			return i;
		}

		public GlobalAIDefinition GetGlobalAIDefinition(AssetID id)
		{
			GlobalAIDefinition i;
			m_GlobalAIDefinitions.TryGetValue((int)id, out i);
			return i;
		}

		public SpawnDefinition GetSpawnDefinition(AssetID id)
		{
			SpawnDefinition i;
			m_SpawnDefinitions.TryGetValue((int)id, out i);
			return i;
		}

		public RandomEncounter GetRandomEncounter(AssetID id)
		{
			RandomEncounter i;
			m_RandomEncounters.TryGetValue((int)id, out i);
			return i;
		}

		public YNoise GetNoise(AssetID id)
		{
			YNoise i;
			m_Noises.TryGetValue((int)id, out i);
			return i;
		}

		public BiomeArea GetBiomeArea(AssetID id)
		{
			BiomeArea area;
			m_BiomeAreas.TryGetValue((int)id, out area);
			return area;
		}

		public TagInfo GetTagInfo(AssetID id)
		{
			TagInfo t;
			m_Tags.TryGetValue((int)id, out t);
			return t;
		}

		public CatalogItemGroup GetCatalogItemGroup(AssetID id)
		{
			CatalogItemGroup result;
			m_CatalogItemGroups.TryGetValue((int)id, out result);
			return result;
		}

		public Biome GetBiome(AssetID id)
		{
			Biome bio;
			m_Biomes.TryGetValue((int)id, out bio);
			return bio;
		}

		public YlandTheme GetYlandTheme(AssetID id)
		{
			YlandTheme theme;
			m_YlandThemes.TryGetValue((int)id, out theme);
			return theme;
		}

		public Biotope GetBiotope(AssetID id)
		{
			Biotope biotope;
			m_Biotopes.TryGetValue((int)id, out biotope);
			return biotope;
		}

		public LandscapeDefinition GetLandscape(AssetID id)
		{
			LandscapeDefinition l;
			m_Landscapes.TryGetValue((int)id, out l);
			return l;
		}

		public CaveDefinition GetCave(AssetID id)
		{
			CaveDefinition l;
			m_Caves.TryGetValue((int)id, out l);
			return l;
		}

		public CaveStructure GetCaveStructure(AssetID id)
		{
			CaveStructure l;
			m_CaveStructures.TryGetValue((int)id, out l);
			return l;
		}

		public CaveStructurePart GetCavePart(AssetID id)
		{
			CaveStructurePart l;
			m_CaveParts.TryGetValue((int)id, out l);
			return l;
		}

		public CaveStructurePassageRule GetCaveRule(AssetID id)
		{
			CaveStructurePassageRule l;
			m_CaveRules.TryGetValue((int)id, out l);
			return l;
		}

		public CaveStructureShape GetCavePassage(AssetID id)
		{
			CaveStructureShape l;
			m_CaveShapes.TryGetValue((int)id, out l);
			return l;
		}

		/// <summary>
		/// Only the low byte of the ID is kept; for example, an ID whose m_Id is 300 reads slot 44
		/// (300 minus 256).
		/// </summary>
		public Voxel GetVoxel(AssetID id)
		{
			return GetVoxel((byte)id.m_Id);
		}

		public Voxel GetVoxel(byte id)
		{
			// A byte index always falls within the 256-slot array, so this cannot go out of range;
			// slots for voxels that were never loaded return null.
			return _fastVoxelAccess[id];
		}

		public Vein GetVein(AssetID id)
		{
			Vein v;
			m_Veins.TryGetValue((int)id, out v);
			return v;
		}

		public AmbientAudio GetAmbientAudio(AssetID id)
		{
			AmbientAudio h;
			m_AmbientAudios.TryGetValue((int)id, out h);
			return h;
		}

		public SoundEffect GetSoundEffect(AssetID id)
		{
			SoundEffect h;
			m_SoundEffects.TryGetValue((int)id, out h);
			return h;
		}

		public ParticleEffect GetParticleEffect(AssetID id)
		{
			ParticleEffect h;
			m_ParticleEffects.TryGetValue((int)id, out h);
			return h;
		}

		public EntityPrototype GetEntity(AssetID id)
		{
			EntityPrototype p;
			_entities.TryGetValue((int)id, out p);
			return p;
		}

		/// <summary>
		/// Filled by __LoadVirtualContainers, which maps each tag to at most one entity; an
		/// unmapped tag gives null.
		/// </summary>
		public EntityPrototype GetInventoryContainerEntityForTag(TagInfo tag)
		{
			EntityPrototype p;
			_inventoryContainers.TryGetValue(tag, out p);
			return p;
		}

		public YAction GetAction(AssetID id)
		{
			YAction a;
			m_Actions.TryGetValue((int)id, out a);
			return a;
		}

		public EntityEvent GetEntityEvent(AssetID id)
		{
			EntityEvent a;
			m_EntityEvents.TryGetValue((int)id, out a);
			return a;
		}

		/// <summary>
		/// The only getter that checks its dictionary for null, so it returns null before
		/// __InitializeMainCollections has run instead of throwing.
		/// </summary>
		public ItemPrototype GetItem(AssetID id)
		{
			if (null == _items) return null;
			ItemPrototype t;
			_items.TryGetValue((int)id, out t);
			return t;
		}

		public SpawnChain GetSC(AssetID id)
		{
			SpawnChain sc;
			m_SpawnChains.TryGetValue((int)id, out sc);
			return sc;
		}

		public Recipe GetRecipe(AssetID id)
		{
			Recipe r;
			m_Recipes.TryGetValue((int)id, out r);
			return r;
		}

		public Workstation GetWorkstation(AssetID id)
		{
			Workstation r;
			m_Workstations.TryGetValue((int)id, out r);
			return r;
		}

		public ArtKit GetArtKit(AssetID id)
		{
			ArtKit r;
			m_ArtKits.TryGetValue((int) id, out r);
			return r;
		}

		public ArtKitBundle GetArtKitBundle(AssetID id)
		{
			ArtKitBundle r;
			m_ArtKitBundles.TryGetValue((int) id, out r);
			return r;
		}

		public GameLogicPrototype GetGameLogic(AssetID id)
		{
			GameLogicPrototype r;
			m_GameLogics.TryGetValue((int) id, out r);
			return r;
		}

		/// <summary>
		/// The explicit interface implementations route through the typed public getters and return
		/// the result as IDataDefinition.
		/// </summary>
		IDataDefinition IDataDefinitionProvider.GetTagInfo(AssetID id)
		{
			return GetTagInfo(id);
		}

		IDataDefinition IDataDefinitionProvider.GetSC(AssetID id)
		{
			return GetSC(id);
		}

		#region Catalog Logic
		/// <summary>
		/// Builds one catalog instance with a full stack, the given colour, the world prefab at
		/// prefabIndex (which must index WorldPrefabs) and the immutable-reference flag. It stores
		/// the instance under the prototype ID plus variant descriptor, overwriting any earlier
		/// entry with the same key.
		/// </summary>
		private static void AddCatalogReferece(Dictionary<EntityVariantId, Item> dict, ItemPrototype proto, int prefabIndex, ETextureColors color)
		{
			var itemInstance = Item.Create(proto, proto.MaxStackCount);
			itemInstance.CustomColor = color;
			itemInstance.Entity.Prefab = proto.EntityPrototype.WorldPrefabs[prefabIndex];
			itemInstance.SetFlags(ItemFlags.ImmutableCatalogReference, true);
			dict[new EntityVariantId(proto.ID, new EntityVariantDescriptor(prefabIndex, color))] = itemInstance;
		}
		/// <summary>
		/// Runs its body at most once per instance because of the null check. InitSingleton calls
		/// it on every invocation, so a call made after entering play mode fills a dictionary that
		/// an edit-mode load left null. Every variant that EntityUtility lists for each item
		/// prototype becomes one entry.
		/// </summary>
		private void InitializeCatalogItems()
		{
			if (Application.isEditor && !Application.isPlaying) return;
			if (null != _catalogItems) return;
			_catalogItems = new Dictionary<EntityVariantId, Item>();
			foreach (var proto in Items)
			{
				foreach (var variantDescr in EntityUtility.ListEntityVariants(proto.EntityPrototype))
				{
					AddCatalogReferece(_catalogItems, proto, variantDescr.PrefabIndex, variantDescr.Colors);
				}
			}
		}
		#endregion

		/// <summary>
		/// m_PlayBegun is static, so the guard spans instances: while the flag stays true, a new
		/// instance created by Reload does not call OnBeginPlay on its definitions.
		/// </summary>
		private void FireBeginPlay()
		{
			if (m_PlayBegun)
				return;
			m_PlayBegun = true;
			foreach (var definition in _allDefinitions.Values)
			{
				definition.OnBeginPlay();
			}
		}

		// really early required construction work
		public void __InitializeTags()
		{
			// tag loader requires both internal datastructures and external resources to be ready.
			// so we need to partially initialize the internals for tag resolution
			// and afterwards we can load tags.
			__LoadTags();
			// patch all tags that reference other tags
			_ResolvePendingPatches();
			// Runtime tag values are initialized from the full, already patched tag set, and
			// KnownTags loads only after that.
			Tag.InitializeRuntimeTagValues(m_Tags.Values);
			KnownTags.Load();
		}

		/// <summary>
		/// Replaces the combined map, the pending-patch queue, the entity and item maps and the
		/// container map with empty ones. This must run before any registration, because
		/// RegisterDefinition writes into _allDefinitions; each other kind's dictionary is created
		/// by its own loader.
		/// </summary>
		public void __InitializeMainCollections()
		{
			_allDefinitions = new Dictionary<DataDefinitionReference, IDataDefinition>();
			_pendingPatchReferences = new Dictionary<DataDefinitionReference, List<PatchEntry>>();
			_items = new Dictionary<int, ItemPrototype>();
			_entities = new Dictionary<int, EntityPrototype>();
			_inventoryContainers = new Dictionary<TagInfo, EntityPrototype>();
		}

		/// <summary>
		/// Rebuilt from scratch on each call. Null members are skipped, and an entity listed in
		/// several groups maps to whichever of those groups is iterated last.
		/// </summary>
		private void SetupEntityToCatalogGroupMap()
		{
			_entityToGroup = new Dictionary<AssetID, CatalogItemGroup>();
			foreach (var group in m_CatalogItemGroups.Values)
			{
				foreach (var member in group.Members)
				{
					if (member != null)
						_entityToGroup[member.ID] = group;
				}
			}
		}

		/// <summary>
		/// Registries and the wear-and-tear settings come first, then the shared collections, then
		/// tags, because everything after them may refer to tags. References routed through
		/// _GetOrPatchLater to kinds loaded later stay null until the final resolve pass below. Art
		/// presets follow art kits because their fallback reads a loaded bundle.
		/// </summary>
		public void __LoadAll()
		{
			PrefabDb = new PrefabRegistry();
			AudioClipSetDb = new AudioClipSetRegistry();
			__LoadActiveItemWearAndTear();
			__InitializeMainCollections();
			__InitializeTags();

			// the ordering here is really mixed up because of early construction 
			// nullreference garbage everywhere
			__LoadEntityEvents();
			__LoadNoises();

			__LoadGlobalHeatDefinitions();
			__LoadGlobalAIDefinitions();

			__LoadArtKits();
			__LoadArtPresets();

			__LoadActions();

			__LoadAmbientAudios();
			__LoadParticleEffects();
			__LoadSoundEffects();

			// Voxel loading also fills the fast lookup array used by GetVoxel.
			__LoadVoxels();

			// Both entity loaders go through __RegisterEntity, so items become available here as
			// facets of entities; spawn chains also register the entities in their links.
			__LoadObjectsFromIcDirectory();
			__LoadObjectFromScDirectory();
			__LoadCatalogItemGroups();
			// Loading heat interactions also resets the item-to-interaction cache, so it starts
			// empty for the new data.
			__LoadHeatInteractions();

			__LoadWorkstations();
			__LoadRecipes();

			__LoadSpawnDefinitions();
			__LoadRandomEncounters();
			__LoadRandomEncounterSettings();

			__LoadLandscape();
			__LoadBiotope();
			__LoadBiomes();
			__LoadBiomeAreas();
			__LoadYlandThemes();

			__LoadStatusEffects();
			__LoadCaves();
			__LoadCaveShapes();
			__LoadCaveParts();
			__LoadCaveRules();
			__LoadCaveStructures();
			__LoadVeins();
			__LoadGameLogics();

			// the ordering here is really mixed up because of early construction 
			// nullreference garbage everywhere
			_ResolvePendingPatches();

			// The catalog instances, the container map and the group map are all derived from
			// registered entities, tags and groups, so they are built only after every loader and
			// the final patch pass.
			InitializeCatalogItems();
			__LoadVirtualContainers();

			SetupEntityToCatalogGroupMap();

			// Begin-play fires last, once every definition is registered and patched and the
			// derived maps exist.
			FireBeginPlay();

			Resources.UnloadUnusedAssets();
			GC.Collect();

			// Calling _GetLoadContextChecked here also checks that loading left the context graph
			// empty (it throws otherwise) before the accumulated messages are printed and cleared.
			_GetLoadContextChecked().PrintAndClearMessages();
		}

		// this is linear in containers, thus in entity types,
		// linear in tags, and itself does hashing.
		private void __LoadVirtualContainers()
		{
			// For each tag, finds the first entity in dictionary order that has both an
			// InventoryContainerFacet and a ContainerFacet whose tag set holds a tag that this tag
			// IsA, and maps the tag to that entity. The cost is tags times entities times
			// container tags.
			foreach (var tag in m_Tags.Values)
			{
				// The flag carries a match out of the innermost loop: the break there leaves only
				// the container-tag loop, and the check at the top of the next entity iteration
				// ends the entity loop. As a result Add runs at most once per tag and never meets
				// a duplicate key.
				var tagLoopBreak = false;
				foreach (var entityProto in _entities.Values)
				{
					if (tagLoopBreak)
					{
						tagLoopBreak = false;
						break;
					}
					var facet = entityProto.GetFacet<InventoryContainerFacet>();
					if (facet != null)
					{
						var containerFacet = entityProto.GetFacet<ContainerFacet>();
						if (containerFacet != null)
						{
							foreach (var cTag in containerFacet.Tags.Members)
							{
								if (tag.Tag.IsA(cTag))
								{
									_inventoryContainers.Add(tag, entityProto);
									tagLoopBreak = true;
									break;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each loader below creates a fresh dictionary, then casts every parsed asset and passes
		/// it to RegisterDefinition. A cast or registration exception is caught per asset by
		/// LoadXmlsUnder, so one bad file is logged and skipped while the rest still load. The last
		/// argument is only the label used in that log message.
		/// </summary>
		public void __LoadCatalogItemGroups()
		{
			m_CatalogItemGroups = new Dictionary<int, CatalogItemGroup>();
			LoadXmlsUnder("Definitions/CatalogItemGroups/", a =>
			{
				var catalogItemGroup = (CatalogItemGroup)a;
				RegisterDefinition(catalogItemGroup, m_CatalogItemGroups);
			}, "ArtKit");
		}

		public void __LoadStatusEffects()
		{
			m_StatusEffects = new Dictionary<int, StatusEffect>();
			LoadXmlsUnder("Definitions/StatusEffects/", a =>
			{
				var ed = (StatusEffect)a;
				RegisterDefinition(ed, m_StatusEffects);
			}, "StatusEffect");
		}

		public void __LoadArtKits()
		{
			m_ArtKits = new Dictionary<int, ArtKit>();
			LoadXmlsUnder("Definitions/ArtKits/", a =>
			{
				var resAK = (ArtKit)a;
				RegisterDefinition(resAK, m_ArtKits);
			}, "ArtKit");

			// Bundles are checked only after they are registered, so a bundle with a null default
			// or null entries is logged but still available.
			m_ArtKitBundles = new Dictionary<int, ArtKitBundle>();
			LoadXmlsUnder("Definitions/ArtKitBundles/", a =>
			{
				var bundle = (ArtKitBundle)a;
				RegisterDefinition(bundle, m_ArtKitBundles);
				if (bundle.Default == null)
				{
					Debug.LogErrorFormat("{0}: null default", bundle);
				}
				foreach (var pair in bundle.PrototypeArtKits)
				{
					if (pair.Value == null)
					{
						Debug.LogErrorFormat("{0}: null value for itempair {1}x{2}", bundle, pair.Key.ItemID, pair.Key.EntityID);
					}
				}
				foreach (var pair in bundle.MaterialArtKits)
				{
					if (pair.Value == null && pair.Value == null)
					{
						Debug.LogErrorFormat("{0}: null value for catpair {1}x{2}", bundle, pair.Key.Cat1, pair.Key.Cat2);
					}
				}
			}, "ArtKitBundle");

		}

		/// <summary>
		/// Every parse goes through the shared load context, so each one requires that context's
		/// graph to be empty.
		/// </summary>
		private object LoadAssetFromString(string stringData)
		{
			return XmlPersistence.ReadStringAsObject(stringData, this._GetLoadContextChecked());
		}

		/// <summary>
		/// If loading, parsing or casting throws, all three preset slots fall back to the bundle
		/// registered under ID 1. That fallback relies on __LoadArtKits having run; if no such
		/// bundle exists, the indexer throws out of this method.
		/// </summary>
		public void __LoadArtPresets()
		{
			try
			{
				var txt = AssetManager.Instance.Load<TextAsset>("Definitions/ArtPresets");
				m_ArtPresets = (ArtPresets)LoadAssetFromString(txt.text);
			}
			catch (Exception)
			{
				var defaultBundle = m_ArtKitBundles[1];
				m_ArtPresets = new ArtPresets() {
					AttackArt = defaultBundle,
					DropContactArt = defaultBundle,
					ThrowContactArt = defaultBundle,
				};
			}
		}

		/// <summary>
		/// Any exception while loading, parsing or casting leaves a default-constructed settings
		/// object instead.
		/// </summary>
		public void __LoadRandomEncounterSettings()
		{
			try
			{
				var txt = AssetManager.Instance.Load<TextAsset>("Definitions/RandomEncounterSettings");
				m_RandomEncounterSettings = (RandomEncounterSettings)LoadAssetFromString(txt.text);
			}
			catch (Exception)
			{
				m_RandomEncounterSettings = new RandomEncounterSettings();
			}
		}

		/// <summary>
		/// Runs before the main collections exist and registers nothing, so its position at the
		/// start of __LoadAll is safe; a failure leaves a default instance.
		/// </summary>
		public void __LoadActiveItemWearAndTear()
		{
			try
			{
				var txt = AssetManager.Instance.Load<TextAsset>("Definitions/ActiveItemWearAndTear");
				ItemWearAndTearInfo = (ActiveItemWearAndTear)LoadAssetFromString(txt.text);
			}
			catch (Exception)
			{
				ItemWearAndTearInfo = new ActiveItemWearAndTear();
			}
		}

		/// <summary>
		/// Private and reached only through __InitializeTags, which resolves pending patches
		/// immediately after it.
		/// </summary>
		private void __LoadTags()
		{
			m_Tags = new Dictionary<int, TagInfo>();
			LoadXmlsUnder("Definitions/ObjectTags/", a =>
			{
				var t = (TagInfo)a;
				RegisterDefinition(t, m_Tags);
			}, "Tag");
		}

		public void __LoadActions()
		{
			m_Actions = new Dictionary<int, YAction>();
			LoadXmlsUnder("Definitions/Actions/", a =>
			{
				var action = (YAction)a;
				RegisterDefinition(action, m_Actions);
			}, "Action");
		}

		public void __LoadEntityEvents()
		{
			m_EntityEvents = new Dictionary<int, EntityEvent>();
			LoadXmlsUnder("Definitions/EntityEvents/", a =>
			{
				var ee = (EntityEvent)a;
				RegisterDefinition(ee, m_EntityEvents);
			}, "Entity Event");
		}

		/// <summary>
		/// Registers entities the same way as __LoadObjectsFromIcDirectory but from another folder;
		/// __LoadAll does not call it.
		/// </summary>
		public void __LoadObjectFromItemsDirectory()
		{
			LoadXmlsUnder("Definitions/Items/", a =>
			{
				var entity = (EntityPrototype)a;
				__RegisterEntity(entity);
			}, "Entity(Items)");
		}

		// loads a small subset of special properties that are {tag}{action}pairs speceicifies by xml files
		public void __LoadHeatInteractions()
		{
			// we can't use GetHeatInteraction as long as this is null.
			// also, we do not want to resolve heat interaction, it
			// has no reference semantics
			m_HeatInteractions = new Dictionary<int, HeatInteraction>();
			// The cache is reset together with the interactions, so no item-to-interaction entry
			// from an earlier load survives.
			_resolvedItemToHeatInteraction = new Dictionary<int, HeatInteraction>();
			LoadXmlsUnder("Definitions/HeatTransitions/", a =>
			{
				var hi = (HeatInteraction)a;
				RegisterDefinition(hi, m_HeatInteractions);
			}, "Heat Interaction");
		}

		public void __LoadGlobalHeatDefinitions()
		{
			m_GlobalHeatDefinitions = new Dictionary<int, GlobalHeatDefinition>();
			LoadXmlsUnder("Definitions/GlobalHeatDefinitions/", a =>
			{
				var hi = (GlobalHeatDefinition)a;
				RegisterDefinition(hi, m_GlobalHeatDefinitions);
			}, "Global Heat Definition");
		}

		public void __LoadGlobalAIDefinitions()
		{
			m_GlobalAIDefinitions = new Dictionary<int, GlobalAIDefinition>();
		
			LoadXmlsUnder("Definitions/GlobalAIDefinitions/", a =>
			{
				var ai = (GlobalAIDefinition)a;
				RegisterDefinition(ai, m_GlobalAIDefinitions);
			}, "Global AI Definition");
		}

		public void __LoadNoises()
		{
			m_Noises = new Dictionary<int, YNoise>();
			LoadXmlsUnder("Definitions/Noises/", a =>
			{
				var nd = (YNoise)a;
				RegisterDefinition(nd, m_Noises);
			}, "Noise");
		}

 		public void __LoadSpawnDefinitions()
		{
			m_SpawnDefinitions = new Dictionary<int, SpawnDefinition>();
			LoadXmlsUnder("Definitions/SpawnDefinitions/", a =>
			{
				var encounter = (SpawnDefinition)a;
				RegisterDefinition(encounter, m_SpawnDefinitions);
			}, "Spawn Definitions");
		}

		public void __LoadRandomEncounters()
		{
			m_RandomEncounters = new Dictionary<int, RandomEncounter>();
			LoadXmlsUnder("Definitions/RandomEncounters/", a =>
			{
				var encounter = (RandomEncounter)a;
				RegisterDefinition(encounter, m_RandomEncounters);
			}, "Random Encounters");
		}

		public void __LoadBiomeAreas()
		{
			m_BiomeAreas = new Dictionary<int, BiomeArea>();
			LoadXmlsUnder("Definitions/BiomeAreas/", a =>
			{
				var area = (BiomeArea)a;
				RegisterDefinition(area, m_BiomeAreas);
			}, "Biome Area Definitions");
		}

		public void __LoadAmbientAudios()
		{
			m_AmbientAudios = new Dictionary<int, AmbientAudio>();
			LoadXmlsUnder("Definitions/AmbientAudio/", a =>
			{
				var ad = (AmbientAudio)a;
				RegisterDefinition(ad, m_AmbientAudios);
			}, "AmbientAudio");
		}

		public void __LoadSoundEffects()
		{
			m_SoundEffects = new Dictionary<int, SoundEffect>();
			LoadXmlsUnder("Definitions/SoundEffects/", a =>
			{
				var ad = (SoundEffect)a;
				RegisterDefinition(ad, m_SoundEffects);
			}, "SoundEffect");
		}

		public void __LoadParticleEffects()
		{
			m_ParticleEffects = new Dictionary<int, ParticleEffect>();
			LoadXmlsUnder("Definitions/ParticleEffects/", a =>
			{
				var ad = (ParticleEffect)a;
				RegisterDefinition(ad, m_ParticleEffects);
			}, "ParticleEffect");
		}

		public void __LoadVoxels()
		{
			m_Voxels = new Dictionary<int, Voxel>();
			LoadXmlsUnder("Definitions/Voxels/", a =>
			{
				var v = (Voxel)a;
				// The slot index is the full ID, while GetVoxel(AssetID) keeps only the low byte,
				// so both agree for IDs from 0 to 255.
				_fastVoxelAccess[(int)v.ID] = v;
				RegisterDefinition(v, m_Voxels);
			}, "Voxel");
		}

		public void __LoadVeins()
		{
			m_Veins = new Dictionary<int, Vein>();
			LoadXmlsUnder("Definitions/Veins/", a =>
			{
				var v = (Vein)a;
				RegisterDefinition(v, m_Veins);
			}, "Vein");
		}

		public void __LoadYlandThemes()
		{
			m_YlandThemes = new Dictionary<int, YlandTheme>();
			LoadXmlsUnder("Definitions/YlandThemes/", a =>
			{
				var theme = (YlandTheme)a;
				RegisterDefinition(theme, m_YlandThemes);
			}, "YlandTheme");
		}

		public void __LoadBiomes()
		{
			m_Biomes = new Dictionary<int, Biome>();
			LoadXmlsUnder("Definitions/Biomes/", a =>
			{
				var area = (Biome)a;
				RegisterDefinition(area, m_Biomes);
			}, "Biome");
		}

		public void __LoadBiotope()
		{
			m_Biotopes = new Dictionary<int, Biotope>();
			LoadXmlsUnder("Definitions/Biotopes/", a =>
			{
				var biotope = (Biotope)a;
				RegisterDefinition(biotope, m_Biotopes);
			}, "Biotope");
		}

		public void __LoadLandscape()
		{
			m_Landscapes = new Dictionary<int, LandscapeDefinition>();
			LoadXmlsUnder("Definitions/Landscapes/", a =>
			{
				var data = (LandscapeDefinition)a;
				RegisterDefinition(data, m_Landscapes);
			}, "Landscape");
		}

		public void __LoadCaves()
		{
			m_Caves = new Dictionary<int, CaveDefinition>();
			LoadXmlsUnder("Definitions/Caves/", a =>
			{
				var data = (CaveDefinition)a;
				RegisterDefinition(data, m_Caves);
			}, "Cave");
		}

		public void __LoadCaveStructures()
		{
			m_CaveStructures = new Dictionary<int, CaveStructure>();
			LoadXmlsUnder("Definitions/CaveStructures/", a =>
			{
				var data = (CaveStructure)a;
				RegisterDefinition(data, m_CaveStructures);
			}, "CaveStructure");
		}

		public void __LoadCaveRules()
		{
			m_CaveRules = new Dictionary<int, CaveStructurePassageRule>();
			LoadXmlsUnder("Definitions/CaveRules/", a =>
			{
				var data = (CaveStructurePassageRule)a;
				RegisterDefinition(data, m_CaveRules);
			}, "CaveRule");
		}

		public void __LoadCaveParts()
		{
			m_CaveParts = new Dictionary<int, CaveStructurePart>();
			LoadXmlsUnder("Definitions/CaveParts/", a =>
			{
				var data = (CaveStructurePart)a;
				RegisterDefinition(data, m_CaveParts);
			}, "CavePart");
		}

		public void __LoadCaveShapes()
		{
			m_CaveShapes = new Dictionary<int, CaveStructureShape>();
			LoadXmlsUnder("Definitions/CaveShapes/", a =>
			{
				var data = (CaveStructureShape)a;
				RegisterDefinition(data, m_CaveShapes);
			}, "CaveShapes");
		}

		public void __LoadWorkstations()
		{
			m_Workstations = new Dictionary<int, Workstation>();
			LoadXmlsUnder("Definitions/Workstations/", a =>
			{
				var recipe = (Workstation)a;
				RegisterDefinition(recipe, m_Workstations);
			}, "Workstation");
		}

		public void __LoadRecipes()
		{
			m_Recipes = new Dictionary<int, Recipe>();
			LoadXmlsUnder("Definitions/Recipes/", a =>
			{
				var recipe = (Recipe)a;
				RegisterDefinition(recipe, m_Recipes);
			}, "Recipe");
		}

		public void __LoadGameLogics()
		{
			m_GameLogics = new Dictionary<int, GameLogicPrototype>();
			LoadXmlsUnder("Definitions/GameLogics/", a =>
			{
				var recipe = (GameLogicPrototype)a;
				RegisterDefinition(recipe, m_GameLogics);
			}, "GameLogic");
		}

		/// <summary>
		/// Registers the entity with the usual zero and duplicate checks. If the entity carries an
		/// ItemPrototype facet, the item is also stored under its own item ID in _items and in the
		/// combined map as type ITEM. That item path overwrites silently and calls neither SetDB
		/// nor OnAfterRegister on the item.
		/// </summary>
		public void __RegisterEntity(EntityPrototype entity)
		{
			RegisterDefinition(entity, _entities);
			var item = entity.GetFacet<ItemPrototype>();
			if (item != null)
			{
				var id = (int)item.ID;
				_items[id] = item;
				_allDefinitions[new DataDefinitionReference(DataDefinitionType.ITEM, new AssetID(id))] = item;
			}
		}

		// this function looks up the registry in a dynamic way. obviously this only works if the datastructures
		// are known as ICollection, but that should be generally the case.
		// right now, this function is used to obtain duplicate entry checks and for easily registering in
		// _allDefinitions.
		// this function can register arbitrary definitions.
		// the other loaders do this all manually... because, hey, someone said it would be cool to
		// not do runtime type registration.
		public void __RegisterDefinitionSlowDynamic(DataDefinition data)
		{
			// if obtaining the registry fails now there is no chance to continue at all.
			var collection = _assetRegistries[data.GetType()]();

			// The registry lookup above uses the exact runtime type, so a subclass of a registered
			// type throws KeyNotFoundException. The zero and duplicate checks match
			// RegisterDefinition but go through the non-generic IDictionary, and SetDB is not
			// called here.
			var id = (int)data.ID;
			if (0 == id)
			{
				throw new Exception(MiscExtensions.Fmt("registering definition with invalid id: {0}", data));
			}

			if (collection.Contains(id))
			{
				var existing = collection[id];
				throw new Exception(MiscExtensions.Fmt("duplicate definition registration for id {0}, old={1}, new={2}", id, existing, data));
			}
			// Writing through IDictionary throws ArgumentException if data is not of the
			// dictionary's value type, so the registry entry and the runtime type must match.
			collection[id] = data;
			// this is a definition reference, not the asset id or tag. because
			// _allDefinitions is not available as IDictionary at this point the
			// type discrepance is just not reachable at all.
			_allDefinitions[new DataDefinitionReference(data.Type, new AssetID(id))] = data;

			data.OnAfterRegister();
		}

		/// <summary>
		/// An ID of 0 or a duplicate within the same kind throws before anything is written, so the
		/// earlier entry stays in place. On success the definition goes into its per-kind
		/// dictionary and the combined map, receives this DataSource through SetDB, and only then
		/// gets OnAfterRegister, at which point it is already findable through GetDataDefinition.
		/// </summary>
		private void RegisterDefinition<T>(T data, Dictionary<int, T> registry)
			where T : IDataDefinition
		{
			var id = (int)data.GetID();
			if (0 == id)
			{
				throw new Exception(MiscExtensions.Fmt("registering definition with invalid id: {0}", data));
			}

			T existing;
			if (registry.TryGetValue(id, out existing))
			{
				throw new Exception(MiscExtensions.Fmt("duplicate definition registration for id {0}, old={1}, new={2}", id, existing, data));
			}

			registry[id] = data;
			_allDefinitions[new DataDefinitionReference(data.GetDefinitionType(), new AssetID(id))] = data;
			data.SetDB(this);
			data.OnAfterRegister();
		}

		public void __LoadObjectsFromIcDirectory()
		{
			LoadXmlsUnder("Definitions/InteractiveContexts/", a =>
			{
				var entity = (EntityPrototype)a;
				__RegisterEntity(entity);
			}, "Entity");
		}

		public void __LoadObjectFromScDirectory()
		{
			m_SpawnChains = new Dictionary<int, SpawnChain>();
			// Uses the two-argument overload but ignores the file name. Link entities are
			// registered before the chain itself, so an exception on a later link aborts this
			// chain while entities of earlier links stay registered.
			LoadXmlsUnder("Definitions/SpawnChains/", (a, filename) =>
			{
				var sc = (SpawnChain)a;
				foreach (var link in sc.Links)
				{
					__RegisterEntity(link.Prototype);
				}
				RegisterDefinition(sc, m_SpawnChains);
			}, "SpawnChain");
		}

		/// <summary>
		/// Public and static, so its value spans every DataSource instance, including the one
		/// Reload creates.
		/// </summary>
		public static bool m_PlayBegun = false; //whether callbacks were fired

		/// <summary>
		/// The Conditional attribute removes every call to this method from builds where
		/// UNITY_EDITOR is not defined.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void FireResetEvent(Type type)
		{
		}

		private void LoadXmlsUnder(string path, Action<object> resolve, string type, Predicate<string> filter = null)
		{
			// Adapts a single-argument callback to the overload that also passes the asset name.
			Action<object, string> wrapper = (obj, str) => resolve(obj);
			LoadXmlsUnder(path, wrapper, type, filter);
		}
		private void LoadXmlsUnder(string path, Action<object, string> resolve, string type, Predicate<string> filter = null)
		{
			// Sorting by name makes the load order deterministic, so when two files share an ID,
			// the first by name registers and the second fails as a duplicate. Only assets whose
			// name starts with an underscore are parsed; for example "_Wood" loads and "Wood" is
			// ignored.
			var assets = AssetManager.Instance.LoadAll<TextAsset>(path);
			assets.SortBy(x => x.name);
			for (var i = 0; i < assets.Length; i++)
			{
				var res = assets[i];
				if (res.name[0] == '_')
				{
					try
					{
						// The deserializer can read the current asset name during this parse; the
						// finally block clears it even when parsing or resolving throws.
						XmlVersionedSerialzerUtil.CurrentlyDeserializedAssetName = res.name;
						resolve(LoadAssetFromString(res.text), res.name);
					}
					catch (Exception ex)
					{
						// A failure in one asset is logged with its kind and name, and the loop
						// continues with the next asset.
						Debug.LogError("unable to resolve " + type + " definition '" + res.name + "'\n" + ex);
					}
					finally
					{
						XmlVersionedSerialzerUtil.CurrentlyDeserializedAssetName = null;
					}
				}
			}
		}

		public PrefabRegistry PrefabDb { get; private set; }
		public AudioClipSetRegistry AudioClipSetDb { get; private set; }

		/// <summary>
		/// Singleton access to the instance of this object.
		/// </summary>
		public static DataSource Instance { get; private set; }

		/// <summary>
		/// Creates and fully loads the instance only the first time, initializing the legacy ID map
		/// after the load. The catalog step runs on every call, so a later call can fill catalog
		/// items that an edit-mode load skipped.
		/// </summary>
		public static void InitSingleton()
		{
			if (null == Instance)
			{
				Instance = new DataSource();
				Instance.__LoadAll();
				LegacyAssetIdMap.Initialize();
			}
			Instance.InitializeCatalogItems();
		}

		/// <summary>
		/// Clearing Instance forces InitSingleton to build and load a completely new DataSource;
		/// the static m_PlayBegun flag keeps its value.
		/// </summary>
		public static void Reload()
		{
			Instance = null;
			InitSingleton();
		}

		/// <summary>
		/// Null until SetupEntityToCatalogGroupMap runs near the end of __LoadAll.
		/// </summary>
		private Dictionary<AssetID, CatalogItemGroup> _entityToGroup;
		/// <summary>
		/// Created on first use by _GetLoadContextChecked and shared by every parse afterwards.
		/// </summary>
		private persistence.Context _loadContext = null;
		/// <summary>
		/// Filled in the constructor; read only by __RegisterDefinitionSlowDynamic.
		/// </summary>
		private Dictionary<Type, Func<IDictionary>> _assetRegistries = null;

		// data model
		// note: all these objects are empty until first load.

		// tags
		private Dictionary<int, TagInfo> m_Tags = null;
		private Dictionary<int, StatusEffect> m_StatusEffects = null;

		// items and actors
		private Dictionary<int, CatalogItemGroup> m_CatalogItemGroups = null;

		// level data
		private Dictionary<int, Voxel> m_Voxels = null;
		private Dictionary<int, Vein> m_Veins = null;
		private Dictionary<int, YlandTheme> m_YlandThemes = null;
		private Dictionary<int, AmbientAudio> m_AmbientAudios = null;
		private Dictionary<int, SoundEffect> m_SoundEffects = null;
		private Dictionary<int, ParticleEffect> m_ParticleEffects = null;
		private Dictionary<int, Biome> m_Biomes = null;
		private Dictionary<int, Biotope> m_Biotopes = null;
		private Dictionary<int, BiomeArea> m_BiomeAreas = null;
		private Dictionary<int, LandscapeDefinition> m_Landscapes = null;
		private Dictionary<int, CaveDefinition> m_Caves = null;
		private Dictionary<int, CaveStructure> m_CaveStructures = null;
		private Dictionary<int, CaveStructurePassageRule> m_CaveRules = null;
		private Dictionary<int, CaveStructureShape> m_CaveShapes = null;
		private Dictionary<int, CaveStructurePart> m_CaveParts = null;
		private Dictionary<int, SpawnDefinition> m_SpawnDefinitions = null;
		private Dictionary<int, RandomEncounter> m_RandomEncounters = null;
		private Dictionary<int, YNoise> m_Noises = null;

		// worldstuff like workstations
		private Dictionary<int, Recipe> m_Recipes = null;
		private Dictionary<int, Workstation> m_Workstations = null;
		private Dictionary<int, YAction> m_Actions = null;
		private Dictionary<int, EntityEvent> m_EntityEvents = null;
		// ItemId -> Prototype
		// legacy? there now are two item prototype structures. this one maps item ids to
		// _items, which is the problem here. entity prototype has an ID too.
		private Dictionary<int, EntityPrototype> _entities = null;
		/// <summary>
		/// Keyed by the item facet's own ID, which __RegisterEntity uses independently of the
		/// owning entity's ID in _entities.
		/// </summary>
		private Dictionary<int, ItemPrototype> _items = null;
		private Dictionary<int, SpawnChain> m_SpawnChains = null;
		private Dictionary<int, GlobalHeatDefinition> m_GlobalHeatDefinitions = null;
		private Dictionary<int, GlobalAIDefinition> m_GlobalAIDefinitions = null;
		private Dictionary<int, HeatInteraction> m_HeatInteractions = null;
		/// <summary>
		/// Caches item-to-interaction results found by GetHeatInteractionForItem; misses are not
		/// stored.
		/// </summary>
		private Dictionary<int, HeatInteraction> _resolvedItemToHeatInteraction = null;

		private Dictionary<int, ArtKitBundle> m_ArtKitBundles = null;
		private Dictionary<int, ArtKit> m_ArtKits = null;

		/// <summary>
		/// Stays null in the editor outside play mode until InitializeCatalogItems runs during
		/// play.
		/// </summary>
		private Dictionary<EntityVariantId, Item> _catalogItems;

		private Dictionary<int, GameLogicPrototype> m_GameLogics = null;

		/// <summary>
		/// Filled by __LoadVirtualContainers with at most one entity per tag.
		/// </summary>
		private Dictionary<TagInfo, EntityPrototype> _inventoryContainers = null;

		/// <summary>
		/// Keyed by definition type plus ID; this is the single source for GetDataDefinition,
		/// GetDefinitionsOfType, patch resolution and begin-play callbacks.
		/// </summary>
		private Dictionary<DataDefinitionReference, IDataDefinition> _allDefinitions = null;
		/// <summary>
		/// Maps each still-missing definition reference to every place waiting for it;
		/// _ResolvePendingPatches replaces it with only the entries that are still unresolved.
		/// </summary>
		private Dictionary<DataDefinitionReference, List<PatchEntry>> _pendingPatchReferences = null;
		private ArtPresets m_ArtPresets;
		private RandomEncounterSettings m_RandomEncounterSettings;
	}
}
