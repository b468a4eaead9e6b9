/*
 * Abstract MonoBehaviour base that turns one FrameInput per call into player commands, with one
 * entry method per control mode: default play, placing, wire putting, machine operating and
 * copy-paste. Each mode calls a fixed chain of handlers in priority order and stops at the first
 * one that returns true, so an earlier handler can swallow input that a later one would have used.
 * Subclasses supply PollState, DoCameraMotion and BindingSet, and the entry methods decide when
 * DoCameraMotion runs. Instance fields carry state across frames: the key whose release interrupts
 * the running action, the primary key-up lock and the last melee target. Static fields hold the
 * chat-skip counter, the forced free-camera flag and the dance cycle.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;

namespace ylands
{
	/// <summary>
	/// Base class to all our controllers.
	/// </summary>
	public abstract class CController : MonoBehaviour
	{
		/// <summary>
		/// Set from outside to drop one frame. DefaultMode, PlacingMode (on first-time input),
		/// PutWireMode, MachineOperatingMode and CopyPasteMode each clear it and return.
		/// DefaultMode and MachineOperatingMode have already run camera motion by that point.
		/// </summary>
		private bool _bSkipNextFrameInput = false;
		private bool _autorun;
		
		/// <summary>
		/// Trigger whose release interrupts the current action in _InterruptEvt. Each handler that
		/// starts an action records here whether primary or secondary started it.
		/// </summary>
		private ActionTrigger _lastValidInterruptKey = ActionTrigger.PRIMARY_ACTION;
		/// <summary>
		/// While true, _PrimaryInteractionEvt ignores a held primary button. _InterruptEvt clears
		/// it as soon as primary is not held, so the lock lasts until the button is released once.
		/// It is set after interacting, using an item, a successful placement, a failed automatic
		/// re-placement, or destruction of a tracked melee target.
		/// </summary>
		private bool _requiresPrimaryKeyUpBeforePrimary;
		
		/// <summary>
		/// Melee tracking for OnMeleeAttack: the last entity hit, the unscaled time of that hit,
		/// whether the destroyed-entity handler is subscribed, and the cached delegate that is used
		/// for both subscribing and unsubscribing.
		/// </summary>
		private Entity _lastMeleeTarget = null;
		private float _lastMeleeTime = 0.0f;
		private bool _callbackRegistered = false;
		private Action<Entity, DamageInstance> _callbackDelegate = null;

		protected Vector3 m_PrimaryAxisValues = Vector3.zero;	///< Axis values on primary axis, including any filtering based on active axis mode.
		protected Vector3 m_SecondaryAxisValues = Vector3.zero;	///< Values on the look axis, unused if there is no look axis definition.
		protected float m_PrimaryAxisMagnitude = 0.0f;			///< Magnitude of the primary axis. Values between 0.0 and 1.0 depending on axis mode.
		protected float m_SecondaryAxisMagnitude = 0.0f;		///< Magnitude of the camera axis. Values between 0.0 and 1.0 depending on axis mode.
		protected float m_StickyForwardAngle = 5.0f;			///< Angle between camera forward and crosshair direction considered as being forward.
		protected Camera m_GUICamera;
		protected bool m_RotationInputActive = false;
		protected bool m_ForceMoveTowardsCam = false;

		private const float REST_THRESHOLD = 70.0f;
		public const float BUTTON_PRESS_MIN_TIME = 0.25f;  //Minimum runtime of an axis input to be considered a press.
		public abstract bool PollState();
		/// <summary>
		/// Implemented by each controller to move the camera from the frame's input. The mode
		/// methods choose when it runs, and some paths skip it: copy-paste after the third click,
		/// the placer while a mouse rotate or translate key is held, and scenario editor mode.
		/// </summary>
		public abstract void DoCameraMotion( FrameInput input );
		
		public bool bSkipNextFrameInput
		{
			get { return _bSkipNextFrameInput; }
			set { _bSkipNextFrameInput = value;	}
		}
		
		public bool Autorun
		{
			get { return _autorun; }
			set { _autorun = value; }
		}
		
		// --- Events ---
		
		public virtual void Activate( bool enable, Vector3 screenPos, int touchId )
		{
		}
		
		/// <summary>
		/// Must be overriden by controller implementations to specify which movement
		/// type should be forced on the player.
		/// </summary>
		/// <returns>A combination of 'MovementFlag' flags NONE|WALK|GROUNDRUN|CLIMB|SWIM|RUN.</returns>
		public virtual MovementFlag GetMovementFlags( FrameInput input, bool bMove )
		{
			// Base controllers force no movement type.
			return( MovementFlag.NONE );
		}
		
		/// <summary>
		/// Reduced input path: camera motion always runs, then only the camera-type switch and the
		/// ragdoll stand-up check are considered.
		/// </summary>
		public void JustCameraAndPlayerMovement( FrameInput input )
		{
			DoCameraMotion( input );

			if( _SwitchCameraTypeEvt( input ))
			{
				return;
			}

			if( g.Player.IsRagdolled && _StandUpFromRagdolledEvt( input ))
			{
				return;
			}
		}

		/// <summary>
		/// The default mode, most of the control flow is here.
		/// </summary>
		/// <param name="input"></param>
		public virtual void DefaultMode( FrameInput input )
		{
			// Camera motion runs before any early return, so the view still follows input even
			// when the rest of the frame is skipped or consumed.
			DoCameraMotion( input );
			
			if( bSkipNextFrameInput )
			{
				bSkipNextFrameInput = false;
				return;
			}
			
			// killable actions first
			
			if( _DismountVehicle( input ))
			{
				return;
			}

			// When the active item has an IFrameInputProcessor module, that module sees the input
			// before any generic handler and takes the whole frame by returning true.
			if( g.Player.ActiveItem != null )
			{
				IFrameInputProcessor frameInput = g.Player.ActiveItem.Object.GetModuleWithInterface<IFrameInputProcessor>();

				if( frameInput != null && frameInput.Process( input ))
				{
					return;
				}
			}

			if( g.Player.IsRagdolled && _StandUpFromRagdolledEvt( input ))
			{
				return;
			}
			
			// Dismounting does not return, so the rest of the chain still sees this frame's input.
			if( g.Player.IsMounted() && g.Player.CanDismount() && input.EvtDown( ActionTrigger.DISMOUNT ))
			{
				CmdDismount.Fire();
			}

			if( _HoldingTight( input ))
			{
				return;
			}
			
			if( _StandUpFromSittingOrLying( input ))
			{
				return;
			}

			if( _TogglePlacingMode( input ))
			{
				return;
			}

			if( _GuiHotkeysEvt( input ))
			{
				return;
			}

			if( _SwitchActiveItemEvt( input ))
			{
				return;
			}
	 
			if( _SwitchCameraTypeEvt( input ))
			{
				return;
			}

			if( _ToggleCameraRotationEvt( input ))
			{
				return;
			}

			// A primary release while a ranged weapon is drawn fires here, before _InterruptEvt
			// could treat the same release as an interrupt.
			if( _RangedRestOrReleaseEvt( input ))
			{
				return;
			}

			// _InterruptEvt runs before _PrimaryInteractionEvt, so releasing primary clears the
			// key-up lock before the next press is read.
			if( _InterruptEvt( input ))
			{
				return;
			}

			if( _DropActiveItemEvt( input ))
			{
				return;
			}

			if( _LieFromSitOrSitFromLie( input ))
			{
				return;
			}
			
			// Every handler below needs the player to be able to act; the handlers above run even
			// when it cannot.
			if(!g.Player.CanAct )
			{
				return;
			}

			if( _SecondaryInteractionEvt( input ))
			{
				return;
			}

			if( _PrimaryInteractionEvt( input ))
			{
				return;
			}
			
			if( _ToggleDanceOrGestureAnimEvt( input ))
			{
				return;
			}
			
			if( _TogglePetCallingAnimEvt( input ))
			{
				return;
			}
			
			if ( _SitOrLie( input ))
			{
				return;
			}
			
			return;
		}

		/// <summary>
		/// Works only outside the free camera. Pressing primary, jumping, or any non-zero movement
		/// axis stands the player up and consumes the frame.
		/// </summary>
		private bool _StandUpFromSittingOrLying( FrameInput input )
		{
			if( g.Player.IsSittingOrLying() && g.CameraMgr.activeCamera.GetCameraType() != CCameraManager.ECameraType.Free )
			{
				if( input.EvtDown( ActionTrigger.PRIMARY_ACTION ) || input.PrimaryAxisValues != Vector3.zero || input.EvtDown( ActionTrigger.JUMP ))
				{
					CmdStandUp.Fire();
					return( true );
				}
			}
			return( false );
		}

		/// <summary>
		/// A secondary tap while controlling a vehicle stops controlling it. This check runs before
		/// the active item's processor, so the item cannot consume that tap first.
		/// </summary>
		private bool _DismountVehicle( FrameInput input )
		{
			if( g.Player.UsedVehicle != null && input.EvtTap( ActionTrigger.SECONDARY_ACTION ))
			{
				CmdStopControllingVehicle.Fire( g.Player );
				return( true );
			}
			return( false );
		}

		/// <summary>
		/// While the mount is shaking the rider off, pressing jump sets HoldingTight and consumes
		/// the frame. Releasing jump clears it but returns false, so the release still reaches
		/// later handlers.
		/// </summary>
		private bool _HoldingTight( FrameInput input )
		{
			if( g.Player.IsMounted() && g.Player.GetMount().ShakingOff )
			{
				if( input.EvtDown( ActionTrigger.JUMP ))
				{
					g.Player.GetMount().HoldingTight = true;
					return( true );
				}
				else if( input.EvtUp( ActionTrigger.JUMP ))
				{
					g.Player.GetMount().HoldingTight = false;
				}
			}
			return( false );
		}

		/// <summary>
		/// Works only while animation-locked. Tapping sit while lying sends true to sit up, and
		/// tapping sleep while sitting sends false to lie down.
		/// </summary>
		private bool _LieFromSitOrSitFromLie( FrameInput input )
		{
			if( g.Player.Motion.Type == MotionType.ANIMATION_LOCKED )
			{
				if( input.EvtTap( ActionTrigger.EMOTE_SIT ) && g.Player.IsLyingOnGround())
				{
					CmdSitOrLieOnLand.Fire(true);
					return( true );
				}
				else if( input.EvtTap( ActionTrigger.EMOTE_SLEEP ) && g.Player.IsSittingOnGround())
				{
					CmdSitOrLieOnLand.Fire(false);
					return( true );
				}
			}
			return( false );
		}
				
		/// <summary>
		/// Sits or lies down from walking. Sit is checked first, so if both taps arrive in one
		/// frame the player sits.
		/// </summary>
		private bool _SitOrLie( FrameInput input )
		{
			if( g.Player.Motion.Type == MotionType.WALK )
			{
				if( input.EvtTap( ActionTrigger.EMOTE_SIT ) )
				{
					CmdSitOrLieOnLand.Fire(true);
					return( true );
				}
				if( input.EvtTap( ActionTrigger.EMOTE_SLEEP ) )
				{
					CmdSitOrLieOnLand.Fire(false);
					return( true );
				}
			}
			return( false );
		}

		/// <summary>
		/// This is the mode used when a placeable item is on input.
		/// </summary>
		/// <param name="input"></param>
		public virtual void PlacingMode( FrameInput input )
		{
			// Dead or ragdolled players get no placing input at all, not even camera motion, which
			// in this mode comes only from _Placer.
			if( g.Player.IsDead || g.Player.IsRagdolled )
			{
				return;
			}

			CPlacingPreviewMode ppm = CSingleton<CPlacingPreviewMode>.Instance;

			// if the input is the first time we can only accept certain inputs
			if( input.FirstTime )
			{
				if( bSkipNextFrameInput )
				{
					bSkipNextFrameInput = false;
					return;
				}

				if( _GuiHotkeysEvt( input ))
				{
					return;
				}
			
				if( _TogglePlacingMode( input ))
				{
					return;
				}

				if( _SwitchActiveItemEvt( input ))
				{
					return;
				}
		
				if( _SwitchCameraTypeEvt( input ))
				{
					return;
				}

				if( _ToggleCameraRotationEvt( input ))
				{
					return;
				}

				if( _DropActiveItemEvt( input ))
				{
					return;
				}
			}

			// _Placer runs on every call, not only on first-time input; it handles preview
			// rotation, offsets, camera motion and the placement itself.
			if( _Placer( input ))
			{
				return;
			}

			// Cancelling a blueprint is refused while the mouse is rotating or translating the
			// preview.
			if( !ppm.MouseRotationModeEnabled && !ppm.MouseTranslationOffsetModeEnabled &&  _CancelPlacing( input ))
			{
				return;
			}

			if( _LootOrPickupEvt( input ))
			{
				return;
			}
			
			if( _UseEntityEvt( input ) )
			{
				return;
			}
		}

		/// <summary>
		/// A take-back tap cancels placing only when there is nothing to take back and the placer
		/// holds a blueprint; in every other case the tap is left for later handlers.
		/// </summary>
		private bool _CancelPlacing( FrameInput input )
		{
			Entity entity;
			if ( input.EvtTap( ActionTrigger.BUILDING_TAKE_BACK ) && CmdTakeback.CanTakeback( g.Player, out entity, 0 ) == CmdTakeback.RC.NOTHING_TO_TAKE_BACK )
			{
				if ( g.Placer.GetBusinessLogic().IsBlueprint )
				{
					g.Placer.Disable();
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A take-back tap with something to take back notifies the placer first, then fires the
		/// take-back command.
		/// </summary>
		private bool _PlacingTakeback( FrameInput input )
		{
			Entity entity;
			if( input.EvtTap( ActionTrigger.BUILDING_TAKE_BACK )
			    && CmdTakeback.CanTakeback( g.Player, out entity, 0 ) == CmdTakeback.RC.OK )
			{
				g.Placer.OnTakeBack();
				
				CmdTakeback.Fire();
				return( true );
			}
			return( false );
		}

		/// <summary>
		/// Wire putting gets first claim on the input, ahead of GUI hotkeys and camera switching;
		/// camera motion for this mode happens inside _WirePutter.
		/// </summary>
		public virtual void PutWireMode( FrameInput input )
		{
			if( g.Player.IsDead || g.Player.IsRagdolled )
			{
				return;
			}

			if( bSkipNextFrameInput )
			{
				bSkipNextFrameInput = false;
				return;
			}
			
			if( _WirePutter( input ))
			{
				return;
			}
			
			if( _GuiHotkeysEvt( input ))
			{
				return;
			}

			if( _TogglePlacingMode( input ))
			{
				return;
			}

			if( _SwitchActiveItemEvt( input ))
			{
				return;
			}
	 
			if( _SwitchCameraTypeEvt( input ))
			{
				return;
			}

			if( _ToggleCameraRotationEvt( input ))
			{
				return;
			}

			if( _SecondaryInteractionEvt( input ))
			{
				return;
			}

			if( _DropActiveItemEvt( input ))
			{
				return;
			}

			if( _InterruptEvt( input ))
			{
				return;
			}
		}

		public virtual void MachineOperatingMode( FrameInput input )
		{
			DoCameraMotion( input );
			
			// After camera motion, input is ignored unless the player is alive, not ragdolled and
			// still operating a machine.
			if( g.Player.IsDead || g.Player.IsRagdolled || !g.Player.IsOperatingMachine )
			{
				return;
			}

			if( bSkipNextFrameInput )
			{
				bSkipNextFrameInput = false;
				return;
			}
			
			// _MachineOperatingMode always returns false, so GUI, chat, camera rotation and
			// interrupt handling also run in the same frame.
			if( _MachineOperatingMode( input ))
			{
				return;
			}
			
			if( _ToggleGuiEvt( input ) || _EnterChatEvt( input ) || _EnterConfigPanelEvt( input ))
			{
				return;
			}
			
			if( _ToggleCameraRotationEvt( input ))
			{
				return;
			}
			
			if( _InterruptEvt( input ))
			{
				return;
			}
		}
		
		/// <summary>
		/// Unlike PutWireMode, this mode puts the GUI and camera hotkeys before the copy-paste
		/// handler, so those keys take precedence over it.
		/// </summary>
		public virtual void CopyPasteMode( FrameInput input )
		{
			if( g.Player.IsDead || g.Player.IsRagdolled )
			{
				return;
			}

			if( bSkipNextFrameInput )
			{
				bSkipNextFrameInput = false;
				return;
			}

			if( _GuiHotkeysEvt( input ))
			{
				return;
			}
			
			if( _TogglePlacingMode( input ))
			{
				return;
			}

			if( _SwitchActiveItemEvt( input ))
			{
				return;
			}
	 
			if( _SwitchCameraTypeEvt( input ))
			{
				return;
			}

			if( _ToggleCameraRotationEvt( input ))
			{
				return;
			}

			if( _CopyPaster( input ))
			{
				return;
			}

			if( _DropActiveItemEvt( input ))
			{
				return;
			}

			if( _InterruptEvt( input ))
			{
				return;
			}
		}

		/// <summary>
		/// On the toggle key, a placer that is active with something other than building material
		/// is switched off. Otherwise the placer starts with business logic matching the content of
		/// the active hotbar slot. Once the key is down the method returns true for every slot
		/// type, including an empty slot.
		/// </summary>
		private bool _TogglePlacingMode( FrameInput input )
		{
			if( input.EvtDown( ActionTrigger.TOGGLE_PLACING_MODE ))
			{
				CvarPlaceModeEverActivated.Value = true;

				// if already in placing mode, disable it
				if( !g.Placer.IsBuildingMaterial && g.Placer.IsActive )
				{
                    g.Placer.Disable();
					if( g.Player.ActiveRangedWeapon != null )
					{
				        g.Player.ActiveRangedWeapon.SetCrossHair( false );
					}
					return( true );
				}

				CvarPlaceModeEverActivated.Value = true;
				
				HotbarSlotData slot = g.Player.GetActiveHotbarSlot();

				// ITEM and CUBE_ENTITY disable the placer before enabling it, so any running
				// preview is replaced; the other content types call Enable directly.
				switch( slot.Type )
				{
					case HotbarSlotContentType.ITEM:
						g.Placer.Disable();
						g.Placer.Enable( new ItemBusinessLogic( slot.Item, g.Placer.BuildInGrid ));
						break;

					case HotbarSlotContentType.CUBE_ENTITY:
						g.Placer.Disable();
						g.Placer.Enable( new EntityBusinessLogic( slot.Entity, slot.Variant, g.Placer.BuildInGrid ));
						break;
					
					case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
						g.Placer.Enable( new EntityBusinessLogic( slot.Link.Prototype, slot.Variant, g.Placer.BuildInGrid ));
						break;
					
					case HotbarSlotContentType.CUBE_ANIMAL:
						g.Placer.Enable( new AnimalBusinessLogic( slot.Animal, slot.Variant ));
						break;

					case HotbarSlotContentType.CUBE_VEHICLE:
						g.Placer.Enable( new VehicleBusinessLogic( slot.Vehicle, slot.Variant ));
						break;

					case HotbarSlotContentType.RECIPE:
						g.Placer.Enable( new CraftInPlaceBusinessLogic( slot.Recipe, true ));
						break;

					case HotbarSlotContentType.EMPTY: 
						break;

					default: 
						CDebug.UnhandledCase( slot.Type ); 
						break;
					
				}
				
				return( true );
			}
			return( false );
		} // _TogglePlacingMode()

		static private CCamera ms_LastCam = null;		///< Cache of last camera.
		static private float ms_LastPitch = 0;			///< Cached pitch angle of camera when mode was entered

		/// <summary>
		/// Maps primary press, tap and press-end to the machine's start, tap and end calls, and
		/// reload to Reload, refreshing the interaction hints after each. It acts only on
		/// first-time input and always returns false.
		/// </summary>
		protected bool _MachineOperatingMode( FrameInput input )
		{
			ylands.MachineOperatingMode mom = g.MachineOperatingMode;
	
			if( input.FirstTime )
			{
				if( input.EvtPress( ActionTrigger.PRIMARY_ACTION ))
				{
					mom.MachinePrimaryButtonStart();
                    CSingleton<ylands.gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
                }
		
				if( input.EvtTap( ActionTrigger.PRIMARY_ACTION ))
				{
					mom.MachinePrimaryButtonTap();
                    CSingleton<ylands.gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
                }

				if( input.EvtPressEnd( ActionTrigger.PRIMARY_ACTION ))
				{
					mom.MachinePrimaryButtonEnd();
                    CSingleton<ylands.gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
                }

				if( input.EvtDown( ActionTrigger.RELOAD ))
				{
					mom.Reload();
					CSingleton<ylands.gui.YGUIIneractionHintManager>.Instance.ForceRefresh();
				}
		
				// Leaving the machine needs a secondary tap while the machine is active and
				// reports that it is ready to leave.
				if( mom.IsActive && mom.IsReadyToLeave() && input.EvtTap( ActionTrigger.SECONDARY_ACTION))
				{
					mom.ReturnControlsToPlayer();
				}
			
				if( input.EvtDown( ActionTrigger.SWITCH_CAMERA ))
				{
					// Here the camera switch key only calls ToggleFPSMode(false);
					// _SwitchCameraTypeEvt is not part of this mode's chain.
					mom.ToggleFPSMode( false );
				}
			}
		
			return( false );
		} // _MachineOperatingMode()

		/// <summary>
		/// A primary tap adds and is consumed. A secondary tap returns whatever ActionRemove
		/// reports, so a failed removal leaves the tap for later handlers. Any other first-time
		/// input notifies the energy-port selection listeners. Camera motion runs on every call
		/// that reaches the end, whether or not the input is first-time.
		/// </summary>
		protected bool _WirePutter( FrameInput input )
		{
			CPutWireMode wp = g.WirePutter;

			if( input.FirstTime )
			{
				// primary button
				if( input.EvtTap( ActionTrigger.PRIMARY_ACTION ))
				{
					wp.ActionAdd();
					return( true );
				}
				// secondary button
				else if( input.EvtTap( ActionTrigger.SECONDARY_ACTION ))
				{
					return( wp.ActionRemove());
				}
				LocalCallbacks.OnEnergyPortSelectionChanged.Invoke();
			}

			// camera motion is allowed
			DoCameraMotion( input );
			return( false );
		} // _WirePutter()

		/// <summary>
		/// Secondary-axis deltas are scaled by FixedDeltaFactor and passed to AddClick. A primary
		/// press or tap commits a click, a primary release ends a drag, and a secondary press or
		/// tap removes a click. Any other first-time input calls AddClick with true instead of
		/// false.
		/// </summary>
		protected bool _CopyPaster( FrameInput input )
		{
			CCopyPasteMode cm = g.CopyPaster;
	
			float deltaX = input.SecondaryAxisValues.x * input.FixedDeltaFactor;
			float deltaY = input.SecondaryAxisValues.y * input.FixedDeltaFactor;

			if( input.FirstTime )
			{
				if( input.EvtPress( ActionTrigger.PRIMARY_ACTION ) || input.EvtTap( ActionTrigger.PRIMARY_ACTION ))
				{
					cm.AddClick( deltaX, deltaY, false );
					return( true );
				}
				else if( input.EvtUp( ActionTrigger.PRIMARY_ACTION ))
				{
					cm.DragEnd();
					return( true );
				}
				else if( input.EvtPress( ActionTrigger.SECONDARY_ACTION ) || input.EvtTap( ActionTrigger.SECONDARY_ACTION ))
				{
					cm.RemoveClick();
					return( true );
				}

				cm.AddClick( deltaX, deltaY, true );
			}

			// The camera turns only while selecting, i.e. until the third click completes the volume.
			if( cm.CurrentState != CCopyPasteMode.State.ThreeClicks )
			{
				DoCameraMotion( input );
			}

			// key combination for mode switch
			if( input.EvtDown( ActionTrigger.ITEM_ACTION_MODE_CHANGE ))
			{
				cm.ChangeMode();
				return( true );
			}

			return( false );
		} // _CopyPaster()
		
		/// <summary>
		/// Steps run in this order: the close key disables the placer, variation keys cycle the
		/// preview, the three rotate keys turn it by 90 degrees, then mouse rotate or translate,
		/// precision moves, vertical moves, camera motion and finally the placement check. While a
		/// mouse rotate or translate key is held the method returns early, so precision moves,
		/// vertical moves and camera motion are all skipped.
		/// </summary>
		protected bool _Placer( FrameInput input )
		{
			CPlacingPreviewMode ppm = g.Placer;

			// cancel
			if( input.EvtDown( ActionTrigger.ABSTRACT_CLOSE ))
			{
				ppm.Disable();
				return( true );
			}

			// variation
			if( ppm.CanCycleVariations )
			{
				if( input.EvtDown( ActionTrigger.BUILDING_CYCLE_VARIATION_NEXT ))
				{
					ppm.CycleNextVariation();
					return( true );
				}
				else if( input.EvtDown( ActionTrigger.BUILDING_CYCLE_VARIATION_PREV ))
				{
					ppm.CyclePrevVariation();
					return( true );
				}
			}
		
			// rotate
			if( input.EvtDown( ActionTrigger.BUILDING_ROTATE_X ))
			{
				// The rotation flag is raised only around the RotatePreview call and lowered
				// again, so a keyed 90 degree turn does not leave mouse rotation mode on.
				ppm.MouseRotationModeEnabled = true;
				ppm.RotatePreview( 90, CPlacingPreviewMode.MouseMode.MouseX );
				ppm.MouseRotationModeEnabled = false;
			}
			else if( input.EvtDown( ActionTrigger.BUILDING_ROTATE_Y ))
			{
				ppm.MouseRotationModeEnabled = true;
				ppm.RotatePreview( 90, CPlacingPreviewMode.MouseMode.MouseY );
				ppm.MouseRotationModeEnabled = false;
			}
			else if( input.EvtDown( ActionTrigger.BUILDING_ROTATE_Z ))
			{
				ppm.MouseRotationModeEnabled = true;
				ppm.RotatePreview( 90, CPlacingPreviewMode.MouseMode.MouseZ );
				ppm.MouseRotationModeEnabled = false;
			}
		
			// position

			float deltaX = input.SecondaryAxisValues.x * input.FixedDeltaFactor;
			float deltaY = input.SecondaryAxisValues.y * input.FixedDeltaFactor;
			// MouseMoved receives the larger absolute delta; for example, x = -0.3 and y = 0.1
			// give 0.3.
			ppm.MouseMoved( Mathf.Max( Mathf.Abs( deltaX ), Mathf.Abs( deltaY )));

			if ( input.GetState( ActionTrigger.BUILDING_MOUSE_ROTATION ) || input.GetState( ActionTrigger.BUILDING_MOUSE_TRANSLATE ) )
			{
				if( input.EvtDown( ActionTrigger.BUILDING_ROTATE_CHANGE_AXIS ))
				{
					ppm.IncrementRotationAxis();
				}

				// The axis with the larger absolute delta drives the change; on a tie, Y is used.
				float deltaCoord = 0;
				if ( Mathf.Abs( deltaX ) > Mathf.Abs( deltaY ) )
				{
					deltaCoord = deltaX;
				}
				else
				{
					deltaCoord = deltaY;
				}
				
				// For X and Z the sign follows the camera's right vector, Cross(forward, up).
				// Facing +Z gives right = (-1, 0, 0): x dominates and is negative, so m = 1 and
				// the delta keeps its sign. Facing -Z gives (1, 0, 0), and the delta is negated.
				if ( ppm.MouseTranslationRotationMode == CPlacingPreviewMode.MouseMode.MouseX || ppm.MouseTranslationRotationMode == CPlacingPreviewMode.MouseMode.MouseZ)
				{
					Vector3 rightVector = Vector3.Cross( g.CameraMgr.activeCamera.transform.forward, Vector3.up );

					if ( Mathf.Abs( rightVector.x ) >= Mathf.Abs( rightVector.z ) )
					{
						float m = rightVector.x >= 0 ? -1 : 1;
						deltaCoord = deltaCoord * m;
					}
					else
					{
						float m = rightVector.z >= 0 ? -1 : 1;
						deltaCoord = deltaCoord * m;
					}
					
				}
				

				// Rotation multiplies the chosen delta by 12 and translation divides it by 8, so a
				// delta of 0.5 rotates by 6 and translates by 0.0625; both apply only on
				// first-time input.
				if ( input.GetState( ActionTrigger.BUILDING_MOUSE_ROTATION ) )
				{
					ppm.MouseRotationModeEnabled = true;
					ppm.MouseTranslationOffsetModeEnabled = false;

					if( input.FirstTime )
					{
						ppm.RotatePreview( deltaCoord * 12 );
					}
					// In either mouse mode primary can still place the item, but precision moves,
					// vertical moves and camera motion are skipped.
					return _CheckItemPlacedEvt( input );
				}
				else
				{
					ppm.MouseRotationModeEnabled = false;
					ppm.MouseTranslationOffsetModeEnabled = true;

					if( input.FirstTime )
					{
						ppm.TranslateOffset( deltaCoord / 8 );
					}
					return _CheckItemPlacedEvt( input );
				}	
			}

			// Base step for precision and vertical moves: 0.02 when building in the grid, 0.015
			// otherwise.
			bool buildingBlock = ppm.BuildInGrid;
			float offset = buildingBlock ? 0.02f : 0.015f;

			// move left right
			if ( Bindings[(int)ActionTrigger.ENABLE_PERCISION_MODE].State )
			{
				// Precision mode reads Bindings directly instead of the FrameInput, so it is not
				// limited to first-time input, and held direction keys move the preview on every
				// call.
				ppm.m_perciseMode = true;
				bool percLeft = Bindings[(int)ActionTrigger.LEFT].State;
				bool percRight = Bindings[(int)ActionTrigger.RIGHT].State;
				bool percUp = Bindings[(int)ActionTrigger.UP].State;
				bool percDown = Bindings[(int)ActionTrigger.DOWN].State;

				// In grid mode, the frame in which a direction key goes down switches the offset
				// to a full 0.375 step. Only the first of left, right, up and down, checked in
				// that order, is forced on, but the larger offset applies to every direction held
				// in that call.
				if ( buildingBlock )
				{
					if ( Bindings[(int)ActionTrigger.LEFT].Down )
					{
						percLeft = true;
						offset = 0.375f;
					}
					else if ( Bindings[(int)ActionTrigger.RIGHT].Down )
					{
						percRight = true;
						offset = 0.375f;
					}
					else if ( Bindings[(int)ActionTrigger.UP].Down )
					{
						percUp = true;
						offset = 0.375f;
					}
					else if ( Bindings[(int)ActionTrigger.DOWN].Down )
					{
						percDown = true;
						offset = 0.375f;
					}

				}

				// Directions map to world axes through the dominant component of the camera's
				// right vector. When x dominates, left and right move along Z and up and down
				// along X; otherwise the axes swap. The factor f flips the sign according to which
				// way the camera faces.
				Vector3 rightVector = Vector3.Cross( g.CameraMgr.activeCamera.transform.forward, Vector3.up );
				if ( Mathf.Abs( rightVector.x ) >= Mathf.Abs( rightVector.z ) )
				{
					float f = rightVector.x >= 0 ? 1 : -1;
					
					if ( percLeft )
					{
						ppm.TranslateOffset( -offset * f, CPlacingPreviewMode.MouseMode.MouseZ );
					}
					if ( percRight )
					{
						ppm.TranslateOffset( offset * f, CPlacingPreviewMode.MouseMode.MouseZ );
					}
					if ( percUp )
					{
						ppm.TranslateOffset( offset * f, CPlacingPreviewMode.MouseMode.MouseX );
					}
					if ( percDown )
					{
						ppm.TranslateOffset( -offset * f, CPlacingPreviewMode.MouseMode.MouseX );
					}
				}
				else
				{
					float f = rightVector.z >= 0 ? 1 : -1;
					if ( percLeft )
					{
						ppm.TranslateOffset( offset * f, CPlacingPreviewMode.MouseMode.MouseX );
					}
					if ( percRight )
					{
						ppm.TranslateOffset( -offset * f, CPlacingPreviewMode.MouseMode.MouseX );
					}
					if ( percUp )
					{
						ppm.TranslateOffset( offset * f, CPlacingPreviewMode.MouseMode.MouseZ );
					}
					if ( percDown )
					{
						ppm.TranslateOffset( -offset * f, CPlacingPreviewMode.MouseMode.MouseZ );
					}
				}

			}
			else
			{
				ppm.m_perciseMode = false;
			}

			//move up down
			if( !MoveBlockVerticalEvt( input, ppm, offset, buildingBlock ))
			{
				// When no vertical move happened in this call, translation offset mode is switched
				// off.
				ppm.MouseTranslationOffsetModeEnabled = false;
			}
			
			// camera motion not allowed if in offset mode or i/j/k/l mode
			ppm.MouseRotationModeEnabled = false;

			// no camera move in ses when holding offset
			if( !g.IsScenarioEditorMode )
			{
				DoCameraMotion( input );
			}

			return _CheckItemPlacedEvt( input );

		} // _Placer()

		/// <summary>
		/// Acts only on first-time input. Height keys count only when the game mode gives the
		/// player a character form or the editor play-control key is held. In grid mode, the frame
		/// in which a height key goes down uses 0.375, while held frames use the caller's offset.
		/// When both keys are held, increase wins.
		/// </summary>
		private bool MoveBlockVerticalEvt( FrameInput input, CPlacingPreviewMode ppm, float offset, bool buildingBlock )
		{
			if( !input.FirstTime )
			{
				return false;
			}

			bool increase = input.GetState( ActionTrigger.BUILDING_INCREASE_HEIGHT )
			                && ( CGameModeManager.Instance.HasPlayerCharacterForm() || input.GetState( ActionTrigger.EDITOR_USE_PLAY_CONTROL ) );
			bool decrease = input.GetState( ActionTrigger.BUILDING_DECREASE_HEIGHT )
			                && ( CGameModeManager.Instance.HasPlayerCharacterForm() || input.GetState( ActionTrigger.EDITOR_USE_PLAY_CONTROL ) );

			if( buildingBlock )
			{
				if( input.EvtDown( ActionTrigger.BUILDING_INCREASE_HEIGHT ))
				{
					offset = 0.375f;						
				}
				else if( input.EvtDown( ActionTrigger.BUILDING_DECREASE_HEIGHT ))
				{
					offset = 0.375f;
				}
			}

			if( increase )
			{
				ppm.TranslateOffset( offset, ylands.CPlacingPreviewMode.MouseMode.MouseY );
				return true;
			}
			if( decrease )
			{
				ppm.TranslateOffset( -offset, ylands.CPlacingPreviewMode.MouseMode.MouseY );
				return true;
			}

			return false;
		}

		/// <summary>
		/// A fresh primary press that is not over UI starts the cooldown and then places the item,
		/// shows the placer's last error, or shows NotYetReady while placing is still time-blocked.
		/// That branch always returns true.
		/// </summary>
		private bool _CheckItemPlacedEvt( FrameInput input )
		{
			CPlacingPreviewMode ppm = g.Placer;

			if( input.EvtDown( ActionTrigger.PRIMARY_ACTION ) && !EventSystem.current.IsPointerOverGameObject())
			{
				ppm.StartPlacingCooldown();
				if( !ppm.IsPlacingBlockedByTime())
				{
					if( ppm.ReadyToPlace )
					{
						ppm.FireControlCommands();
						_requiresPrimaryKeyUpBeforePrimary = true;
					}
					else
					{
						ppm.ShowError( ppm.m_LastError );
					}
				}
				else
				{
					ppm.ShowError( PlaceLogic.PlacingError.NotYetReady );
				}
					
				return( true );
			}

			// key held down in i/j/k/l mode - place again each time the cooldown expires
			if( input.GetState( ActionTrigger.PRIMARY_ACTION ) && ppm.IsCooldownRunning() && ppm.IsAutomaticOffsetModeActive() )
			{
				// With primary held in automatic offset mode, each expiry of the cooldown resets
				// it and places again. The frame is consumed whether or not the cooldown has
				// expired.
				if( ppm.HasPlacingCooldownExpired() )
				{
					ppm.ResetPlacingCooldown();
					if( ppm.ReadyToPlace )
					{
						ppm.FireControlCommands();
					}
					else
					{
						ppm.ShowError( ppm.m_LastError );		///< show the red warning only once
						// A failed repeat sets the key-up lock, which _PrimaryInteractionEvt
						// honours until primary is released.
						_requiresPrimaryKeyUpBeforePrimary = true;
					}
				}
				return( true );		///< retain the PRIMARY_ACTION button press and do not allow any other action button bindings to be triggered
			}
			// Any other frame stops the cooldown, so releasing primary ends the automatic repeats.
			ppm.StopPlacingCooldown();
			return( false );
		}

		/// <summary>
		/// Releasing primary clears the key-up lock. While the player is drawing a ranged weapon or
		/// acting, releasing the recorded interrupt key interrupts the action and consumes the
		/// frame, except during the first iteration of an action whose prototype sets
		/// FinishFirstTick. Holding primary together with force-melee during an action switches to
		/// a melee attack on the focused entity.
		/// </summary>
		protected bool _InterruptEvt( FrameInput input )
		{
			if( !input.GetState( ActionTrigger.PRIMARY_ACTION ))
			{
				_requiresPrimaryKeyUpBeforePrimary = false;
			}

			if( g.Player.PreparingRanged || g.Player.IsActing )
			{
				if( !input.GetState( _lastValidInterruptKey ))
				{
					ActionExecution currentExecution = g.Player.ExecutingAction;
					bool finishingFirstExecutionTick = currentExecution != null && currentExecution.CurrentIteration == 0 && currentExecution.Action.Prototype.FinishFirstTick;
					if( !finishingFirstExecutionTick )
					{
						CmdInterrupt.Fire();
					}
					
					return( true );
				}
			}

			if( g.Player.IsActing && input.GetState( ActionTrigger.PRIMARY_ACTION ) && input.GetState( ActionTrigger.FORCE_MELEE_ATTACK ))
			{
				CmdMelee.Fire( g.Focusables.Focus.Entity );
				_requiresPrimaryKeyUpBeforePrimary = false;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Called for each destroyed entity while subscribed. When the entity is the tracked melee
		/// target, tracking resets, the key-up lock is set so a held primary stops attacking, and
		/// the handler unsubscribes itself.
		/// </summary>
		private void InterruptAttackOnEntityDestroyed( Entity entity, DamageInstance damage )
		{
			if( entity == _lastMeleeTarget )
			{
				_lastMeleeTime = 0.0f;
				_lastMeleeTarget = null;
				_requiresPrimaryKeyUpBeforePrimary = true;
				g.World.OnEntityDestroyed -= _callbackDelegate;
				_callbackRegistered = false;
			}
		}

		/// <summary>
		/// A hit on a new or null target unsubscribes the handler and starts tracking that target.
		/// A second hit on the same target less than 2.5 unscaled seconds after the previous one
		/// subscribes to OnEntityDestroyed once: hits at 10.0 and 11.2 are 1.2 apart and subscribe,
		/// while a 3.0 gap does not. The hit time is updated on every call.
		/// </summary>
		private void OnMeleeAttack( Entity target )
		{
			if ( ( target == null ) || ( target != _lastMeleeTarget ) )
			{
				if ( _callbackRegistered )
				{
					g.World.OnEntityDestroyed -= _callbackDelegate;
					_callbackRegistered = false;
				}
				_lastMeleeTarget = target;
			}
			else
			{
				if ( ( Time.unscaledTime - _lastMeleeTime < 2.5f ) && !_callbackRegistered )
				{
					if( _callbackDelegate == null )
					{
						_callbackDelegate = InterruptAttackOnEntityDestroyed;
					}
					g.World.OnEntityDestroyed += _callbackDelegate;
					_callbackRegistered = true;
				}
			}
			_lastMeleeTime = Time.unscaledTime;
		}

		/// <summary>
		/// With primary held and no key-up lock, the method first tries the focus's custom primary
		/// action and then the active item's action; each sets the lock, so it fires once per
		/// press. Otherwise it melees on every call while primary is held and no ranged weapon is
		/// active, or fires an automatic firearm. After that, ranged weapons handle tap, press and
		/// reload.
		/// </summary>
		protected bool _PrimaryInteractionEvt( FrameInput input )
		{
			Item item      = g.Player.ActiveItem;
			Focusable focus = g.Focusables.Focus;

			// Because && binds tighter than ||, this is true for an active item with a
			// RangedWeaponFacet, or for any active firearm.
			bool hasGunActive       = item != null && item.Object.Prototype.GetFacet<RangedWeaponFacet>() != null || g.Player.HasFireArmActive;
			bool canDoCustomPrimary = g.Player.CanStartAction( focus.CustomPrimaryAction.Action );

			if( input.GetState( ActionTrigger.PRIMARY_ACTION ) && !_requiresPrimaryKeyUpBeforePrimary )
			{
				bool forceMeleeAttack = input.GetState( ActionTrigger.FORCE_MELEE_ATTACK );
				if( canDoCustomPrimary && !forceMeleeAttack )
				{
					if( focus.HasCustomPrimaryAction && g.Player.CanStartAction( new CmdInteract().GetAction() ))
					{
						CmdInteract.Fire( focus.Entity, focus.CustomPrimaryAction.Action );
						_lastValidInterruptKey = ActionTrigger.PRIMARY_ACTION;
						_requiresPrimaryKeyUpBeforePrimary = true;
						return( true );
					}
					else if( item != null && item.Prototype.Action != null && item.Prototype.Action.ShouldOfferAsAction( g.Player, ActionTarget.Unspecified ))
					{
						CmdUseItem.Fire( item, true );
						_lastValidInterruptKey = ActionTrigger.PRIMARY_ACTION;
						_requiresPrimaryKeyUpBeforePrimary = true;
						return( true );
					}
				}

				// Melee sets no lock, so holding primary keeps calling CmdMelee, and OnMeleeAttack
				// tracks repeated hits on one target.
				if( !hasGunActive )
				{
					CmdMelee.Fire( focus.Entity );
					OnMeleeAttack( focus.Entity );
					return( true );
				}
				else
				{
					// Holding primary fires continuously only for an automatic firearm; other
					// firearms fire through the tap and press branches below.
					FirearmFacet facet = g.Player.ActiveRangedWeapon.Facet as FirearmFacet;
					if( facet != null && g.Player.HasFireArmActive && facet.IsAutomatic )
					{
						CmdRangedRelease.Fire( g.Player );
						return( true );
					}
				}
			}

			// For a ranged weapon that is not a firearm, a tap melees and a press starts drawing;
			// _RangedRestOrReleaseEvt releases the draw when primary goes up.
			if( hasGunActive )
			{
				if( input.EvtTap( ActionTrigger.PRIMARY_ACTION ))
				{
					if( g.Player.HasFireArmActive )
					{
						( g.Player.ActiveRangedWeapon as FireArmModule ).IsAmmoOk( g.Player, true );
						CmdRangedRelease.Fire( g.Player );
						return( true );
					}
					else
					{
						CmdMelee.Fire( focus.Entity );
						return( true );
					}
				}
				else if( input.EvtDown( ActionTrigger.PRIMARY_ACTION ))
				{
					if( g.Player.HasFireArmActive )
					{
						// Ammo is checked only on first-time input, while the release command is
						// sent on every call that sees the down event.
						if( input.FirstTime )
						{
							( g.Player.ActiveRangedWeapon as FireArmModule ).IsAmmoOk( g.Player, true );
						}
						CmdRangedRelease.Fire( g.Player );
					}
					else
					{
						CmdRangedDraw.Fire();
					}

					_lastValidInterruptKey = ActionTrigger.PRIMARY_ACTION;
					return( true );
				}
				else if( input.EvtTap( ActionTrigger.RELOAD ) && g.Player.HasFireArmActive ) 
				{
					// Reload needs ammo in the inventory, a catalog-object item, or cube ammo in
					// the hotbar. It is refused while the weapon's item animation has played or
					// when the magazine is full, and without ammo an out-of-ammo warning is shown.
					// Both the reload and the warning consume the frame.
					FireArmModule firearm = (g.Player.ActiveRangedWeapon as FireArmModule);
					if( g.Player.HasEnoughAmmoInInventory( firearm.Entity ) || ( item.Flags & ItemFlags.Mask_CatalogObject ) != 0 || g.Player.HasCubeAmmoInHotbar( firearm.Entity ))
					{
						// firearm is automatic or charging animation is active
						if( firearm.Facet.ItemAnimation != string.Empty && firearm.AnimationPlayed )
						{
							return( false );
						}
						// clip is full - do not allow reloading
						if( firearm.LoadedBulletsCount == firearm.FireArmFacet.MagazineSize )
						{
							return( false );
						}
						g.Player.ActiveRangedWeapon.Reload( g.Player );
					}
					else
					{
						gui.g.ShowWarning( g.LangManager.GetTextValue( "character.shooting.outofammo" ));
					}

					return true;
				}

				return( false );
			}

			return( false );
		}

		/// <summary>
		/// Fires the drawn ranged weapon when primary is released. In DefaultMode it runs before
		/// _InterruptEvt, so that release is not treated as an interrupt.
		/// </summary>
		protected bool _RangedRestOrReleaseEvt( FrameInput input )
		{
			bool didFire = false;

			if( g.Player.PreparingRanged && g.Player.ActiveRangedWeapon != null )
			{
				if( input.EvtUp( ActionTrigger.PRIMARY_ACTION ))
				{
					CmdRangedRelease.Fire( g.Player );
					didFire = true;
				}
			}

			return( didFire );
		}
				
		/// <summary>
		/// Entity uses marked ExecuteOnClick fire on a secondary tap and the rest on a secondary
		/// press. Secondary then becomes the interrupt key, so releasing it can interrupt the
		/// resulting action.
		/// </summary>
		protected bool _UseEntityEvt( FrameInput input )
		{
			Focusable focus = g.Focusables.Focus;

			if( focus.HasEntityUse )
			{
				if( focus.EntityUse.ExecuteOnClick && input.EvtTap( ActionTrigger.SECONDARY_ACTION ))
				{
					CmdUseEntity.Fire( focus.Entity, focus.EntityUse );
					_lastValidInterruptKey = ActionTrigger.SECONDARY_ACTION;
					return true;
				}
				else if( !focus.EntityUse.ExecuteOnClick && input.EvtPress( ActionTrigger.SECONDARY_ACTION ))
				{
					CmdUseEntity.Fire( focus.Entity, focus.EntityUse );
					_lastValidInterruptKey = ActionTrigger.SECONDARY_ACTION;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A secondary tap on a lootable focus is consumed even when the placer blocks acting, so
		/// in that case the tap never reaches later handlers.
		/// </summary>
		protected bool _LootOrPickupEvt( FrameInput input )
		{
			if( !g.Player.CanInitiateAction )
			{
				return( false );
			}

			if( input.EvtTap( ActionTrigger.SECONDARY_ACTION ))
			{
				Focusable focused = g.Focusables.Focus;

				if( focused.CanLoot )
				{
					if( !g.Placer.IsBlockingAct )
					{
						CmdLootEntity.Fire( focused.Entity );
						_lastValidInterruptKey = ActionTrigger.SECONDARY_ACTION;
					}
					return( true );
				}
			}

			return( false );
		}
		
		/// <summary>
		/// Tries loot, then entity use, then drinking on a secondary press, all gated by
		/// CanInitiateAction.
		/// </summary>
		protected bool _SecondaryInteractionEvt( FrameInput input )
		{
			if( !g.Player.CanInitiateAction )
			{
				return( false );
			}

			if ( _LootOrPickupEvt( input ) )
			{
				return true;
			}
			
			if ( _UseEntityEvt( input ) )
			{
				return true;
			}

			if( input.EvtPress( ActionTrigger.SECONDARY_ACTION ) && _DrinkEvt( input ))
			{
				_lastValidInterruptKey = ActionTrigger.SECONDARY_ACTION;
				return( true );
			}

			return( false );
		}
		
		protected bool _StandUpFromRagdolledEvt( FrameInput input )
		{
			if( !g.Player.IsRagdolled )
			{
				return( false );
			}

			return( false );
		}

		/// <summary>
		/// Drinking needs an empty focus and Drinking.CanDrink. The action is looked up by name
		/// with First, which throws InvalidOperationException if no action is named DRINK.
		/// </summary>
		protected static bool _DrinkEvt( FrameInput input )
		{
			if( g.Focusables.Focus.IsEmpty && g.Player.Script.Drinking.CanDrink )
			{
				CmdAct.Fire( g.DB.Actions.First( x => x.Name.Equals( "DRINK" )));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Infinite-use items are cleared from the active hotbar slot. Other items open the item
		/// count panel and drop only a chosen amount above zero. Spawn-chain, animal and vehicle
		/// slots are cleared. Any tap while the player can act is consumed, whatever the slot
		/// holds.
		/// </summary>
		protected static bool _DropActiveItemEvt( FrameInput input )
		{
			if( input.EvtTap( ActionTrigger.DROP_ACTIVE_ITEM ) && g.Player.CanAct )
			{
				HotbarSlotData slot = g.Player.GetActiveHotbarSlot();
				switch( slot.Type )
				{
					case HotbarSlotContentType.ITEM:
					{
						Item item = slot.Item;
						if( item.InfiniteUse )
						{
							CmdHotbarSet.Fire( default( HotbarSlotData ), g.Player.GetActiveHotbarSlotIndex(), false, false );
						}
						else
						{
							gui.g.YCanvasGUI.ItemCountPanel.Init( 1, item.Count, item.Count, item, ( Item x, int y ) => { if( y > 0 ) { CmdDrop.Fire( x, y ); } }, false, 1, true );
						}
						break;
					}
					case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
					case HotbarSlotContentType.CUBE_ANIMAL:
					case HotbarSlotContentType.CUBE_VEHICLE:
						CmdHotbarSet.Fire( default( HotbarSlotData ), g.Player.GetActiveHotbarSlotIndex(), false, false );
						break;
				}

				return true;
			}

			return false;
		}

		#region scroll helpers
		/// <summary>
		/// Each wheel event moves the value by one step, 1/(numberOfSteps-1), in the wheel's
		/// direction, whatever its magnitude; with 5 steps that is 0.25. Scrollbars with fewer than
		/// two steps are left alone, which also avoids a division by zero.
		/// </summary>
		public static bool _ScrollScrollbarEvt( FrameInput input, Scrollbar scrollBar )
		{
			if( input.FirstTime )
			{
				float wheel = input.MouseWheel;
				if( wheel != 0 && scrollBar.numberOfSteps > 1 )
				{
					scrollBar.value += ( 1f / ( scrollBar.numberOfSteps - 1 ) ) * Mathf.Sign( wheel );
					return true;
				}

				return false;
			}
			
			return false;
		}
		#endregion
		
		/// <summary>
		/// Hotbar keys map to slots; wheel up selects the previous slot and wheel down the next. A
		/// recognised key or wheel movement is consumed even when the player cannot swap items.
		/// </summary>
		private static bool _SwitchActiveItemEvt( FrameInput input )
		{
			// index starts at -1 and i at ACTIVATE_HOTBAR_SLOT_1, so the ten triggers from ACTIVATE_HOTBAR_SLOT_1
			// map to hotbar indices -1 through 8.
			for( int i = (int) ActionTrigger.ACTIVATE_HOTBAR_SLOT_1, index = -1; index < 9; ++i, ++index )
			{
				if( input.EvtDown( (ActionTrigger) i ))
				{
					if( g.Player.CanSwapActiveItem )
					{
						gui.g.YHotbar.RequestActivateHotbarSlotIndex( index, true );
					}
					return true;
				}
			}

			if( input.FirstTime )
			{
				float wheel = input.MouseWheel;
				
				if( wheel > 0 )
				{
					if( g.Player.CanSwapActiveItem )
					{
						gui.g.YHotbar.SelectPrevSlot();
					}
					return true;
				}
				else if( wheel < 0 )
				{
					if( g.Player.CanSwapActiveItem )
					{
						gui.g.YHotbar.SelectNextSlot();
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Handlers are tried left to right, and the first to return true stops the rest.
		/// </summary>
		protected bool _GuiHotkeysEvt( FrameInput input )
		{
			return _ToggleGuiEvt( input ) || _ToggleInventoryEvt( input ) || _ToggleCraftingEvt( input ) || _ToggleCharacterPanel( input )
			       || _EnterChatEvt( input ) || _EnterConfigPanelEvt( input ) || _SelectHotbarItemPrevEvt( input )
			       || _SelectHotbarItemNextEvt( input );
		} // _GuiHotkeysEvt()

		/// <summary>
		/// Turn the camera to a free-flight mode.
		/// </summary>
		/// <param name="input"></param>
		static public bool _SwitchCameraTypeEvt( FrameInput input )
		{
			// Switching is allowed only when the game mode gives the player movement control.
			if( input.EvtDown( ActionTrigger.SWITCH_CAMERA ) && CGameModeManager.Instance.HasPlayerControlMovement() )
			{
				CSingleton<CCameraManager>.Instance.SwitchGameCameraType();
				return( true );
			}

			return( false );
		} // _SwitchCameraTypeEvt()

		/// <summary>
		/// Allows the camera to rotate to free when held down.
		/// </summary>
		/// <param name="input"></param>
		public static bool _ToggleCameraRotationEvt( FrameInput input )
		{
			// On every call, holding the rotation key or having the static force flag set enables
			// free rotation, and anything else disables it. The method always returns false, so
			// the chain continues.
			bool shouldRotateFreeCamera = input.GetState( ActionTrigger.TOGGLE_CAMERA_ROTATION ) || bForceFreeCameraRotation ;

			if( shouldRotateFreeCamera )
			{
				CSingleton<CCameraManager>.Instance.EnableFreeGameCameraRotation(true);
			}
			else
			{
				CSingleton<CCameraManager>.Instance.EnableFreeGameCameraRotation(false);
			}

			return ( false );
		} // _ToggleCameraRotationEvt()

		/// <summary>
		/// Resets the static flag, which would otherwise keep the value set in an earlier scene.
		/// </summary>
		[ExecuteOnYlandSceneStartup]
		static private void ClearForcedFreeCameraRotation()
		{
			bForceFreeCameraRotation = false;
		}

		/// <summary>
		/// If true, the camera rotation is disabled until it is off again.
		/// Map markers can be placed by clicking anywhere on the map, and rotating the camera will
		/// just complicate with little to no value to the user.
		/// Block picking mode can benefit from this as well, if the player is not immobile.
		/// </summary>
		public static bool bForceFreeCameraRotation = false;

		/// <summary>
		/// Toggles GUI show/hide
		/// </summary>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _ToggleGuiEvt( FrameInput input )
		{
			if( input.EvtDown( ActionTrigger.TOGGLE_GUI ) )
			{
				// The hidden-GUI warning appears only when the HUD is visible, that is, on the
				// press that hides it.
				if( CSingleton<gui.YGUICanvas>.Instance.HUDVisibilityState == gui.YGUICanvas.EHUDState.HUDVisible )
				{
					CSingleton<gui.YGUIWarnings>.Instance.ShowMessage( LanguageManager.Instance.GetTextValue( "general.warning.GUIhidden" ));
				}
				CSingleton<gui.YGUICanvas>.Instance.ToggleVisibility();
				
				return( true );
			}
			return( false );
		}

		/// <summary>
		/// Activates chat console.
		/// </summary>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _EnterChatEvt( FrameInput input )
		{
			if( input.EvtDown( ActionTrigger.CHAT ))
			{
				// Each press while the counter is positive decrements it and is left unconsumed;
				// with a value of 2, the next two presses are ignored and the third opens chat.
				if( SkipEnterChat > 0 )
				{
					--SkipEnterChat;
					return false;
				}
				CSingleton<gui.YGUIConsole>.Instance.ActivateChatTextInput();

				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Config panel hotkey, currently does nothing.
		/// </summary>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _EnterConfigPanelEvt( FrameInput input )
		{
			return( false );
		}

		/// <summary>
		/// Counter read and decremented by _EnterChatEvt, which never takes it below zero.
		/// </summary>
		static public int SkipEnterChat = 0;

		/// <summary>
		/// Act emote trigger.
		/// </summary>
		/// <param name="input"></param>
		/// <param name="trigger">Trigger.</param>
		/// <param name="emote">Emote.</param>

		private static bool CheckEmoteEvt( FrameInput input, ActionTrigger trigger, PlayerEmote emote )
		{
			// Fires the emote on a tap of the given trigger and reports whether it did.
			if( input.EvtTap( trigger ))
			{	CmdEmote.Fire( emote );
				return true;
			}
			else
			{	return false;
			}
		}
		
		/// <summary>
		/// Fires CmdCallPet when the given trigger goes down.
		/// </summary>
		private static bool CheckCallPetEvt( FrameInput input, ActionTrigger trigger, CallPetAnim callanim )
		{
			if( input.EvtDown( trigger ))
			{
				CmdCallPet.Fire();
				return true;
			}
			else
			{	return false;
			}
		}

		/// <summary>
		/// Emote activator for Dance / Threat animations.
		/// </summary>
		private const int _danceCount = 3;
		/// <summary>
		/// Position in the dance cycle, static and therefore shared by all controllers.
		/// </summary>
		private static int _lastDance = 0;

		public static bool _ToggleDanceOrGestureAnimEvt( FrameInput input )
		{
			PlayerEmote _danceEmote = PlayerEmote._BEGIN;
			// Turns the cycle index into the emote to send. The index advances only when the dance
			// emote actually fires, going 0, 1, 2, 0.
			switch( _lastDance )
			{
			case 0:
				_danceEmote = PlayerEmote._BEGIN;
				break;
			case 1:
				_danceEmote = PlayerEmote.DANCE_MACARENA;
				break;
			case 2:
				_danceEmote = PlayerEmote.DANCE_MOONWALK;
				break;
			default:
				break;
			}

			if( CheckEmoteEvt( input, ActionTrigger.EMOTE_DANCE, _danceEmote ))
			{
				// now toggling after the executed emove is guaranteed
				_lastDance = (_lastDance + 1) % _danceCount;
				return true;
			}
			else if( CheckEmoteEvt( input, ActionTrigger.EMOTE_THREATEN, PlayerEmote.THREATEN ))
			{
				return true;
			}
			else if( CheckEmoteEvt( input, ActionTrigger.EMOTE_WAVING, PlayerEmote.WAVE ))
			{
				return true;
			}
			else if( CheckEmoteEvt( input, ActionTrigger.EMOTE_FACEPALM, PlayerEmote.FACEPALM ))
			{
				return true;
			}
			else
			{
				return false;
			}
		} // _ToggleDanceOrGestureAnimEvt()
		
		/// <summary>
		/// Fires the pet call when CALL_PET goes down.
		/// </summary>
		public static bool _TogglePetCallingAnimEvt( FrameInput input )
		{
			CallPetAnim _petCallingAnim = CallPetAnim._BEGIN;

			if( CheckCallPetEvt( input, ActionTrigger.CALL_PET, _petCallingAnim ))
			{
				return true;
			}
			return false;
		} // _TogglePetCallingAnimEvt()

		/// <summary>
		/// If active, cut to aim mode.
		/// </summary>
		/// <param name="input"></param>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _ToggleAimMode( FrameInput input )
		{
			return( false );
		} // _ToggleAimMode()
		
		/// <summary>
		/// Toggle character panel.
		/// </summary>
		/// <param name="input"></param>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _ToggleCharacterPanel( FrameInput input )
		{
			// Opening the character panel interrupts the current action first; pressing the key
			// while the panel is open goes back in the panel succession.
			if( input.EvtDown( ActionTrigger.TOGGLE_CHARACTER_PANEL ) )
			{
				if( !gui.g.CharPanel.IsActive )
				{
					CmdInterrupt.Fire();
					gui.g.PanelManager.ShowPanel( gui.g.CharPanel );
				}
				else
				{
					gui.g.PanelManager.GoBackInPanelSuccession();
				}

				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Toggle crafting panel.
		/// </summary>
		/// <param name="input"></param>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _ToggleCraftingEvt( FrameInput input )
		{
			// Interrupts the current action if the panel is closed. It then opens the panel in
			// crafting mode, switches an open panel to crafting, or goes back when crafting is
			// already shown, so the key toggles.
			if( input.EvtDown( ActionTrigger.TOGGLE_CRAFTING ) )
			{
				if( !gui.g.CharPanel.IsActive )
				{
					CmdInterrupt.Fire();
				}

				if( gui.g.CharPanel.IsActive )
				{
					if( gui.g.CharPanel.CurrentMode != gui.YGUICharPanel.EMode.CRAFTING )
					{
						gui.g.CharPanel.OnSetModeCrafting();
					}
					else
					{
						gui.g.PanelManager.GoBackInPanelSuccession();
					}
				}
				else
				{
					gui.g.PanelManager.ShowPanel( gui.g.CharPanel );
					gui.g.CharPanel.OnSetModeCrafting();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Toggle inventory panel.
		/// </summary>
		/// <param name="input"></param>
		/// <returns>true if its taking profit of that input</returns>
		public static bool _ToggleInventoryEvt( FrameInput input )
		{
			// Same toggle as the crafting key, using the inventory mode.
			if( input.EvtDown( ActionTrigger.TOGGLE_INVENTORY ) )
			{
				if( !gui.g.CharPanel.IsActive )
				{
					CmdInterrupt.Fire();
				}

				if( gui.g.CharPanel.IsActive )
				{
					if( gui.g.CharPanel.CurrentMode != gui.YGUICharPanel.EMode.INVENTORY )
					{
						gui.g.CharPanel.OnSetModeInventory();
					}
					else
					{
						gui.g.PanelManager.GoBackInPanelSuccession();
					}
				}
				else
				{
					gui.g.PanelManager.ShowPanel( gui.g.CharPanel );
					gui.g.CharPanel.OnSetModeInventory();
				}

				return true;
			}

			return false;
		} // _ToggleInventoryEvt()
		
		/// <summary>
		/// Unlike the wheel and number keys in _SwitchActiveItemEvt, these keys change slots
		/// without checking CanSwapActiveItem.
		/// </summary>
		public static bool _SelectHotbarItemPrevEvt( FrameInput input )
		{
			if( input.EvtDown( ActionTrigger.PREV_HOTBAR_ITEM ))
			{
				gui.g.YHotbar.SelectPrevSlot();
				return true;
			}
			return false;
		}
		
		public static bool _SelectHotbarItemNextEvt( FrameInput input )
		{
			if( input.EvtDown( ActionTrigger.NEXT_HOTBAR_ITEM ))
			{
				gui.g.YHotbar.SelectNextSlot();
				return true;
			}
			return false;
		} // _SelectHotbarItemNextEvt()
		
		/// <summary>
		/// Test helper to rotate the current camera.
		/// </summary>
		/// <param name="value"></param>
		protected void RotateCamera( Vector3 value )
		{
			g.CameraMgr.activeCamera.Rotate( value, true, false );
		}

		public bool forceMovementTowardsCamera
		{
			get { return m_ForceMoveTowardsCam; }
			set { m_ForceMoveTowardsCam = value; }
		}
		
		/// <summary>
		/// Get or set primary axis values.
		/// </summary>
		public Vector3 primaryAxisValues
		{
			get { return m_PrimaryAxisValues; }
			set { m_PrimaryAxisValues = value; }
		}

		/// <summary>
		/// Get or set look axis values.
		/// </summary>
		public Vector3 secondaryAxisValues
		{
			get { return m_SecondaryAxisValues; }
			set { m_SecondaryAxisValues = value; }
		}
		
		/// <summary>
		/// Get or set primary axis magnitude.
		/// </summary>
		public float primaryAxisMagnitude
		{
			get { return m_PrimaryAxisMagnitude; }
			set { m_PrimaryAxisMagnitude = value; }
		}

		/// <summary>
		/// Get or set look axis magnitude.
		/// </summary>
		public float secondaryAxisMagnitude
		{
			get { return m_SecondaryAxisMagnitude; }
			set { m_SecondaryAxisMagnitude = value; }
		}

		/// <summary>
		/// Get the angle considered to define if point are considered as forward, with respect to camera forward.
		/// </summary>
		public float stickyForwardAngle
		{
			get { return m_StickyForwardAngle; }
		}
		
		/// <summary>
		/// Check if rotation axis input is active.
		/// </summary>
		public bool rotationInputActive
		{
			get { return m_RotationInputActive; }
		}

		private void Awake()
		{
			// Logs the concrete controller type when the component wakes.
			Debug.LogFormat("create controller " + GetType().Name );
		}

		/// <summary>
		/// _Placer reads entries from this array at (int)ActionTrigger indices.
		/// </summary>
		public Keybind[] Bindings
		{
			get { return BindingSet.Bindings; }
		}
		
		/// <summary>
		/// Supplied by each controller; Bindings forwards to its array.
		/// </summary>
		public abstract BindingsBase BindingSet { get; }
	}
	
} // namespace
