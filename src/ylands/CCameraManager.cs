using System;
using System.Collections;
using UnityEngine;

namespace ylands
{

	/// <summary>
	/// Singleton owning every camera; only one camera and one AudioListener are meant to be active
	/// at a time.
	/// </summary>
	public class CCameraManager : CSingleton<CCameraManager>, IOrderlyInitialized
	{
		//-------------------------------------------------
		// Enums/Constants
		//

		public enum ECameraType
		{
			None = 0,
			FPS = 1,
			Zelda,
			Free,
			Aiming,
			Rotation,
		};

		/// <summary>
		/// Starts as Zelda so leaving free view goes to third person when nothing was recorded.
		/// </summary>
		private ECameraType m_lastCameraType = ECameraType.Zelda;
		public event Action OnCameraTypeChanged;

		public Transform TrackedTransform { get; private set; }
		public Transform RagdollTransform { get; private set; }
		public bool IsRagdollModeEnabled
		{
			get
			{
				return RagdollTransform != null;
			}
		}
		public void SetRagdollMode( bool enabled, Transform newTrackedTransform )
		{
			TrackedTransform = newTrackedTransform;
			// The tracked transform changes in either case; only enabling marks it as the ragdoll.
			RagdollTransform = enabled ? newTrackedTransform : null;
			activeCamera.OnRagdollModeChanged();
		}

		//-------------------------------------------------
		// Constants
		//

		private CCamera m_ActiveCamera;
		private ECameraType m_ActiveCameraType;
		private const ECameraType m_InitActiveCameraType = ECameraType.Zelda;			// Initial camera type

		//-------------------------------------------------
		//
		//-------------------------------------------------

		private bool m_CameraChangeInProgress = false;							// Camera change in progress
		private bool m_TogglingGameCameraRotationInProgress = false;			// Game camera rotation toggle in progress
		private bool m_IsUnderWater = false;									// Boolean to know if we are underwater

		//-------------------------------------------------
		// Dummy
		//

		/// <summary>
		/// This audiolistener will be activated only when the game is not yet initialized or camera is disabled.
		/// Only one audiolistener can be active in the scene
		/// </summary>
		private AudioListener _dummyListener;

		//-------------------------------------------------
		//
		//-------------------------------------------------
		public bool ShootingMode { get; set; }
		Ray m_lastValidCenterCameraRay;
		//-------------------------------------------------
		// Cameras
		//

		private CCameraZelda m_3rdPersonCam;
		private CCameraFPS m_1stPersonCam;
		private CCameraFree m_freeCam;
		private CCameraRotation m_rotationCam;
		private CCameraSky m_skyCamera;

		private bool _thirdPersonForced = false;

		//-------------------------------------------------
		// Init & Destroy methods
		//
		void IOrderlyInitialized.OIAwake()
		{
			if (SingletonInit(this))
			{
				_dummyListener = gameObject.AddComponent<AudioListener>();
				_dummyListener.enabled = false;
				LocalCallbacks.OnPlayerChange += ( oldPlayer, newPlayer ) => {
					if( oldPlayer != null )
					{
						// Handlers leave the old player before new ones are added, so no delegate
						// is left pointing at a stale player.
						oldPlayer.Callbacks.OnActiveItemChanged -= ThirdPersonCam.UpdateActiveItemRendering;
						oldPlayer.Callbacks.OnActiveItemChanged -= FirstPersonCam.UpdateActiveItemRendering;
						this.OnCameraTypeChanged -= ThirdPersonCam.UpdateActiveItemRendering;
						this.OnCameraTypeChanged -= FirstPersonCam.UpdateActiveItemRendering;
					}
					if( newPlayer != null )
					{
						// FPS only when the setting asks for it and third person is not locked;
						// force skips the lock check.
						ActivateCameraType( CvarBase<bool, CvarControlsCameraDefaultIsFPS>.Value && !this._thirdPersonForced ? ECameraType.FPS : ECameraType.Zelda, newPlayer.Transform, true, true );
						this.SetRagdollMode( false, newPlayer.Transform );
						this.activeCamera.UpdateCameraPositionAfterPlayerInstantRotation( newPlayer.EulerAngles );
						newPlayer.Callbacks.OnActiveItemChanged += ThirdPersonCam.UpdateActiveItemRendering;
						newPlayer.Callbacks.OnActiveItemChanged += FirstPersonCam.UpdateActiveItemRendering;
						this.OnCameraTypeChanged += ThirdPersonCam.UpdateActiveItemRendering;
						this.OnCameraTypeChanged += FirstPersonCam.UpdateActiveItemRendering;
					}
					else
					{
						// With no player the dummy listener takes over and both player cameras are
						// switched off.
						ActivateCameraType( ECameraType.None, null, false, true );
						if( m_1stPersonCam )
							m_1stPersonCam.Deactivate();
						if( m_3rdPersonCam )
							m_3rdPersonCam.Deactivate();
					}
				};
				// An empty handler means the event can be invoked without a null check.
				OnCameraTypeChanged = ()=>{ };
				OnCameraTypeChanged += AdjustLocalPlayerForCamera;



			}
		}

		void AdjustLocalPlayerForCamera()
		{
			if( g.Player != null && g.Player.Script ) {
				CPlayerScript pl = g.Player.Script;

				bool isFPSCameraState = g.CameraMgr.activeCameraType == ECameraType.FPS;
				pl.Visuals.SetFpsMode( isFPSCameraState, false );
				g.CameraMgr.activeCamera.InitMotionModes();
				pl.Animations.EnableFpsCameraAnimations( isFPSCameraState );

			}
		}


		void IOrderlyInitialized.OIDestroy()
		{
			SingletonDestroy();
		}

		private void ActivateInitCamera( Transform poi )
		{
			ActivateCameraType( m_InitActiveCameraType, poi);
		}

		/// <summary>
		/// Switch Camera Perspective between 3rd and 1st person
		/// </summary>
		public void SwitchGameCameraType()
		{
			if(m_CameraChangeInProgress)
				return;

			StartCoroutine(SwitchGameCameraTypeCor());
		}

		/// <summary>
		/// Switch Camera Perspective between free unrestricted and normal game camera
		/// </summary>
		public void ToggleFreeCamera()
		{
			if(m_CameraChangeInProgress)
				return;

			StartCoroutine(ToggleFreeCameraCor());
		}

		/// <summary>
		/// Toggles the free rotation mode for the game camera
		/// </summary>
		public void ToggleGameCameraRotation()
		{
			if(m_TogglingGameCameraRotationInProgress)
				return;

			StartCoroutine(ToggleGameCameraRotationCor());
		}

		/// <summary>
		/// Enables or disables the free rotation mode for the game camera
		/// </summary>
		/// <param name="freeRotation"></param>
		public void EnableFreeGameCameraRotation(bool freeRotation)
		{
			m_ActiveCamera.EnableFreeRotation(freeRotation);
		}

		/// <summary>
		/// Application has gained focus, reset aiming mode 'cause the cursor is now hidden
		/// </summary>
		void OnApplicationFocus(bool paused)
		{
			// This argument is really the focus flag; only a focus gain goes on below.
			if (paused == true)
                return;

            if (activeCameraType == ECameraType.Aiming)
            {
                // Passes false, so aiming leaves and goes back to the previous camera.
                ToggleAimingCamera(paused);
            }
		}

		//-------------------------------------------------
		// Camera Manager Methods
		//

		/// <summary>
		/// Switch Game Camera Type Coroutine
		/// </summary>
		private IEnumerator SwitchGameCameraTypeCor()
		{
			m_CameraChangeInProgress = true;
			// The in-progress flag holds through this delay, so repeated presses are ignored
			// instead of stacking.
			yield return YieldersUtil.WaitForSeconds( 0.1f );
			ECameraType activeCamType = this.activeCamera.GetCameraType();
			if( activeCamType == ECameraType.Zelda )
			{
				ActivateCameraType( ECameraType.FPS, this.TrackedTransform );
			}
			else if( activeCamType == ECameraType.FPS )
			{
				if( CSingleton<CCameraParameters>.Instance.enableFreeCamera )
				{
					ActivateCameraType( ECameraType.Free, this.TrackedTransform );
				}
				else
				{
					ActivateCameraType( ECameraType.Zelda, this.TrackedTransform );
				}
			}
			else
			{
				ActivateCameraType( ECameraType.Zelda, this.TrackedTransform );
			}
			m_CameraChangeInProgress = false;
		}

		/// <summary>
		/// Toggle Free Camera Coroutine
		/// </summary>
		private IEnumerator ToggleFreeCameraCor()
		{
			m_CameraChangeInProgress = true;

			// Pose is read before the delay so the free camera can start exactly where the player
			// was looking.
			Vector3 pos = this.activeCamera.m_Transform.position;
			Quaternion rot = this.activeCamera.m_Transform.rotation;

			yield return YieldersUtil.WaitForSeconds(0.1f);
			ECameraType activeCamType = this.activeCamera.GetCameraType();
			if( activeCamType == ECameraType.Free )
			{
				if( m_lastCameraType == ECameraType.Zelda )
				{
					ActivateCameraType( ECameraType.Zelda, this.TrackedTransform );
					this.activeCamera.transform.localPosition = Vector3.zero;
					this.activeCamera.transform.localRotation = Quaternion.identity;
				}
				else
				{
					ActivateCameraType( ECameraType.Zelda, this.TrackedTransform );
					// Going through Zelda first makes FPS differ from the active type, so
					// ActivateCameraType does not return early.
					ActivateCameraType( ECameraType.FPS, this.TrackedTransform );
				}
			}
			else
			{
				m_lastCameraType = activeCamType;
				if( activeCamType == ECameraType.Zelda )
				{
					ActivateCameraType( ECameraType.FPS, this.TrackedTransform );
					// Zelda passes through FPS on the way to free view.
					ActivateCameraType( ECameraType.Free, this.TrackedTransform );
				}
				else
				{
					ActivateCameraType( ECameraType.Free, this.TrackedTransform );
				}
				activeCamera.m_Transform.position = pos;
				activeCamera.m_Transform.rotation = rot;
			}
			m_CameraChangeInProgress = false;
		}

		private IEnumerator ToggleGameCameraRotationCor()
		{
			m_TogglingGameCameraRotationInProgress = true;
			yield return YieldersUtil.WaitForSeconds(0.1f);
			m_ActiveCamera.ToggleRotation();
			m_TogglingGameCameraRotationInProgress = false;
		}

		private static void AdjustReticleToActiveItem()
		{
		}

		public bool IsCenterCameraRayValid()
		{
			switch( this.activeCamera.GetCameraType() )
			{
				case ECameraType.Aiming:
					return true;
				case ECameraType.FPS:
					return true;
				case ECameraType.Free:
					return CGameModeManager.Instance.IsValidFreeCameraRaycast();
				case ECameraType.Zelda:
					// In third person the center ray counts only when free rotation is off; an
					// unlisted type gives false.
					return ((CCameraZelda) this.activeCamera).IsFreeRotation() == false;
			}

			return false;
		}

		public Ray GetLastValidCenterCameraRay()
		{
			if( IsCenterCameraRayValid() )
			{
				Ray newRay;
				if( !CGameModeManager.Instance.IsCursorForced() )
				{
					newRay = new Ray( g.Camera.transform.position, g.Camera.transform.forward );
				}
				else
				{
					newRay = g.CameraMgr.activeCamera.cameraComp.ViewportPointToRay( CGameModeManager.Instance.GetScreenReticlePosition() );
				}
				m_lastValidCenterCameraRay = newRay;
			}

			// When the current ray is invalid the last valid ray is returned; before any valid
			// frame it is a default Ray.
			return m_lastValidCenterCameraRay; 
		}

		/// <summary>
		/// Enables first person camera when player aims or fires using a throwable; switches back to previous camera when player cancels aiming or throw
		/// </summary>
		/// <param name="enable">Activate aim?</param>
		public void ToggleAimingCamera(bool enable)
		{
			// Ragdoll blocks aiming both ways, so the crosshair stays in its state.
			if (g.Player.IsRagdolled)
			{
				return;
			}

			if (g.Player.ActiveRangedWeapon != null)
			{
				g.Player.ActiveRangedWeapon.SetCrossHair(enable);
			}

			if (enable)
			{
				// Enable Aiming camera only if active item is shootable
				if (g.Player.ActiveRangedWeapon == null)
				{
					// No ranged weapon means aiming does not start, though the crosshair call
					// above was skipped as well.
					return;
				}

				ActivateCameraType( ECameraType.Aiming, TrackedTransform);
			}
			else
			{
				// Switch to previous camera
				if(PreviousCamera != null)
					ActivateCameraType(PreviousCamera.GetCameraType(), TrackedTransform);
			}
		}

		public CCamera PreviousCamera
		{
			get;
			set;
		}

		public void ActivateCameraType( ECameraType camType, Transform poi, bool alignWithTrackedTransform = false, bool force = false )
		{
			// Same type and same target does nothing, not even the type changed event.
			if( camType == m_ActiveCameraType && poi == TrackedTransform )
			{
				return;
			}

			// Third person lock blocks switching unless force is set.
			if( !CanBeSwitchedNow && !force )
				return;

			RemoveDummyListener();
			if( activeCamera)
			{
				this.PreviousCamera = activeCamera;
				activeCamera.Deactivate();
				// The outgoing listener is turned off so two listeners are never enabled at once.
				activeCamera.GetComponent<AudioListener>().enabled = false;
			}
			this.TrackedTransform = poi;
			_dummyListener.enabled = false;
			CCamera newActiveCamera = null;
			switch( camType )
			{
				case ECameraType.FPS:
					newActiveCamera = FirstPersonCam;
					break;
				case ECameraType.Free:
					newActiveCamera = FreeCam;
					break;
				case ECameraType.Zelda:
					newActiveCamera = ThirdPersonCam;
					break;
				case ECameraType.Rotation:
					newActiveCamera = RotationCam;
					break;
				case ECameraType.Aiming:
					// Aiming uses the first person camera.
					newActiveCamera = FirstPersonCam;
					break;
				case ECameraType.None:
					_dummyListener.enabled = true;
					// None returns before setting the active camera or type; the previous camera
					// stays deactivated but referenced.
					return;
			}
			// A type that matches no case leaves newActiveCamera null and this call throws.
			newActiveCamera.Activate(force);
			activeCamera = newActiveCamera;
			m_ActiveCameraType = camType;
			if( activeCamera != null)
				activeCamera.ResetPos();
			// Handlers run after the type is set, so they see the new camera.
			OnCameraTypeChanged();
			CCameraFog.RefreshFog();
		}


		public Texture2D GetSkyTexture()
		{
			if( m_skyCamera == null )
			{
				// Loaded lazily from the scene; throws if no CCameraSky exists.
				m_skyCamera = GameObject.FindObjectOfType( typeof( CCameraSky ) ) as CCameraSky;
			}

			return m_skyCamera.GetSkyShotTexture();
		}

		public RenderTexture GetSkyRenderTexture()
		{
			if( m_skyCamera == null )
			{
				m_skyCamera = GameObject.FindObjectOfType( typeof( CCameraSky ) ) as CCameraSky;
			}

			return m_skyCamera.GetSkyRenderTexture();
		}

		//-------------------------------------------------
		// Camera Instances
		//

		/// <summary>
		/// Returns the Zelda camera instance (if there's no reference to it, it will load it from the scene)
		/// </summary>
		public CCameraZelda ThirdPersonCam
		{
			get
			{
				if( m_3rdPersonCam == null )
				{
					m_3rdPersonCam = GameObject.FindObjectOfType( typeof( CCameraZelda ) ) as CCameraZelda;
					// Throws if the scene has no camera of this type.
					m_3rdPersonCam.Manager = this;
				}
				return m_3rdPersonCam;
			}
		}

		/// <summary>
		/// Returns the FPS camera instance (if there's no reference to it, it will load it from the scene)
		/// </summary>
		public CCameraFPS FirstPersonCam
		{
			get
			{
				if( m_1stPersonCam == null )
				{
					m_1stPersonCam = GameObject.FindObjectOfType( typeof( CCameraFPS ) ) as CCameraFPS;
					m_1stPersonCam.Manager = this;
				}
				return m_1stPersonCam;
			}
		}

		/// <summary>
		/// Returns the Free camera instance (if there's no reference to it, it will load it from the scene)
		/// </summary>
		public CCameraFree FreeCam
		{
			get
			{
				if( m_freeCam == null )
				{
					m_freeCam = GameObject.FindObjectOfType( typeof( CCameraFree ) ) as CCameraFree;
					m_freeCam.Manager = this;
				}
				return m_freeCam;
			}
		}

		/// <summary>
		/// Returns the Rotation camera instance (if there's no reference to it, it will load it from the scene)
		/// </summary>
		public CCameraRotation RotationCam
		{
			get
			{
				if( m_rotationCam == null )
				{
					m_rotationCam = GameObject.FindObjectOfType( typeof( CCameraRotation ) ) as CCameraRotation;
					m_rotationCam.Manager = this;
				}
				return m_rotationCam;
			}
		}

		private void RemoveDummyListener()
		{
			GameObject dummy = GameObject.Find("_DummyAudioListener");
			if(dummy)
			{
				Destroy(dummy);
			}
		}

		/// <summary>
		/// Current active camera
		/// </summary>
		public CCamera activeCamera
		{
			get { return m_ActiveCamera; }
			set { m_ActiveCamera = value; }
		}

		/// <summary>
		/// Active camera component
		/// </summary>
		public Camera activeCameraComp
		{
			get { return m_ActiveCamera.cameraComp; }
		}

		/// <summary>
		/// Active camera transform
		/// </summary>
		public Transform activeCameraTr
		{
			get { return m_ActiveCamera.GetTransform(); }
		}

		/// <summary>
		/// Returns the active camera type
		/// </summary>
		public ECameraType activeCameraType
		{
			get { return m_ActiveCameraType; }
		}

		//-------------------------------------------------
		//  Properties
		//

		public bool IsSubmerged
		{
			get { return m_IsUnderWater; }
			// Effects go to the current camera only; cameras activated later are not updated here.
			set { m_IsUnderWater = value; activeCamera.ToggleUnderwaterEffects(IsSubmerged); }
		}

		/// <summary>
		/// In some occasions we need to prevent the current camera from being changed, to avoid potential issues with the "real" active camera (zelda mode in metting related stuffs)
		/// </summary>
		private bool CanBeSwitchedNow
		{
			get { return !_thirdPersonForced; }
		}

		//-------------------------------------------------
		//  Methods
		//
		public void EnterZeldaLockedState()
		{
			if( activeCameraType != ECameraType.Zelda )
			{
				ActivateCameraType( ECameraType.Zelda, TrackedTransform );
			}
			// The lock is set after switching, since ActivateCameraType would refuse while locked.
			_thirdPersonForced = true;
		}

		public void ExitZeldaLockedState()
		{
			// Unlocked first so the switch back is allowed.
			_thirdPersonForced = false;
			if( PreviousCamera != null && activeCameraType != PreviousCamera.GetCameraType() )
			{
				ActivateCameraType( PreviousCamera.GetCameraType(), TrackedTransform );
			}
		}
	}
}
