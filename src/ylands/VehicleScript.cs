/*
 * Unity component on a vehicle's game object. Awake ensures a CharacterController and a sound
 * component and adds an Entities child, under which HookEntity parents carried entities. When the
 * model attaches, the script seeds the vehicle's position history, subscribes movement start and
 * end handlers, and starts a coroutine that samples position; detaching unsubscribes the handlers.
 * The character anchor, control animation, control updates and animation sync are hooks for
 * subclasses. A trial-panel toggle stops autorun.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ylands.mp;
using ylands.gui;

namespace ylands
{
	//=============================================================================
	public class VehicleScript : CEntityScript
	{
		//------------------------------------------- Variables ------------------------------------------
		
		private CharacterController			_controller;
		public MountMotorState				Motion;
		protected Transform					_entities;

		CUnitSounds							_sounds = null;

		//-------------------------------------- Properties / Inputs -------------------------------------

		protected global::VoxelTypes m_CurrentVoxelType { get; set; }


		//-------------------------------------------- Methods -------------------------------------------

		public CharacterController Controller
		{
			get { return _controller; }
		}
		
		public Vehicle Vehicle
		{
			get { return (Vehicle) this._entity; }
		}

		private void OnTrialPanelToggled (bool obj){

			Vehicle.VehicleControls.StopAutorun ();

		}
		//---
		protected void Awake()
		{
			base.Awake();

			_controller = MiscExtensions.AddMissingComponent<CharacterController>(this.gameObject);
			_sounds = MiscExtensions.AddMissingComponent<CUnitSounds>(this.gameObject);

			// The handler is removed in StopControlling or when the vehicle goes, not in OnModelDetached.
			YGUICanvas.OnTrialPanelToggled += OnTrialPanelToggled;

			// The Entities child sits at a zero local pose, so hooked entities' offsets are
			// relative to the vehicle itself.
			var ent = new GameObject("Entities");
			ent.transform.SetParent(this.transform);
			ent.transform.localPosition = Vector3.zero;
			ent.transform.localEulerAngles = Vector3.zero;
			_entities = ent.transform;
		}

		protected override void OnModelAttached()
		{
			base.OnModelAttached();
			
			this.Vehicle.InitHistoryPositions(this.Vehicle.Transform.position);

			_sounds.OnModelAttached(this.Vehicle);
			
			Vehicle.OnForwardMovementStart += HandleMovementStart;
			Vehicle.OnMoveEnd += HandleMovementEnd;
			
			StartCoroutine(StoreHistoryPosition());
		}

		protected void ToggleAttachedObjectRenderers(bool enable)
		{
			foreach(Entity attachment in Vehicle.ObjectsOnSurface)
			{
				attachment.Script._DoEnableRenderers(enable);
			}
		}

		public override void _DoEnableRenderers(bool enableRenderers)
		{
			base._DoEnableRenderers(enableRenderers);
			ToggleAttachedObjectRenderers(enableRenderers);
		}

		public override void _ResetRenderersToDefault()
		{
			base._ResetRenderersToDefault();
		}

		/// <summary>
		/// Waits until the game is ready, then samples the position every 0.1 s (about ten samples
		/// per second). It ends once the game is no longer ready.
		/// </summary>
		IEnumerator StoreHistoryPosition()
		{
			while(!g.IsGameReady)
			{
				yield return YieldersUtil.EndOfFrame;	
			}
			
			while(g.IsGameReady)
			{
				if(Vehicle != null)
					Vehicle.UpdateHistoryPositions(this.transform.position);
				
				yield return YieldersUtil.WaitForSeconds(0.1f);
			}
		}

		protected override void OnModelDetached()
		{
			_sounds.OnModelDetached(this.Vehicle);

			Vehicle.OnForwardMovementStart -= HandleMovementStart;
			Vehicle.OnMoveEnd -= HandleMovementEnd;
			
			base.OnModelDetached();
		}

		public virtual Transform GetCharacterAnchor()
		{
			// Returns null when the prefab has no child named Char_spot.
			return transform.FindChild("Char_spot");
		}

		public virtual void HandleMovementStart()
		{
			
		}
		public virtual void HandleMovementEnd()
		{
			
		}

		public virtual void StopControlling()
		{
			YGUICanvas.OnTrialPanelToggled -= OnTrialPanelToggled;
		}

		// A vehicle that was never controlled lets go of the handler when it goes.
		public new void OnDestroy()
		{
			YGUICanvas.OnTrialPanelToggled -= OnTrialPanelToggled;
			base.OnDestroy();
		}

		public virtual void StartControlAnimation(Player player)
		{
			// Posture flags that could keep the animator in another state are cleared before the
			// switch trigger fires.
			player.Script.Animations.SetBoolParam(AnimatorNameHash.Swimming, false);
			player.Script.Animations.SetBoolParam(AnimatorNameHash.ArtificialGrounder, false);
			player.Script.Animations.SetBoolParam(AnimatorNameHash.Crouching, false);
			player.Script.Animations.SetBoolParam(AnimatorNameHash.IsCrouching, false);
			
			player.Script.Animations.SetTrigger(AnimatorNameHash.SwitchControlVehicle);
		}
		
		public virtual void UpdateVehicleControls()
		{
			
		}

		public void PlaySpecialSound(String eventName)
		{
			_sounds.OnAnimEventSoundPlay(eventName);
		}

		internal void HookEntity(Entity entityToStore)
		{
			entityToStore.Transform.SetParent(_entities);
			// The entity's stored Position and EulerAngles become its local pose under Entities.
			// For example, Position (0, 1, 2) places it 1 up and 2 forward of the vehicle's
			// origin.
			entityToStore.Transform.localPosition = entityToStore.Position;
			entityToStore.Transform.localEulerAngles = entityToStore.EulerAngles;
		}

		public virtual void SynchronizeAnimation()
		{
		}

		
		
	}
}
