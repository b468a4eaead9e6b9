/*
 * Picks which nearby entity the local player is focusing on and announces changes. While active,
 * Update calls Refresh every 0.15 s of game time. Refresh builds one or two sphere sweeps along
 * the reticle ray, depending on the camera type. SphereSweep filters and ranks the entities those
 * sweeps hit into m_Focusable, and the lowest-ranked candidate becomes Focus. Assigning a new
 * Focus raises OnFocusChanged, and HandleHighlights, subscribed in OIAwake, moves the highlight to
 * the new entity. A sticky flag set by OnActStart freezes the focus while a qualifying action
 * runs, and SetActive keeps a nesting counter that can switch the whole component off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Lives as a singleton: OIAwake registers the instance and its event handlers, and OIDestroy
	/// removes them in reverse.
	/// </summary>
	public class CPlayerFocus : CSingleton<CPlayerFocus>, IOrderlyInitialized
    {
        /// <summary>
        /// Starts with an empty delegate, so invoking it with no subscribers does nothing instead
        /// of throwing.
        /// </summary>
        public event Action<Focusable> OnFocusChanged = delegate { };

        private Focusable _focus;
		public Focusable Focus
		{
			get => _focus;
			set
			{
				// Assigning a value equal to the current one raises no event, so Refresh can
				// assign on every pass without spamming listeners.
				if (_focus != value)
				{
					_focus = value;
					OnFocusChanged(_focus);
				}
			}
		}

        private bool _stickyFocus;

        /// <summary>
        /// Nesting counter: each SetActive(false) subtracts one and each SetActive(true) adds one,
        /// so two deactivations need two activations; the component is active only while the
        /// counter is above zero, and it may go negative.
        /// </summary>
        private int _activeCounter = 1;

        public bool IsActive() => _activeCounter > 0;

        

        /// <summary>
        /// With force the counter is overwritten with 1 or 0 and earlier nesting is lost. Side
        /// effects run only when the active state flips. Example: counter 1, SetActive(false) gives
        /// 0 and disables; SetActive(false) gives -1; SetActive(true) gives 0, still inactive, so
        /// nothing happens.
        /// </summary>
        public void SetActive(bool active, bool force = false)
        {
            var wasActive = IsActive();
            if (force)
            {
                _activeCounter = (active) ? 1 : 0;
            }
            else
            {
                _activeCounter += (active) ? 1 : -1;
            }
            var nowActive = IsActive();
            if (nowActive != wasActive)
            {
                if (nowActive)
                {
                    enabled = true;
                    // If Refresh returns early because of a sticky focus it does not reschedule,
                    // so this zero makes Update retry on the next frame.
                    m_TNextRefresh = 0;
                    Refresh();
                }
				else
				{
					enabled = false;
					// Clearing through the property notifies listeners, so HandleHighlights
					// removes the current highlight.
					Focus = default;
				}
            }
        }

        private const float REFRESH_PERIOD = 0.15f;

        /// <summary>
        /// Time.time after which Update calls Refresh again.
        /// </summary>
        private float m_TNextRefresh;

        #region Refresh

        private void Refresh()
        {
            // A sticky focus keeps the current target. It is dropped only once the focused entity
            // exists but its Script has been destroyed, and then a normal refresh follows. The
            // early return skips the reschedule at the end, so this check repeats every frame
            // while the focus is sticky.
            if (_stickyFocus)
            {
                if (Focus.Entity != null && !Focus.Entity.Script)
                {
					_stickyFocus = false;
                }
                else
                {
                    return;
                }
            }
            
            
            // The sweeps reach 30% past the reach radius, so entities just outside reach are still
            // hit; the squared-distance checks in SphereSweep then decide which loot, attack and
            // use flags apply.
            const float FocusReachBonus = 1.3f;

            var desiredFocus = default(Focusable);

            bool canFocus = !(g.Player == null
                || g.Player.IsDead       // Can't focus Entities if dead
                || (g.Player.Anchor != null && !(g.Player.Anchor is MountModule))
                || g.Player.IsOperatingMachine // Can't focus anything else if the Player is operating a machine
                || g.Player.IsSittingOrLying()
                || !CGameModeManager.Instance.HasPlayerCharacterForm());

            if (canFocus)
            {
                // These buffers are reused on every refresh; clearing m_Processed lets every
                // entity be considered again.
                m_Focusable.Clear();
                m_Processed.Clear();
                _sweeps.Clear();

                var player = g.Player;
                var playerTransform = player.Transform;

                var focusReach = CGameModeManager.Instance.GetPlayerReachRadius();
                var focusReach2 = focusReach * focusReach;
                // The forward direction is flattened onto the horizontal plane and normalized;
                // SphereSweep uses it as the axis of its 25° focus cone.
                var playerHorizontalForward = playerTransform.forward;
                playerHorizontalForward.y = 0;
                playerHorizontalForward.Normalize();

                var cam = g.CameraMgr.activeCamera;
                
                // The first interactive or terrain collider on this ray, at any distance, counts
                // as being under the reticle. SphereSweep lets that collider bypass the occlusion
                // and cone tests and gives it the best ranks. Terrain is in the mask, so terrain
                // in front stops entities behind it from counting.
                Ray camViewportRay = cam.cameraComp.ViewportPointToRay(CGameModeManager.Instance.GetScreenReticlePosition());
                Collider colliderUnderReticle = null;
                if (Physics.Raycast(camViewportRay, out var viewportHit, float.MaxValue, g.Constant.MaskAllInteractive | g.Constant.LayerTerrainMask))
                {
                    colliderUnderReticle = viewportHit.collider;
                }

                Vector3 distanceCheckPoint = player.Script.AnchorCenterMass.position;
                // First-person camera: one 0.35-radius sweep starting half a radius ahead of the
                // camera; distances are measured from the player's anchor centre of mass.
                if (cam is CCameraFPS)
                {
                    float sweepRadius = 0.35f;
                    _sweeps.Add(new SphereSweepDescriptor
                    {
                        Radius = sweepRadius,
                        Direction = camViewportRay.direction,
                        Distance = focusReach * FocusReachBonus,
                        Origin = camViewportRay.origin + camViewportRay.direction * sweepRadius / 2,
                        DistanceCheckPoint = distanceCheckPoint,
                    });
                }
                else if (cam is CCameraZelda || cam is CCameraRotation)
                {
                    float sweepRadius = 0.45f;
                    // Third-person cameras: the reticle ray is intersected with a vertical plane
                    // through the player's centre facing the horizontal forward. The sweep start
                    // slides 35% of the way from the player toward that aimed point, horizontally
                    // only; for example, player x=0 and aimed x=10 gives x=3.5.
                    var playerGroundPlane = new Plane(playerHorizontalForward, -Vector3.Dot(playerHorizontalForward, distanceCheckPoint));
                    playerGroundPlane.Raycast(camViewportRay, out var distance);
                    Vector3 playerGroundPointAimedAt = camViewportRay.GetPoint(distance);

                    Vector3 distSlidePoint = distanceCheckPoint;
                    distSlidePoint.x = Mathf.Lerp(distanceCheckPoint.x, playerGroundPointAimedAt.x, 0.35f);
                    distSlidePoint.z = Mathf.Lerp(distanceCheckPoint.z, playerGroundPointAimedAt.z, 0.35f);

                    // Unshifted copy, so both sweeps measure distance and cone angle from the same
                    // point.
                    var distSlidePointForCheck = distSlidePoint;

                    // The two sweeps are placed one radius below and one radius above the slide
                    // point, 0.9 apart in total, to cover low and high targets.
                    distSlidePoint.y -= sweepRadius; 

                    _sweeps.Add(new SphereSweepDescriptor
                    {
                        Radius = sweepRadius,
                        Direction = camViewportRay.direction,
                        Distance = focusReach * FocusReachBonus,
                        Origin = distSlidePoint + camViewportRay.direction * sweepRadius / 2,
                        DistanceCheckPoint = distSlidePointForCheck,
                    });

                    distSlidePoint.y += sweepRadius * 2;

                    _sweeps.Add(new SphereSweepDescriptor
                    {
                        Radius = sweepRadius,
                        Direction = camViewportRay.direction,
                        Distance = focusReach * FocusReachBonus,
                        Origin = distSlidePoint + camViewportRay.direction * sweepRadius / 2,
                        DistanceCheckPoint = distSlidePointForCheck,
                    });
                }
                else if (cam.GetCameraType() != CCameraManager.ECameraType.Free)
                {
                    // A Free camera adds no sweeps and leaves no focus without logging; any other
                    // unlisted camera logs this error and also adds no sweeps.
                    Debug.LogError("Running focus with unknown camera");
                }

                for (int i = 0; i < _sweeps.Count; i++)
                {
                    SphereSweepDescriptor sweep = _sweeps[i];

                    // Each cast writes at most 128 hits, including triggers, into the shared
                    // _hitPool, and they are processed before the next cast overwrites the pool.
                    int hitCount = Physics.SphereCastNonAlloc(
                        origin: sweep.Origin,
                        radius: sweep.Radius,
                        direction: sweep.Direction,
                        results: _hitPool,
                        maxDistance: sweep.Distance,
                        layerMask: g.Constant.MaskAllInteractive,
                        queryTriggerInteraction: QueryTriggerInteraction.Collide);

                    SphereSweep(
                        hits: _hitPool,
                        count: hitCount,
                        player: player,
                        distanceCheckPoint: sweep.DistanceCheckPoint,
                        focusReach2: focusReach2,
                        colliderUnderReticle: colliderUnderReticle,
                        playerHorizontalForward: playerHorizontalForward);
                }
                
                // find best focusable from queue
                int bestIdx = -1;
                // The lowest rank wins, and ties keep the earliest candidate. An empty list leaves
                // bestIdx at -1, so the focus is cleared.
                float bestRank = float.MaxValue;
                for (int i = 0; i < m_Focusable.Count; i++)
                {
                    if (m_Focusable[i].second < bestRank)
                    {
                        bestRank = m_Focusable[i].second;
                        bestIdx = i;
                    }
                }

                if (bestIdx >= 0)
                {
                    desiredFocus = m_Focusable[bestIdx].first;
                }
            }

            // The next refresh is scheduled whether or not focusing was possible.
            m_TNextRefresh = Time.time + REFRESH_PERIOD;
            Focus = desiredFocus;
        }

		/// <summary>
		/// Shared non-allocating buffer for the sphere casts; hits beyond its 128 slots are not
		/// reported.
		/// </summary>
		private readonly RaycastHit[] _hitPool = new RaycastHit[128];

        /// <summary>
        /// One sphere cast: where it starts, its direction, radius and length, and the point from
        /// which distances and cone angles are measured.
        /// </summary>
        private struct SphereSweepDescriptor
        {
            public Vector3 Origin;
            public Vector3 Direction;
            public Vector3 DistanceCheckPoint;
            public float Distance;
            public float Radius;
        }

        private readonly List<SphereSweepDescriptor> _sweeps = new List<SphereSweepDescriptor>();

        /// <summary>
        /// Turns the raw hits of one sweep into ranked candidates in m_Focusable. m_Processed is
        /// shared across all sweeps of a refresh, so an entity hit by several colliders or by both
        /// third-person sweeps is evaluated once, using its first hit collider.
        /// </summary>
        private void SphereSweep(RaycastHit[] hits, int count, Player player, Vector3 distanceCheckPoint, float focusReach2, Collider colliderUnderReticle, Vector3 playerHorizontalForward)
        {
            for (int i = 0; i < count; ++i)
            {
                Collider collider = hits[i].collider;
                // Hits with no CEntityScript on the collider or any of its parents are ignored.
                CEntityScript script = collider.GetComponentInParent<CEntityScript>();
                if (script != null)
                {
                    Entity entity = script.Entity;

                    if (entity == null
                        || entity == player
                        || entity.Prototype == null)
                    {
                        continue;
                    }

                    if (!entity.Interactable)
                    {
                        continue;
                    }

                    if (player.GetMountedAnimal() == entity)
                    {
                        continue;
                    }

                    // Entities that represent game logic are only focusable for players with the
                    // SEE_GAME_LOGIC passive skill.
                    if (entity.IsRepresentingGameLogic() && !player.HasPassiveSkill(PlayerAttribute.SEE_GAME_LOGIC))
                    {
                        continue;
                    }

                    // HashSet.Add returns false for an entity already seen in this refresh.
                    if (!m_Processed.Add(entity))
                    {
                        continue;
                    }

                    bool entityIsBuildMaterial = entity.Prototype.Class.Contains(KnownTags.BuildingMaterials);

                    var focusable = new Focusable(entity);

                    Vector3 entBoundClosestPoint = collider.ClosestPointOnBounds(distanceCheckPoint);
                    // Squared distance from the check point to the nearest point on the hit
                    // collider's bounds; comparing it with focusReach2 avoids a square root.
                    float distance = focusable.Distance2 = (entBoundClosestPoint - distanceCheckPoint).sqrMagnitude;

                    // Loot, attack and use selection needs the entity's main collider to be under
                    // the reticle or not occluded, and the squared distance to be within reach;
                    // otherwise the focusable keeps no flags or actions.
                    if (colliderUnderReticle == entity.Script.Collider ||
                        !IsBehindObstacle(player, entity))
                    {
                        if (CmdLootEntity.IsLootable(entity)
                            && distance <= focusReach2)
                        {
                            focusable.Flags |= FocusFlags.Lootable;
                        }

                        if (entity.Attackable
                            && distance <= focusReach2)
                        {
                            focusable.Flags |= FocusFlags.Attackable;
                        }

                        if (distance <= focusReach2)
                        {
                            // select the EntityUse for this focused entity
                            entity.SelectAction(player, out focusable.EntityUse);

                            entity.SelectInteraction(player, out focusable.CustomPrimaryAction);
                        }
                    }

                    // Only entities that ended up with some capability are ranked.
                    if (focusable.CanAnything)
                    {
                        Vector3 entityPosition = entity.Position;

                        // this is needed to give the same origin to the cones
                        _pointsToCheck[0] = new Vector3(entityPosition.x, distanceCheckPoint.y, entityPosition.z);
                        _pointsToCheck[1] = new Vector3(collider.bounds.min.x, distanceCheckPoint.y, collider.bounds.min.z);
                        _pointsToCheck[2] = new Vector3(collider.bounds.max.x, distanceCheckPoint.y, collider.bounds.max.z);

                        for (int p = 0; p < _pointsToCheck.Length; p++)
                        {
                            Vector3 point = _pointsToCheck[p];

                            Vector3 toEntity = (point - distanceCheckPoint).normalized;
                            float ha = Vector3.Dot(toEntity, playerHorizontalForward);
                            if (ha > m_ConeHACos || collider == colliderUnderReticle)
                            {
                                // Lower rank is better. A usable entity under the reticle gets
                                // -10000, and one in the cone gets -ha, between about -0.906 and
                                // -1. A plain building material gets -0.9 under the reticle and
                                // -ha+0.3 in the cone, so any usable entity inside the cone beats
                                // it, because -0.906 < -0.9.
                                if (entityIsBuildMaterial && !focusable.HasCustomPrimaryAction && !focusable.HasEntityUse)
                                {
									if (collider == colliderUnderReticle)
									{
										m_Focusable.Add(Tuple.Create(focusable, -0.9f));
									}
									else
									{
										m_Focusable.Add(Tuple.Create(focusable, -ha + 0.3f));
									}
                                }
                                else
                                {
                                    if (collider == colliderUnderReticle)
                                    {
										m_Focusable.Add(Tuple.Create(focusable, -10000f));
                                    }
									else
									{
										m_Focusable.Add(Tuple.Create(focusable, -ha));
									}
                                }
                                // Only the first passing point is used, so each entity is added at
                                // most once.
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        #endregion

        #region Occlusion tests

        /// <summary>
        /// Treats the target as visible as soon as any of up to four rays of at most 5 units is
        /// unobstructed. Two rays start at chest height (1.5) and two at the feet (0.1); each pair
        /// aims first at the target's bounds centre, then at the bounds point nearest to a point 1
        /// unit above the player. Game-logic and helper layers never block.
        /// </summary>
        private static bool IsBehindObstacle(Player player, Entity entity)
        {
            const float LengthLimit = 5;         // the maximum covered distance when raycasting
            var targetScript = entity.Script;
            var targetCollider = targetScript.Collider;
            var mask = ~(g.Constant.LayerGameLogicMask | g.Constant.LayerHelperObjectsMask);

            Vector3 targetCenter = entity.Script.Collider.bounds.center;
            Vector3 rayOrigin = player.Position + Vector3.up * 1.5f;
            Ray ray = new Ray(rayOrigin, targetCenter - rayOrigin);
            
            if (!IsOccluded(ray, LengthLimit, mask, targetScript))
            {
                return false;
            }
            
            rayOrigin = player.Position + Vector3.up * 0.1f;
            ray.direction = (targetCenter - rayOrigin).normalized;
            ray.origin = rayOrigin;
            if (!IsOccluded(ray, LengthLimit, mask, targetScript))
            {
                return false;
            }

            // A second target point, for large objects whose centre is hidden while a nearer part
            // is visible.
            var closestPointOnBounds = targetCollider.ClosestPointOnBounds(player.Position + Vector3.up);

            rayOrigin = player.Position + Vector3.up * 1.5f;
            ray = new Ray(rayOrigin, closestPointOnBounds - rayOrigin);
            if (!IsOccluded(ray, LengthLimit, mask, targetScript))
            {
                return false;
            }
            
            // And now, check from the player's feet (a bit harsher check)
            rayOrigin = player.Position + Vector3.up * 0.1f;
            ray = new Ray(rayOrigin, closestPointOnBounds - rayOrigin);
            return IsOccluded(ray, LengthLimit, mask, targetScript);
        }

        /// <summary>
        /// A ray that hits nothing within length is not occluded. Otherwise the hit counts as
        /// occlusion unless the collider belongs to the target's own entity script, found through
        /// the collider's parents. A target farther than length with nothing in between therefore
        /// counts as visible.
        /// </summary>
        private static bool IsOccluded(Ray ray, float length, int mask, CEntityScript targetScript )
        {
            if (!Physics.Raycast(ray, out var hit, length, mask))
            {
				return false;
            }
            
            var hitEntityGo = hit.collider.gameObject;
            CEntityScript script = hitEntityGo.GetComponentInParent<CEntityScript>();

            return targetScript != script;
        }

        private static bool CanPossiblyInteract(Entity entity)
        {
            return entity.Interactions.Length > 0 || entity.Attackable;
        }

        #endregion

        // Constants
        private static float m_ConeHalfAngle = 25f;
        /// <summary>
        /// Cosine of the 25° cone half-angle, about 0.906, compared against dot products in
        /// SphereSweep.
        /// </summary>
        private static float m_ConeHACos = Mathf.Cos(m_ConeHalfAngle * Mathf.Deg2Rad);

        [NonSerialized]
        private Vector3[] _pointsToCheck = new Vector3[3];

        /// <summary>
        /// The focus whose entity is currently highlighted; HandleHighlights uses it to switch the
        /// previous highlight off.
        /// </summary>
        [NonSerialized]
        private Focusable _lasthighlight;

        #region Monobehaviour

        private void Update()
        {
            // Skips while the game is cleaning up or has no player; the refresh schedule resumes
            // afterwards.
            if (g.IsCleaningUp || g.Player == null)
            {
                return;
            }

            // Check if focus needs to be updated
            if (Time.time > m_TNextRefresh)
            {
                Refresh();
            }
        }

        #endregion

        #region Highlights

        private bool m_HighlitingEnabled = true;

        /// <summary>
        /// Does nothing if highlighting is off or the entity is unchanged. Otherwise it turns off
        /// the old entity's highlight, if that entity still has a script, turns on the new one, and
        /// remembers the new focus.
        /// </summary>
        void HandleHighlights(Focusable focus)
        {
            if (!m_HighlitingEnabled)
            {
                return;
            }

            if (_lasthighlight.Entity == focus.Entity)
            {
                return;
            }

            if (_lasthighlight.Entity != null && _lasthighlight.Entity.Script != null)
            {
                EntityHighlight.USetHighlighted(_lasthighlight.Entity.Script, false);
            }

            if (focus.Entity != null)
            {
                EntityHighlight.USetHighlighted(focus.Entity.Script, true);
            }

            _lasthighlight = focus;
        }

        #endregion

        /// <summary>
        /// Candidates paired with their rank, rebuilt on every refresh.
        /// </summary>
        [NonSerialized]
        private List<Tuple<Focusable, float>> m_Focusable = new List<Tuple<Focusable, float>>();

        [NonSerialized]
        private HashSet<Entity> m_Processed = new HashSet<Entity>();

        #region Orderly OI

        /// <summary>
        /// Passing the current player as old and null as new unhooks the player callbacks and
        /// disables the component before the singleton is released.
        /// </summary>
        void IOrderlyInitialized.OIDestroy()
        {
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            OnPlayerChanged(g.Player, null);
            OnFocusChanged -= HandleHighlights;
            SingletonDestroy();
        }

        void IOrderlyInitialized.OIAwake()
        {
            // Only the instance that wins SingletonInit subscribes; it attaches to the current
            // player at once, as if that player had just been set.
            if (SingletonInit(this))
            {
                LocalCallbacks.OnPlayerChange += OnPlayerChanged;
                OnPlayerChanged(null, g.Player);

                OnFocusChanged += HandleHighlights;
            }
        }

        /// <summary>
        /// Moves the movement and action subscriptions from the old player to the new one; both
        /// interruption and normal end of an action release a sticky focus. The component is
        /// enabled only when a player exists and the counter is active.
        /// </summary>
        private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
            {
                oldPlayer.Callbacks.OnMoveStart -= HandleMovementStart;
                oldPlayer.Callbacks.OnMoveEnd -= HandleMovementEnd;
                oldPlayer.Callbacks.OnActStart -= OnActStart;
                oldPlayer.Callbacks.OnActInterrupted -= OnActEnd;
                oldPlayer.Callbacks.OnActEnd -= OnActEnd;
            }

            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnMoveStart += HandleMovementStart;
                newPlayer.Callbacks.OnMoveEnd += HandleMovementEnd;
                newPlayer.Callbacks.OnActStart += OnActStart;
                newPlayer.Callbacks.OnActInterrupted += OnActEnd;
                newPlayer.Callbacks.OnActEnd += OnActEnd;
            }

            enabled = newPlayer != null && IsActive();
        }

        void OnActStart(ActionExecution ae, float v)
        {
            var action = ae.Action.Prototype;
            if (ae.Target.IsEntity)
            {
                // The focus turns sticky only for actions on the focused entity that block
                // movement, turn the player to face the target and are not execute-on-click, so
                // the focus cannot jump away mid-action.
                if (ae.Target.Entity == Focus.Entity && !action.AllowMovement && action.AlignToFaceTarget && !action.ExecuteOnClick)
                {
                    _stickyFocus = true;
                }
            }
        }
        
        void OnActEnd(ActionExecution ae, float v)
        {
            _stickyFocus = false;
        }

        private void HandleMovementStart()
        {
        }

        private void HandleMovementEnd()
        {
            // Re-raises the event with the unchanged focus; HandleHighlights returns early for the
            // same entity, while other listeners get a chance to refresh.
            OnFocusChanged(Focus);
        }

        #endregion
    }
}
