/*
 * Static helpers for entities: building world entities from a prototype variant (prefab index plus
 * color), spawning spawn-chain links with jittered lifespans, placing item entities, playing
 * replicated particle and audio effects chosen from art kits, local placement feedback, and
 * dropping loot. Variant creation runs through SanitizeEntityPrefabIndex and then CreateVariant,
 * which goes through CreateScLink when the prototype has a ParentLink and calls Entity.Create
 * directly otherwise. Two static SFastRandom instances seeded from the clock drive visual index
 * choice and lifespan jitter, while UnityEngine.Random picks building material prefabs. The
 * PlayAndReplicateEffect overloads all end in the overload that fills an EffectData and hands it
 * to EffectUtility.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

namespace ylands
{
	public static class EntityUtility
	{
		/// <summary>
		/// Adds <paramref name="entity"/> to world if not already present.
		/// </summary>
		public static void ConditionalAddToWorld(Entity entity, Entity owner, WorldData world)
		{
			// Only an entity with no world yet is added; one already in any world, even a
			// different one, is left as it is.
			if (entity.World == null)
			{
				entity.AddToWorld(world, owner);
			}
		}

		public static ArtCategory GetEntityArt(EntityPrototype entity)
		{
			ArtCategory art = entity.ArtCategory;
			return art;
		}

		public static EntityVariantDescriptor GetVariantDescriptor(Entity entity)
		{
			int prefabIdx = GetPrototypePrefabIndex(entity);
			ETextureColors color = entity.CustomColor;
			return new EntityVariantDescriptor(prefabIdx, color);
		}

		public static EntityVariantId GetVariantId(this Entity entity)
		{
			return new EntityVariantId(entity.Prototype.ID, GetVariantDescriptor(entity));
		}

		public static ArtCategory GetEntityArt(Entity entity)
		{
			// A null entity or prototype is logged and mapped to DEFAULT instead of throwing.
			if (entity == null || entity.Prototype == null)
			{
				CDebug.Log("Missing entity prototype ArtCategory GetEntityArt(YEntity entity) " + (entity == null ? " null" : entity.Name));
				return ArtCategory.DEFAULT;
			}
			var art = entity.Prototype.ArtCategory;
			return art;
		}
		
		public static IEnumerable<EntityVariantDescriptor> ListEntityVariants(EntityPrototype proto)
		{
			// Each prefab yields a _BEGIN entry, then, with color variants, one entry per color
			// from Yellow up to but excluding _COUNT; two prefabs without color variants give
			// (0,_BEGIN) and (1,_BEGIN).
			for (int iPrefab = 0; iPrefab < proto.WorldPrefabs.Length; ++iPrefab)
			{
				yield return new EntityVariantDescriptor(iPrefab, ETextureColors._BEGIN);
				if (proto.HasColorVariants)
					for (ETextureColors color = ETextureColors.Yellow; color < ETextureColors._COUNT; ++color)
						yield return new EntityVariantDescriptor(iPrefab, color);
			}
		}

		/// <summary>
		/// Held in a static field so every fade proxy reuses one delegate; it casts the callback
		/// argument back to GameObject and destroys it.
		/// </summary>
		private static System.Action<object> GameObjectDestroyDelegate = o => UnityEngine.Object.Destroy((GameObject)o);
		/// <summary>
		/// Creates a copy of a game object that fades out and is destroyed afterwards.
		/// </summary>
		public static GameObject CreateFadeOutProxy(GameObject go)
		{
			// The clone gets a CEntityScript if it lacks one, because EntityFade works on that
			// script; its collider is disabled so the fading copy stops colliding, and the
			// callback destroys it when the fade ends.
			GameObject proxy = UnityEngine.Object.Instantiate(go);
			proxy.name += "fade proxy";
			var script = proxy.AddMissingComponent<CEntityScript>();
			proxy.transform.position = go.transform.position;
			proxy.transform.rotation = go.transform.rotation;
			if (script.Collider)
				script.Collider.enabled = false;
			EntityFade.FadeOut(script, new Callback(GameObjectDestroyDelegate, proxy));
			return proxy;
		}

		public static int GetPrototypePrefabIndex(Entity entity)
		{
			// Returns 0 when the prefab is invalid, the prototype has a single prefab, or no
			// InternalID matches.
			if (entity.Prefab.IsValid && entity.Prototype.WorldPrefabs.Length > 1)
			{
				for (int i = 0; i < entity.Prototype.WorldPrefabs.Length; ++i)
				{
					if (entity.Prefab.InternalID == entity.Prototype.WorldPrefabs[i].InternalID)
						return i;
				}
			}
			return 0;
		}

		public static int SanitizeEntityPrefabIndex(EntityPrototype proto, int variant, bool bConsiderSC = true)
		{
			// With a ParentLink (and bConsiderSC) the count comes from the chain's MaxVisualIndex,
			// otherwise from the prefab count; a negative variant asks for a random index, any
			// other is clamped, so 5 with 3 prefabs becomes 2.
			int nVisuals = proto.ParentLink != null && bConsiderSC ? proto.ParentLink.Chain.MaxVisualIndex : proto.WorldPrefabs.Length;
			
			if (variant < 0)
				return GetRandomVisualIndex(nVisuals);
			else
				return Mathf.Clamp(variant, 0, nVisuals - 1);
		}

		public static EntityVariantDescriptor RandomizeBuildingMaterialDescriptor(EntityPrototype proto, EntityVariantDescriptor desc)
		{
			// Only building materials with more than one prefab are changed: the color resets to
			// _BEGIN and the prefab index is drawn from 0 to Length minus 1, since the int
			// Random.Range excludes its upper bound.
			if (proto.Class.Contains(KnownTags.BuildingMaterials) && proto.WorldPrefabs.Length > 1)
			{
				desc._colorVariant = (int)ETextureColors._BEGIN;
				desc._prefabIndex = (short) Random.Range(0, proto.WorldPrefabs.Length);
			}
			return desc;
		}

		public static Entity CreateVariant(EntityPrototype proto, EntityVariantDescriptor variant, Vector3 position, Quaternion rot)
		{
			// The sanitized index serves either as the chain's VisualIndex or directly as the
			// index into WorldPrefabs.
			int prefabVar = SanitizeEntityPrefabIndex(proto, variant._prefabIndex);
			Entity entity = null;
			if (proto.ParentLink != null)
			{
				SpawnChainBehaviorModule scData = new SpawnChainBehaviorModule {
					VisualIndex = prefabVar,
					Link = proto.ParentLink,
				};
				entity = CreateScLink(scData, position, rot);
			}
			else
				entity = Entity.Create(proto, position, rot, proto.WorldPrefabs[prefabVar], new PrefabAdornments());
		
			// Color is applied only to prototypes with color variants; a random descriptor draws a
			// general color instead of using the stored one.
			if (proto.HasColorVariants)
				entity.CustomColor = variant.IsRandom ? CActorColorizer.GetRandomGeneralColor() : variant.Colors;
			
			return entity;
		}
		//yland special effect
	    public static void PlayAndReplicateEffect(Entity entity, ArtKitBundle bundle, ArtCategory otherArt)
	    {
	        PlayAndReplicateEffect(entity, bundle, otherArt, entity.Position);
	    }

		public static void PlayAndReplicateEffect(ArtCategory sourceArt, ArtKitBundle bundle, ArtCategory otherArt, Vector3 position, float partScale = 1f)
		{
			// A missing kit for this art pair silently plays nothing; passing a null entity makes
			// the particle scale stay at partScale.
			ArtKit newItem = bundle.Get(sourceArt, otherArt);
			if (newItem == null)
				return;
			PlayAndReplicateEffect(null, newItem.ParticlesEffectPoint, newItem.AudioEffectPoint, position, partScale);
		}

	    public static void PlayAndReplicateEffect(Entity entity, ArtKitBundle bundle, ArtCategory otherArt, Vector3 position, float particleScale = 1f)
	    {
	        ArtCategory sourceArt = entity.Prototype.ArtCategory;
	        ArtKit newItem = bundle.Get(sourceArt, otherArt);
	        if (newItem == null)
	            return;
	        PlayAndReplicateEffect(entity, newItem.ParticlesEffectPoint, newItem.AudioEffectPoint, position, particleScale);
	    }
		
		public static void PlayAndReplicateEffect(Entity entity, PrefabReference particles, AudioReference audio)
		{
			PlayAndReplicateEffect(entity, particles, audio, entity.Position);
		}

		public static void PlayAndReplicateEffect(Entity entity, PrefabReference particles, AudioReference audio, Vector3 position, float particleScale = 1f)
		{
			// AudioSource may be null here when called from the ArtCategory overload.
			EffectData effectData = default(EffectData);
			effectData.ParticleScale = GetParticleEffectScale(entity, particleScale);
			effectData.Position = position;
			effectData.ParticlePrefab = particles;
			effectData.Audio = audio;
			effectData.AudioClipId = -1;
			effectData.AudioSource = entity;
			EffectUtility.PlayAndReplicateEffect(effectData);
		}

		private static SFastRandom _visualRgn = new SFastRandom(DateTime.Now.Ticks);
		
		public static float GetParticleEffectScale(Entity entity, float particleScale = 1f)
		{
			// With a live script, the passed particleScale is ignored and the scale becomes the
			// cube root of the product of the visual bounds extents: extents (1,2,4) give volume 8
			// and scale about 2.
			if (entity == null || !entity.Script)
				return particleScale;
			Bounds visualBounds = entity.Script.gameObject.GetVisualBounds();
			float volume = visualBounds.extents.x * visualBounds.extents.y * visualBounds.extents.z;
			return Mathf.Pow(volume, 0.333333f);
		}
		
		public static void ContactFeedbackLocal(EntityPrototype proto, Vector3 position, bool muteSound = false)
		{
			ArtCategory itemArt = GetEntityArt(proto);
			ArtCategory terrainArt = ArtCategory.DEFAULT;
			var engine = g.World.Engine;
			// The kit is chosen by the item's art and the terrain art at the position; particles
			// always play when a kit exists, sound only if not muted.
			terrainArt = TerrainUtil.GetArtCategoryAt(engine, position);
			ArtKit artKit = g.DB.ArtPresets.ItemPlaceArt.Get(itemArt, terrainArt);
			if (artKit != null)
			{
				if (!muteSound)
					ArtKit.SoundLocal(artKit.AudioEffectPoint, position, null);
				ArtKit.ParticlesLocal(artKit.ParticlesEffectPoint, position, CSingleton<YlandSceneCoroutineHost>.Instance);
			}
			else
				CDebug.Log("Kit is missing for tuple " + (object) itemArt + " " + (object) terrainArt);
		}

		public static void DropAssociatedLoot(ItemCountPair[] drops, Entity around, Player primaryLootReceiver, bool immediate = true, DamageCause cause = DamageCause.WRATH_OF_ADMIN)
		{
			if (drops.Length > 0)
			{
				Vector3 dropPosition, dropForward;
				// The live transform is preferred; without one the stored position and orientation
				// stand in.
				if (around.Transform != null) {
					dropPosition = around.Transform.position;
					dropForward = around.Transform.forward;
				} else {
					dropPosition = around.Position;
					dropForward = around.Orientation * Vector3.forward;
				}
				int withdrawable = drops.Length;

				var localRecv = primaryLootReceiver != null;
				if (localRecv) {
					// Items taken into the inventory are swapped to the tail and withdrawable
					// shrinks, so only the first withdrawable entries are spawned; i stays put
					// after a swap to test the entry moved in. With [A,B,C] and A taken, the array
					// becomes [C,B,A], withdrawable 2, and C is tested next. The caller's array is
					// reordered in place.
					for (int i = 0; i < withdrawable; ) {
						var itemProto = drops[i].Item;
						var count = drops[i].Count;
						
						// Automatic pickup needs all three: the item allows it, the inventory has
						// room, and the cause is HIT_BY_ACTOR.
						if (itemProto.DropToInventory && primaryLootReceiver.Inventory.HasSpaceFor(itemProto, count) && cause == DamageCause.HIT_BY_ACTOR) {
							primaryLootReceiver.AddItem(itemProto, count, InventoryChangeCause.LOOT_AUTOMATIC, false);
							Swapper.Swap(ref drops[i], ref drops[withdrawable - 1]);
							--withdrawable;
							continue;
						}
						++i;
					}
				}
				ItemUtils.SpawnDropListContents(drops, withdrawable, dropPosition, dropForward, 0f);
			}
		}

		/// <summary>
		/// Creates an entity to represent an item.
		/// </summary>
		public static Entity CreateItemWorldRep(ItemPrototype item, EntityVariantDescriptor variant, int count, Vector3 position, Quaternion orientation)
		{
			var itemEntP = item.EntityPrototype;
			var entity = EntityUtility.CreateVariant(
				itemEntP,
				variant,
				position,
				orientation);
			// Only non-chain entities get the count here; chain links get a count of 1 in
			// CreateScLink.
			if (itemEntP.ParentLink == null)
			{
				var itemCmp = entity.GetModule<Item>();
				itemCmp._count = count;
			}
			return entity;
		}

		/// <summary>
		/// Places the entity of an existing item in the world.
		/// </summary>
		public static Entity CreateItemWorldRep(Item item, Vector3 position, Quaternion orientation)
		{
			var entity = item.Object;
			
			// An invalid prefab is replaced by a random one; bConsiderSC is false so the index is
			// bounded by WorldPrefabs.Length and fits arr.
			if (!entity.Prefab.IsValid)
			{
				var proto = entity.Prototype;
				PrefabReference[] arr = proto.WorldPrefabs;
				int prefab = SanitizeEntityPrefabIndex(entity.Prototype, -1, false);
				entity.Prefab = arr[prefab];
			}
			
			entity._SetGlobalPosition(position);
			entity._SetGlobalRotation(orientation.eulerAngles);
			return entity;
		}
	    
		private static string GenerateLootName(string name, int count)
		{
			// A count of 3 gives "3x Stone"; a count of 1 keeps the bare name.
			if (count == 1)
				return name;
			return string.Format("{0}x {1}", count.ToString(), name);
		}

		readonly public static EnitityGUIDComparator GUIDComparator = new EnitityGUIDComparator();
		private static SFastRandom _entityLifespanRgn = new SFastRandom(DateTime.Now.Ticks * 2);
		public class EnitityGUIDComparator : IComparer<Entity>
		{
			public int Compare(Entity x, Entity y)
			{
				// Orders entities by Uid alone.
				return x.Uid.CompareTo(y.Uid);
			}
		}
		
		public static Entity CreateScLink(SpawnChainBehaviorModule scdata, Vector3 position, Quaternion orientation)
		{
			// Forwards Yuid.Empty as the forced uid.
			return CreateScLink(scdata, position, orientation, Yuid.Empty); 
		}
		
		public static int GetRandomVisualIndex(int nVisuals)
		{
			return _visualRgn.randomIntAbs(nVisuals);
		}
			
		public static Entity CreateScLink(SpawnChainBehaviorModule scdata, Vector3 position, Quaternion orientation, Yuid forcedUid)
		{
			Entity go = Entity.Create(scdata.Link.Prototype, position, orientation, scdata.Link.SelectPrefabForIndex(scdata.VisualIndex), new PrefabAdornments(), scdata, uid: forcedUid);
			
			// A positive, non-fixed duration is scaled by 0.8 + 0.4 * r with r from
			// randomPosFloat, so a 10 second link with r of 0.5 lasts 10 seconds and with r of 0
			// lasts 8; a non-positive duration becomes null.
			float lifespan = scdata.Link.Duration;
			if (lifespan > 0 && !scdata.Link.FixedDuration)
				lifespan = lifespan * (0.8f + 0.4f * _entityLifespanRgn.randomPosFloat());
			scdata.Duration = (lifespan > 0) ? lifespan : (float?) null;
			
			var itemcmp = go.GetModule<Item>();
			// Any item module on a chain link starts with a count of 1.
			if (itemcmp != null) itemcmp._count = 1;
			
			return go;
		}
	}
}
