/*
 * Briefly brightens an entity when the local player hits it. It listens to the world's damage
 * event and runs two chained EntityHighlight fades, each half the cvar duration. Both fades pass
 * one pooled FlashData through their callbacks. For an entity that CombinedMeshManager reports as
 * combined, a temporary copy of its script is spawned and faded, then destroyed; other entities
 * are faded directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class FlashEntityOnHit
	{
		public class CvarFlashDuration : CvarBase<float, CvarFlashDuration>
		{
			static CvarFlashDuration()
			{
				Setup("gfx.entityFlashDuration", defaultValue: 0.2f);
			}
		}
		
		readonly CombinedMeshManager _combiner;

		readonly Stack<FlashData> _flashPool;
		
		/// <summary>
		/// Stored once so that each flash does not create new delegates from the method groups.
		/// </summary>
		readonly Action<object> _entityFlashHalfDoneHandler;
		readonly Action<object> _entityFlashDoneHandler;
		
		
		class FlashData
		{
			public Entity Target;
			public CEntityScript FlashedEntity;
			public float PeakBrightness;
			public bool IsCombined;
		}
		
		public FlashEntityOnHit(WorldData world, CombinedMeshManager combineManager)
		{

			_flashPool = new Stack<FlashData>();
			
			_combiner = combineManager;
			
			_entityFlashDoneHandler = HandleEntityFlashDone;
			_entityFlashHalfDoneHandler = HandleEntityFlashHalfDone;
			
			world.OnEntityDamaged += OnEntityDamaged;
		}


		void OnEntityDamaged(Entity entity, DamageInstance damage)
		{
			if (damage.Cause != DamageCause.HIT_BY_ACTOR)
				return;

			// Only hits caused by the local player flash.
			if (damage.Source != g.Player)
				return;

			CEntityScript script = entity.Script;
			
			if (!script)
				return;

			if (entity is Player)
				return; // Player disappears if you play the effect on him :)
			
			FlashEntity(entity, _combiner.IsCombined(entity));
		}



		void FlashEntity(Entity entity, bool isCombined)
		{
			CEntityScript objectToFlash;
			
			if (isCombined)
			{
				// The copy is placed 0.005 units toward the camera so it draws in front of the
				// combined mesh.
				Vector3 sameDistancePoint = entity.Transform.position + (-g.CameraMgr.activeCameraTr.forward * 0.005f);
				objectToFlash = UnityEngine.Object.Instantiate(entity.Script, sameDistancePoint, entity.Transform.rotation);
				
				GameObjectUtil.SetLayerRecursively(objectToFlash.gameObject, 2);
				foreach (var renderer in objectToFlash.Renderers)
				{
					// The copy's renderers are enabled with shadows turned off, so the copy adds
					// no extra shadow.
					renderer.enabled = true;	
					renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}
				
				LODGroup lodGroup = objectToFlash.GetComponent<LODGroup>();
				if (lodGroup)
				{
					lodGroup.enabled = true;
				}
			}
			else
			{
				objectToFlash = entity.Script;
			}
			
			// Example: combined fades 0→0.35, then 0.35→0 on the copy; non-combined fades 0.35→0,
			// then 0→0.35.
			float startBrightness = isCombined ? 0 : 0.35f;
			float peakBrightness = 0.35f - startBrightness;
			
			
			FlashData flashData = _flashPool.Count > 0 ? _flashPool.Pop() : new FlashData();
			
			flashData.FlashedEntity = objectToFlash;
			flashData.PeakBrightness = peakBrightness;
			flashData.Target = entity;
			flashData.IsCombined = isCombined;
			
			FadeProxy(startBrightness, peakBrightness, dispose: false, data: flashData, callback: _entityFlashHalfDoneHandler);
		}
		
		void HandleEntityFlashHalfDone(object flashDataUntyped)
		{
			FlashData data = (FlashData) flashDataUntyped;

			// If the target was disposed or lost its script during the first fade, the second fade
			// is skipped and the data is recycled.
			if ( (data.Target.Flags & EntityFlags.Disposed) != 0 || !data.Target.Script )
			{
				HandleEntityFlashDone(flashDataUntyped);
				return;
			}

			float peakBrightness = data.PeakBrightness;
			float endBrightness = 0.35f - peakBrightness;

			if (peakBrightness == endBrightness)
			{
				HandleEntityFlashDone(flashDataUntyped);
			}
			else
			{
				FadeProxy(peakBrightness, endBrightness, dispose: data.IsCombined, data: data, callback: _entityFlashDoneHandler);	
			}
		}

		void HandleEntityFlashDone(object flashDataUntyped)
		{
			FlashData data = (FlashData) flashDataUntyped;

			if (data.IsCombined)
			{
				// Only the temporary copy is destroyed, never the real entity's object.
				MonoBehaviour.Destroy(data.FlashedEntity.gameObject);
			}
			
			// The references are cleared so that pooled data does not keep entities alive.
			data.FlashedEntity = null;
			data.Target = null;
			
			_flashPool.Push(data);

		}

		static void FadeProxy(float from, float to, FlashData data, bool dispose, Action<object> callback)
		{
			// Example: the default 0.2 gives 0.1 seconds for each of the two fades.
			float duration = CvarFlashDuration.Value / 2f;
			
			EntityHighlight.Fade(data.FlashedEntity, from, to, duration, dispose, new Callback(callback, data));
		}
	}
}
