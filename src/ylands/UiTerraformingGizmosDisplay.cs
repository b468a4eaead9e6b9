/*
 * Draws terraforming aim aids for the local player each frame: a projector decal on the terrain
 * hit point and the current digging mode's gizmo object. When the player changes, the cached
 * player references are replaced, the projector is rebuilt under the new player's transform, and
 * the component stays enabled only while a player exists. LateUpdate hides everything when there
 * is no terraforming info, the GUI has disabled it, or the player cannot terraform. Otherwise it
 * raycasts through the digging component and passes the hit to the static UpdateTerraformGizmos,
 * which positions, tints and shows or hides the visuals.
 */
using System;
using Base.Assets;
using TerrainEngine;
using UnityEngine;
using ylands.gui;

namespace ylands
{
	public class UiTerraformingGizmosDisplay : CSingleton<UiTerraformingGizmosDisplay>
	{
		private CActorDigging _playerDigging;

		private Transform _playerTransform;

		private GameObject m_ProjectorGO;

		private Transform m_ProjectorTr;

		private Projector m_Projector;

		private Vector3 m_targetGizmoPosition;

		public bool DisabledByGUI;

		public UiTerraformingGizmosDisplay()
		{
		}

		private void Awake()
		{
			// Without UI the object destroys itself at once and never becomes the singleton.
			if (!g.WithUi)
			{
				UnityEngine.Object.DestroyImmediate(base.gameObject);
				return;
			}
			base.SingletonInit(this, true, true);
		}

		private void OnDestroy()
		{
			LocalCallbacks.OnPlayerChange -= this.OnPlayerChanged;
			base.SingletonDestroy();
		}

		private void Start()
		{
			LocalCallbacks.OnPlayerChange += this.OnPlayerChanged;
			// Subscribing first and then replaying the current player means the display starts in
			// the same state a later player change would produce.
			this.OnPlayerChanged(null, g.Player);
		}

		private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
		{
			this._playerTransform = null;
			this._playerDigging = null;
			if (newPlayer != null)
			{
				this._playerTransform = newPlayer.Transform;
				this._playerDigging = newPlayer.Script.Digging;
				// The old projector is destroyed before a new one is made, so at most one
				// projector hangs off the player.
				if (this.m_ProjectorGO)
				{
					UnityEngine.Object.DestroyImmediate(this.m_ProjectorGO);
				}
				this.m_ProjectorGO = UiTerraformingGizmosDisplay.CreateProjector(this._playerTransform);
				this.m_Projector = this.m_ProjectorGO.GetComponent<Projector>();
				this.m_ProjectorTr = this.m_ProjectorGO.transform;
			}
			else
			{
				this.ToggleHint(false);
			}
			// Disabling the component stops LateUpdate while there is no player; GetInfo would
			// otherwise dereference a null digging component.
			base.enabled = (newPlayer != null);
		}

		private TerraformingInfo GetInfo()
		{
			return this._playerDigging.Info;
		}

		private TerraformingModeContext GetMode()
		{
			return this._playerDigging.CurrentDiggingMode;
		}

		public static GameObject CreateProjector(Transform parentTransform)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(AssetManager.Instance.Load("Prefabs/Essentials/DiggProjector")) as GameObject;
			gameObject.transform.parent = parentTransform;
			Projector component = gameObject.GetComponent<Projector>();
			// The material is instantiated, so the per-hit colour change tints this copy and not
			// the shared asset.
			component.material = (UnityEngine.Object.Instantiate(AssetManager.Instance.Load("Materials/DiggGizmo")) as Material);
			// The projector starts off; LateUpdate turns it on only when the current mode uses a
			// projector.
			component.enabled = false;
			return gameObject;
		}

		private void DisableGizmo()
		{
			if (this.m_ProjectorGO)
			{
				this.m_ProjectorGO.SetActive(false);
				// The mode's gizmo is looked up only when terraforming info exists.
				if (this._playerDigging.Info != null)
				{
					GameObject gizmoObject = this._playerDigging.CurrentDiggingMode.GetGizmoObject();
					if (gizmoObject)
					{
						gizmoObject.SetActive(false);
					}
				}
			}
		}

		private void LateUpdate()
		{
			if (this.GetInfo() == null || this.DisabledByGUI || !this._playerDigging.AttachedPlayer.CanTerraform)
			{
				this.ToggleHint(false);
				this.DisableGizmo();
				return;
			}
			bool requiresGizmo = this._playerDigging.RequiresGizmo;
			Player attachedPlayer = this._playerDigging.AttachedPlayer;
			TerraformingModeContext mode = this.GetMode();
			if (mode != null && mode.GetGizmoObject())
			{
				mode.GetGizmoObject().SetActive(requiresGizmo);
			}
			if (this.m_Projector)
			{
				this.m_ProjectorGO.SetActive(true);
				this.m_Projector.enabled = (this.GetMode() != null && this.GetMode().IsUsingProjector);
			}
			// The raycast runs before HaveHit and LastHit are read on the next line.
			this._playerDigging.RaycastTerrain();
			UiTerraformingGizmosDisplay.UpdateTerraformGizmos(this.m_Projector, this.m_ProjectorTr, this.GetMode(), this.GetInfo(), this._playerDigging.HaveHit, this._playerDigging.LastHit, ref this.m_targetGizmoPosition, true);
			// The hint shows only when a gizmo is required and the active item carries a
			// YUltraTerraformer module.
			this.ToggleHint(requiresGizmo && attachedPlayer.ActiveItem != null && attachedPlayer.ActiveItem.Object.GetModule<YUltraTerraformer>() != null);
		}

		private void ToggleHint(bool enable)
		{
			if (YGUITerraformHint.Instance)
			{
				YGUITerraformHint.Instance.Toggle(enable);
			}
		}

		public static void UpdateTerraformGizmos(Projector projector, Transform projectorTr, TerraformingModeContext terraformingContext, TerraformingInfo terraformingInfo, bool wasHit, RaycastHit hitInfo, ref Vector3 targetGizmoPosition, bool isGizmoActive)
		{
			GameObject gizmoObject = terraformingContext.GetGizmoObject();
			if (wasHit)
			{
				// The projector sits one unit off the surface and looks back along the normal. For
				// example, a hit at (5,2,3) with normal (0,1,0) puts it at (5,3,3) facing down.
				// Its local yaw is then zeroed.
				projectorTr.position = hitInfo.point + hitInfo.normal;
				projectorTr.rotation = Quaternion.LookRotation(-hitInfo.normal);
				Vector3 localEulerAngles = projectorTr.localEulerAngles;
				localEulerAngles.y = 0f;
				projectorTr.localEulerAngles = localEulerAngles;
				projector.enabled = (isGizmoActive && terraformingContext.IsUsingProjector);
				// Green marks a valid target and red an invalid one, both at 0.2 alpha.
				projector.material.color = (terraformingInfo.isValid ? new Color(0f, 0.7f, 0f, 0.2f) : new Color(0.7f, 0f, 0f, 0.2f));
				if (gizmoObject)
				{
					if (terraformingContext.UpdateGizmoPosition() && terraformingInfo.block != null)
					{
						targetGizmoPosition = TerrainSurfaceUtility.GetWorldPosition(terraformingInfo.block, terraformingInfo.voxel, true);
						targetGizmoPosition.y = hitInfo.point.y;
						targetGizmoPosition = hitInfo.point;
						// A gizmo more than 10 units away snaps to the target. Closer ones ease
						// toward it: at deltaTime 0.02 the lerp factor is 0.2, so each frame
						// covers a fifth of the remaining distance.
						if (Vector3.Distance(gizmoObject.transform.position, targetGizmoPosition) > 10f)
						{
							gizmoObject.transform.position = targetGizmoPosition;
						}
						else
						{
							gizmoObject.transform.position = Vector3.Lerp(gizmoObject.transform.position, targetGizmoPosition, Time.deltaTime * 10f);
						}
					}
					gizmoObject.SetActive(isGizmoActive);
				}
			}
			else
			{
				// With no hit, both the gizmo and the projector are hidden.
				if (gizmoObject)
				{
					gizmoObject.SetActive(false);
				}
				projector.enabled = false;
			}
		}
	}
}
