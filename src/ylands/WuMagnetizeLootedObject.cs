using UnityEngine;
using System.Collections;
using System.Linq;
using System;

namespace ylands
{
	/// <summary>
	/// Replicates the pickup animation. Loot flies to the target for an existing item entity, the
	/// player's active item, or loot module contents.
	/// </summary>
	public class WuMagnetizeLootedObject : WorldUpdate
	{
		Yuid TargetEntityId;
		Yuid EntityId;
		bool ActiveItem;

		public static Coroutine Fire_ExistingEntity(Item item, Entity target)
		{
			Dispatch(new WuMagnetizeLootedObject() {
				EntityId = item.Entity.Uid,
				TargetEntityId = target.Uid,
				ActiveItem = false
			});

			return MagnetizeExistingEntity(item.Entity, target);

		}

		public static Coroutine Fire_ActiveItem(Item item, Entity target, Player player)
		{
			Dispatch(new WuMagnetizeLootedObject() {
				EntityId = player.Uid,
				TargetEntityId = target.Uid,
				ActiveItem = true
			});
			// The object flown is the mesh renderer found under the player's right hand bone.
			Transform jaw = player.Script.Animations.Animator.GetBoneTransform(HumanBodyBones.RightHand).gameObject.GetComponentInChildren<MeshRenderer>(true).transform;

			return MagnetizeActiveItem(jaw??player.Transform, target, player._UpdateActiveItemVisual);
		}

		public static Coroutine Fire_LootModule(Entity lootModuleHost, ItemPrototype proto, Entity target)
		{
			// ActiveItem keeps its default of false here.
			Dispatch(new WuMagnetizeLootedObject() {
				EntityId = lootModuleHost.Uid,
				TargetEntityId = target.Uid,
			});

			return MagnetizeLootFacetContent(lootModuleHost, proto, target);
		}

		static Coroutine MagnetizeExistingEntity(Entity itemEntity, Entity target)
		{
			if(!itemEntity.Transform || !target.Transform)
				return null;
			
			// make sure it's not interactable anymore
			itemEntity.GO.SetLayerRecursively(g.Constant.LayerIgnoreRaycast);
			
			if(itemEntity.GOFactory is PoolingEntityGameObjectFactory) { // no poolign between worlds
				itemEntity.GOFactory = DestroyThenPoolGameObjectFactory.Instance;
			}

			return YlandSceneCoroutineHost.Start(MagnetizeLootedObjectCoro(target.Transform, itemEntity.Transform));
		}

		static Coroutine MagnetizeActiveItem(Transform item, Entity target, Action afterEnd)
		{
			var targetTransform = target.Transform;

			// The aim point is the Jaw bone if present, else Head, else the target root. The
			// offset below is written onto the bone transform itself, only when a bone is found.
			var headBoneTransform = targetTransform.FindChildRecursive("Jaw");
			if (headBoneTransform == null)
				headBoneTransform = targetTransform.FindChildRecursive("Head");
			if(headBoneTransform != null) {
				targetTransform = headBoneTransform;
				targetTransform.position = targetTransform.position + Vector3.down*0.2f - targetTransform.right*0.2f; // move the magnetization point a bit down
			}
			
			// Unparented so the item moves in world space, no longer following the hand.
			item.SetParent(null);

			// activate particle effects
			Action<Vector3> reachingtargetAction = PlayParticles;
			return YlandSceneCoroutineHost.Start(MagnetizeLootedObjectCoro(targetTransform, item, true, reachingtargetAction, true, afterEnd: afterEnd));
		}

		static Coroutine MagnetizeLootFacetContent(Entity moduleHost, ItemPrototype proto, Entity target)
		{
			if(!moduleHost.Transform || !target.Transform)
				return null;

			// spawn dynamic item above loot
			var spawnPos = moduleHost.Position + target.GO.GetBounds().extents.y / 2.0f * Vector3.up;
			// Uses the first world prefab, so the prototype needs at least one.
			GameObject lootObject = GameObject.Instantiate(proto.EntityPrototype.WorldPrefabs[0].Prefab, spawnPos, Quaternion.identity);
			lootObject.SetLayerRecursively(g.Constant.LayerIgnoreRaycast);
			
			// collect it
			return YlandSceneCoroutineHost.Start(MagnetizeLootedObjectCoro(target.Transform, lootObject.transform, true));
		}
		
		static void PlayParticles(Vector3 position) {
			// Only the master plays and replicates the effect, so it is not duplicated on clients.
			if(g.IsMaster)
				EntityUtility.PlayAndReplicateEffect(ArtCategory.DEFAULT, g.DB.ArtPresets.DestroyArt, ArtCategory.DEFAULT, position, 0.2f);
		}

		// Coro to collect a loot item by slowly moving everything to the player actor until everything arrives, then the magnetization is done.
		// Note that game logic does not wait until the magnetization is done!
		// Basicalluy the game continues as soon as the loot is "picked up", while the result is then only visualized after this coro
		static IEnumerator MagnetizeLootedObjectCoro(
			Transform playerTransform, 
			Transform lootTransform,
			bool destroyLootGoWhenDone = false, 
			Action<Vector3> reachingtargetAction = null,
			bool preciseTargetPosition = false,
			Action afterEnd = null)
		{
			float t = 0.0f;
			Vector3 from = lootTransform.position;
			Vector3 to = playerTransform.position;

			if(!preciseTargetPosition) {
				// Imprecise targets aim 0.8 above and 0.2 in front of the target root.
				to = playerTransform.position + Vector3.up * 0.8f + playerTransform.forward*0.2f;
			}

			// t rises 4 per second. Imprecise flights stop at t 0.7 (about 0.175 s, 70% of the
			// path). All flights stop when either transform is gone or the flat squared distance
			// drops below 0.1.
			while(from != to 
			      && (preciseTargetPosition || t <= 0.7f)
			      && playerTransform 
			      && lootTransform
			      && VectorUtil.FlatDistanceSqr(lootTransform.position, playerTransform.position) >= 0.1f
			      )
			{
				t += Time.deltaTime * 4.0f;
				
				// Prevent physics running through everything
				lootTransform.position = Vector3.Lerp(from, to, t);
				yield return null;
			}

			if (reachingtargetAction != null && lootTransform != null)
				reachingtargetAction(lootTransform.position);
			
			// items may dissapear as things running through each other might mess up stuff!
			if(lootTransform && destroyLootGoWhenDone) {
				GameObject.Destroy(lootTransform.gameObject);
			}

			if (afterEnd != null)
				afterEnd();
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(TargetEntityId);
		    s.Write(EntityId);
		    s.Write(ActiveItem);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    TargetEntityId = new Yuid(d.ReadUInt());
		    EntityId = new Yuid(d.ReadUInt());
		    ActiveItem = d.ReadBool();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			Entity target = g.World.GetEntity(TargetEntityId);
			Entity entity = g.World.GetEntity(EntityId);

			// Same id as entity, resolved as a Player for the active item case.
			Player player = g.World.GetEntity(EntityId) as Player;
			// for now, this might happen if the loot we collected is actually just another loot-wrapper object with another more loot.
			// For now, we just ignore the loot and pretend it was nothing.
			if(target == null || entity == null) 
				return false;

			// The loot module is checked first, then a plain item, then the active item.
			LootModule loot = entity.GetModule<LootModule>();
			if (loot != null && loot.Loot != null) {
				MagnetizeLootFacetContent(entity, loot.Loot, target);
			} else if (entity.GetModule<Item>() != null && !ActiveItem) {
				MagnetizeExistingEntity(entity, target);
			} else if (ActiveItem && player != null) {
				Transform jaw = player.Script.Animations.Animator.GetBoneTransform(HumanBodyBones.RightHand).gameObject.GetComponentInChildren<MeshRenderer>(true).transform;
				MagnetizeActiveItem(jaw, target, player._UpdateActiveItemVisual);
			}

			return false;
		}
	}
}
