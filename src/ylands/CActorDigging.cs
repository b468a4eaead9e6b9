/*
 * Finds where the player's aim meets water, terrain or buildings and keeps the resulting
 * terraforming target for the current tool. OnModelAttached binds a player, starts in the shared
 * smash mode and subscribes to active-item changes. Each such change rebuilds the mode from the
 * item's attack override action, and OnModelDetached unsubscribes. The instance RaycastTerrain
 * casts from eye height along the aim, and the Dig properties read the hit and TerraformingInfo it
 * stores.
 */
using System;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
	public class CActorDigging : MonoBehaviour
	{
		public const float Volume = 20f;

		public const int Radius = 1;

		public const float CutoffCosa = -0.2f;

		public const float Falloff = 0.6f;

		private const int SmashModeID = 0;

		/// <summary>
		/// Set by OnModelAttached and cleared by OnModelDetached. RaycastTerrain and
		/// MatchTerraformingModeWithActiveItem both dereference it, so they need it to be set.
		/// </summary>
		public Player AttachedPlayer { get; private set; }

		private RaycastHit m_LastHit;

		private static readonly SmashMode SMASH_MODE_INSTANCE = new SmashMode();

		private TerraformingModeContext m_currentDiggingMode;

		private TerraformingInfo m_currentTerramorphInfo;

		private Vector3 m_DigDir;

		private bool _bHaveHit = false;

		private bool _currentModeHasGizmo = false;

		public bool RequiresGizmo
		{
			get
			{
				return this._currentModeHasGizmo;
			}
		}

		public bool HaveHit
		{
			get
			{
				return this._bHaveHit;
			}
		}

		public RaycastHit LastHit
		{
			get
			{
				return this.m_LastHit;
			}
		}

		public void RaycastTerrain()
		{
			Ray ray = default(Ray);
			Vector3 aimDirection = this.AttachedPlayer.AimDirection;
			// The ray starts 1.8 units above the player position. The aim direction is also stored
			// as the dig direction.
			ray.origin = this.AttachedPlayer.Position + Vector3.up * 1.8f;
			ray.direction = (this.m_DigDir = aimDirection);
			this._bHaveHit = CActorDigging.RaycastTerrain(this.AttachedPlayer.World.Engine, ray, this.m_currentDiggingMode.TerraformMaxDistance, ref this.m_currentTerramorphInfo, this.m_currentDiggingMode, ref this.m_LastHit);
		}

		/// <summary>
		/// Tries water first when the mode asks for it, then a physics ray against the terrain and
		/// building layers, then a sphere cast in the scenario editor, then an air point when the
		/// mode allows it. A solid hit is then pushed into the surface in search of a translucent
		/// voxel. terraformingInfo is replaced only when the distance lies between the mode's
		/// minimum and maxDistance. Otherwise an existing info object is left as it was.
		/// </summary>
		public static bool RaycastTerrain(WorldEngine engine, Ray ray, float maxDistance, ref TerraformingInfo terraformingInfo, TerraformingModeContext terraformingContext, ref RaycastHit hitInfo)
		{
			// The casts reach half a unit past maxDistance. The explicit range checks further down
			// decide whether a target is used.
			float rayDistance = maxDistance + 0.5f;
			if (terraformingContext.RaycastWater)
			{
				VoxelRaycastHit voxelRaycastHit = default(VoxelRaycastHit);
				if (TerrainRaycaster.Raycast(engine, ray.origin, ray.direction, rayDistance, ref voxelRaycastHit, 0.5f, true, 0.5f) && voxelRaycastHit.VoxelType == VoxelTypes.FLUID)
				{
					Vector3 voxelWorldPosition = voxelRaycastHit.Block.Information.GetVoxelWorldPosition(voxelRaycastHit.Block.Coordinates, voxelRaycastHit.x, voxelRaycastHit.y, voxelRaycastHit.z);
					Vector3 toVoxel = voxelWorldPosition - ray.origin;
					// Projects the voxel position onto the ray: the length to the voxel times the
					// cosine of its angle to the ray gives the distance along the ray.
					hitInfo.point = ray.origin + ray.direction * toVoxel.magnitude * Vector3.Dot(toVoxel.normalized, ray.direction);
					hitInfo.distance = (hitInfo.point - ray.origin).magnitude;
					hitInfo.normal = Vector3.one;
					// A water hit outside the distance range falls through to the physics casts
					// below.
					if (hitInfo.distance <= maxDistance && hitInfo.distance >= terraformingContext.TerraformMinDistance)
					{
						terraformingInfo = terraformingContext.CreateTerraformInfo(voxelRaycastHit.Block, new VectorI3(voxelRaycastHit.x, voxelRaycastHit.y, voxelRaycastHit.z), new VectorI3(voxelRaycastHit.x, voxelRaycastHit.y, voxelRaycastHit.z), hitInfo.point, terraformingContext.ProcessHitNormal(hitInfo.normal), ray.origin);
						return true;
					}
				}
			}
			bool hit = Physics.Raycast(ray, out hitInfo, rayDistance, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask);
			if (g.IsScenarioEditorMode && !hit)
			{
				// In the scenario editor, a sphere cast with radius 1 catches near misses. The
				// point is then moved onto the ray at the same distance from the origin, so the
				// target stays on the aim line.
				hit = Physics.SphereCast(ray, 1f, out hitInfo, rayDistance, g.Constant.LayerTerrainMask | g.Constant.LayerBuildingsMask);
				if (hit)
				{
					float dist = Vector3.Distance(hitInfo.point, ray.origin);
					hitInfo.point = ray.GetPoint(dist);
					hitInfo.distance = dist;
				}
			}
			if (!hit && terraformingContext.CanHitAir)
			{
				// The air point sits 20 units along the ray and counts as a hit only if a terrain
				// block exists there. Its distance is set to the mode's minimum so that it can
				// pass the range check.
				hitInfo.distance = terraformingContext.TerraformMinDistance;
				hitInfo.point = ray.origin + ray.direction * 20f;
				hit = (WorldEngineExt.GetBlockFromWorldPosition(engine, hitInfo.point) != null);
				hitInfo.normal = Vector3.up;
			}
			if (terraformingInfo == null)
			{
				// Guarantees an object exists for the isValid writes below.
				terraformingInfo = new TerraformingInfo(false, null, null, VectorI3.zero, VectorI3.zero, Vector3.zero, Vector3.up);
			}
			if (hit)
			{
				TerrainBlock block = WorldEngineExt.GetBlockFromWorldPosition(engine, hitInfo.point);
				if (block == null)
				{
					terraformingInfo.isValid = false;
					return false;
				}
				VectorI3 voxel = block.GetVoxelFromWorldPosition(hitInfo.point);
				VectorI3 firstVoxel = voxel;
				byte voxelByte = block.GetByte(voxel.x, voxel.y, voxel.z, false);
				VoxelTypes type = engine.Palette.GetType(voxelByte);
				int stepCount = 0;
				// Steps back 0.25 units against the normal on each pass. The check after each step
				// runs before the type is tested again. So a step that lands at y 1 or below, or
				// the seventh step, restores firstVoxel even if that step found a translucent
				// voxel. The point keeps its shifted position.
				while (type != VoxelTypes.TRANSLUCENT)
				{
					hitInfo.point += -hitInfo.normal * 0.25f;
					voxel = block.GetVoxelFromWorldPosition(hitInfo.point);
					voxelByte = block.GetByte(voxel.x, voxel.y, voxel.z, false);
					type = engine.Palette.GetType(voxelByte);
					if (voxel.y > 1 && ++stepCount <= 6)
					{
						continue;
					}
					voxel = firstVoxel;
					break;
				}
				if (hitInfo.distance <= maxDistance && hitInfo.distance >= terraformingContext.TerraformMinDistance)
				{
					terraformingInfo = terraformingContext.CreateTerraformInfo(block, voxel, voxel, hitInfo.point, terraformingContext.ProcessHitNormal(hitInfo.normal), ray.origin);
				}
			}
			else
			{
				terraformingInfo.isValid = false;
			}
			return hit;
		}

		public TerraformingInfo Info
		{
			get
			{
				return this.m_currentTerramorphInfo;
			}
		}

		public bool DiggPosValid
		{
			get
			{
				return this.m_currentTerramorphInfo.isValid;
			}
		}

		public VectorI3 DigTarget
		{
			get
			{
				return this.m_currentTerramorphInfo.voxel;
			}
		}

		public Vector3 DigWorldTarget
		{
			get
			{
				return this.m_currentTerramorphInfo.hitPoint;
			}
		}

		public TerrainBlock DigBlock
		{
			get
			{
				return this.m_currentTerramorphInfo.block;
			}
		}

		public Vector3 DigDir
		{
			get
			{
				return this.m_DigDir;
			}
		}

		public TerraformingModeContext CurrentDiggingMode
		{
			get
			{
				return this.m_currentDiggingMode;
			}
		}

		private void Awake()
		{
			// The component starts disabled. Its work happens only through the public methods that
			// callers invoke.
			base.enabled = false;
		}

		public void OnModelAttached(Player player)
		{
			this.AttachedPlayer = player;
			this.m_currentTerramorphInfo = new TerraformingInfo();
			// Smash mode is set before the item lookup so that a mode always exists.
			this.m_currentDiggingMode = CActorDigging.SMASH_MODE_INSTANCE;
			// This subscription is undone in OnModelDetached.
			player.Callbacks.OnActiveItemChanged += new Action<Item>(this.OnActiveItemChanged);
			this.MatchTerraformingModeWithActiveItem(false);
		}

		private void OnActiveItemChanged(Item item)
		{
			this.MatchTerraformingModeWithActiveItem(false);
		}

		public void MatchTerraformingModeWithActiveItem(bool bForceSmash)
		{
			if (this.m_currentDiggingMode != null)
			{
				// Dispose runs on whichever mode is current, including the shared smash instance.
				this.m_currentDiggingMode.Dispose();
			}
			this._currentModeHasGizmo = false;
			this.m_currentDiggingMode = CActorDigging.SMASH_MODE_INSTANCE;
			if (!bForceSmash)
			{
				Item activeItem = this.AttachedPlayer.ActiveItem;
				if (activeItem != null)
				{
					YAction yaction = activeItem.Prototype.AttackOverrideAction.Prototype ?? activeItem.Prototype.AttackOverrideAction.Prototype;
					// Only an action that implements ITerraformingModeProvider yields a
					// tool-specific mode, which also enables the gizmo. Anything else keeps smash
					// mode.
					ITerraformingModeProvider terraformingModeProvider = yaction as ITerraformingModeProvider;
					if (terraformingModeProvider != null)
					{
						this.m_currentDiggingMode = terraformingModeProvider.CreateTerraformingContext(this.AttachedPlayer);
						this._currentModeHasGizmo = true;
					}
					else
					{
						this.m_currentDiggingMode = CActorDigging.SMASH_MODE_INSTANCE;
					}
				}
			}
		}

		public void OnModelDetached()
		{
			// AttachedPlayer must still be set here. The removal uses a new delegate for the same
			// method and target, and C# delegate equality matches it to the subscribed one.
			this.AttachedPlayer.Callbacks.OnActiveItemChanged -= new Action<Item>(this.OnActiveItemChanged);
			this.AttachedPlayer = null;
		}
	}
}
