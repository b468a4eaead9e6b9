/*
 * Moves pooled projectile objects along a fixed ballistic path and decides what happens when they
 * hit something. Each static Launch overload takes an object from a prefab pool, attaches a
 * ProjectileHandler and starts Fire. Fire resets the handler's per-shot state, makes the body
 * kinematic and arms a ten-second lifetime. FixedUpdate then computes the position from launch
 * time alone, LateUpdate reapplies it, and trigger or collision callbacks pass through StickInto.
 * An accepted hit either explodes, or damages the target and parents the projectile to it so
 * Timeout can fade it. Impacts and the lifetime both end in ReleaseGO, which hands the object back
 * to its pool once per shot.
 */
using BoltInternal;
using System.Collections;
using System.Collections.Generic;
using ylands.net;
using UnityEngine;
using System;

namespace ylands
{
    public class ProjectileHandler : MonoBehaviour
	{
        private PrefabReference _projectilePrefab; 
        private int _damage;
        private DamageType _damageType;
        private Entity _owner;
        /// <summary>
        /// Set once a hit is accepted; while true, FixedUpdate and LateUpdate stop moving the
        /// object and further triggers are ignored.
        /// </summary>
        private bool _contact;

        private Rigidbody _rigidBody;
        private Collider _collider;
        /// <summary>
        /// Seconds of unpaused fixed-step time since Fire, and the only time input to the
        /// trajectory formula.
        /// </summary>
        private float _tFromLaunch;
        private float _speed;
        private float _blastRadius;
        private bool _useGravity;
        /// <summary>
        /// Launch ray; with _speed and _useGravity its origin and direction fully define the path,
        /// so physics forces never bend it.
        /// </summary>
        private Ray _ray;
        private DontGoThroughThings _dgts;
        private Transform _transform;
        /// <summary>
        /// Seconds a stuck projectile stays visible before Timeout starts fading it.
        /// </summary>
        private float _vanishingTime;
        /// <summary>
        /// Minimum straight-line distance from the launch origin before StickInto accepts a hit.
        /// </summary>
        private float _minDistanceToTravel;

        /// <summary>
        /// Pose computed in FixedUpdate and reapplied in LateUpdate.
        /// </summary>
        private Vector3 _position;
        private Vector3 _forward;
        /// <summary>
        /// Guards ReleaseGO so the object is released once per shot; Fire clears it when the pooled
        /// object is reused.
        /// </summary>
        private bool _released;

        /// <summary>
        /// One shared delegate that casts its state argument back to the handler, so the fade
        /// callback in Timeout needs no per-projectile closure.
        /// </summary>
        private static Action<object> ReleaseGoDelegate = a =>
        {
            var projectile = (ProjectileHandler)a;
            projectile.ReleaseGO();
        };
        /// <summary>
        /// Shared by all handlers; Timeout clears it before filling it and copies what it needs
        /// into a local array before yielding.
        /// </summary>
        private static readonly List<MeshRenderer> _meshRendererBuffer = new List<MeshRenderer>(8);


        /// <summary>
        /// Cannon shot: crushing damage, gravity on, 1 s stuck time, no minimum travel and a blast
        /// radius of 1, so an impact makes a puff explosion rather than sticking.
        /// </summary>
        public static ProjectileHandler Launch(Ray ray, Entity attacker, Cannon cannon)
        {

            var facet = (CannonFacet)cannon.Facet;

            var go = facet.ProjectilePrefab.Pool.GetDefaultObject(false, true);
            var handler = go.AddMissingComponent<ProjectileHandler>();
            handler.StartCoroutine(handler.Fire(ray, 
                attacker, 
                facet.ProjectilePrefab, 
                facet.ProjectileDamage, 
                DamageType.Crushing, 
                facet.ShotSpeed,
                true, 
                1.0f,
				0.0f,
                useEntityRotation: false,
				rotation: Quaternion.identity,
				blastRadius: 1.0f)
            );
            return handler;
        }

		/// <summary>
		/// Hand weapon shot: damage, damage type, blast radius and stuck time come from the weapon
		/// facet, and the speed comes from the caller. The origin goes through
		/// AdjustOriginOfProjectileFiredByPlayer, which returns it unchanged.
		/// </summary>
		public static ProjectileHandler Launch(Ray ray, Entity attacker, RangedWeaponFacet weapon, float speed)
        {
            var origin = ProjectileTrajectory.AdjustOriginOfProjectileFiredByPlayer(ray, attacker as Player);
            ray.origin = origin;

            var go = weapon.Projectile.Pool.GetDefaultObject(false, true);
            var handler = go.AddMissingComponent<ProjectileHandler>();
            handler.StartCoroutine(handler.Fire(ray, 
                attacker, 
                weapon.Projectile, 
                weapon.Damage, 
                weapon.DamageType, 
                speed,
                true, 
                weapon.TimeBeforeDestroyingBullet, 
                0.0f, 
                false, 
                Quaternion.identity, 
                blastRadius: weapon.BlastRadius)
            );
            return handler;
        }

		/// <summary>
		/// Shooter-facet shot: speed, gravity and damage come from the facet. It stays 0.2 s once
		/// stuck, must travel 0.25 units before it may stick, and keeps the default blast radius of
		/// 1.
		/// </summary>
		public static ProjectileHandler Launch(Ray ray, Entity attacker, ProjectileShooterFacet shootingFacet)
		{
			var go = shootingFacet.Projectile.Pool.GetDefaultObject(false, true);
			var handler = go.AddMissingComponent<ProjectileHandler>();
			handler.StartCoroutine(handler.Fire(ray, 
			    attacker, 
		        shootingFacet.Projectile, 
                shootingFacet.Damage, 
                shootingFacet.DamageType, 
                shootingFacet.Speed,
                shootingFacet.UseGravity, 
                vanishingTime: 0.2f, 
                minDistanceToTravel: 0.25f, 
                useEntityRotation: false, 
                rotation: Quaternion.identity)
            );
			return handler;
		}

		/// <summary>
		/// Rays are paired with entities by index, so rays must hold at least entities.Count items;
		/// the results come back in the same order.
		/// </summary>
		public static IList<ProjectileHandler> Launch(IList<Ray> rays, Entity attacker, IList<Entity> entities, float strength)
		{
		    var res = new List<ProjectileHandler>();
            for (var i = 0; i < entities.Count; i++)
            {
               var entity = entities[i];
               var bolt = Launch(rays[i], attacker, entity, strength);
               
               res.Add(bolt);
            }
            
		    return res;
		}

        /// <summary>
        /// Throws an entity built from a database asset and one of its world prefabs. Without an
        /// explosive facet the hit is crushing: it uses the catapult damage and a blast radius
        /// taken from the prefab collider's bounds volume, clamped to 0.1..3. With an explosive
        /// facet, that facet's damage and radius drive an explosion. Both branches require 1 unit
        /// of travel and apply the descriptor's colours.
        /// </summary>
        public static ProjectileHandler Launch(Ray ray, Entity attacker, int prefabId, EntityVariantDescriptor descr, int AssetId, float strength)
        {
            var entityToThrow = g.DB.GetEntity(new AssetID(AssetId));
            var prefab = entityToThrow.WorldPrefabs[prefabId];

            var go = entityToThrow.WorldPrefabs[prefabId].Pool.GetDefaultObject(false, true);
            var handler = go.AddMissingComponent<ProjectileHandler>();
            var explosiveFacet = entityToThrow.GetFacet<ExplosiveFacet>();

            if(explosiveFacet == null)
            {
                //get size for catapult damage
                var collider = prefab.Prefab.GetComponent<UnityEngine.Collider>();
                // Bounds volume, for example 1 × 2 × 0.5 = 1.0 gives a radius of 1.0, while 2 × 2
                // × 2 = 8 is clamped to 3.
                var size = collider.bounds.size.x * collider.bounds.size.y * collider.bounds.size.z;

                handler.StartCoroutine(handler.Fire(ray, 
                    attacker, 
		            prefab, 
                    entityToThrow.GetCatapultDamage(), 
                    DamageType.Crushing,
                    strength, 
                    true,
                    0f, 
                    1.0f, 
                    useEntityRotation: true, 
                    rotation: Quaternion.identity, 
                    color: descr.Colors,
                    blastRadius: Mathf.Clamp(size, 0.1f, 3.0f))
                );
            }
            else
            {
                handler.StartCoroutine(handler.Fire(ray, 
                    attacker, 
		            prefab, 
                    explosiveFacet.Damage, 
                    DamageType.Explosive,
                    strength, 
                    true, 
                    0.0f, 
                    1.0f,
                    useEntityRotation: true, 
                    Quaternion.identity,
                    descr.Colors, 
                    explosiveFacet.Radius)
                );
            }
			
			return handler;
        }

        /// <summary>
        /// Same choice as the asset-based overload, but for a live entity: the pooled copy takes
        /// the entity's current rotation and custom colour, and only 0.25 units of travel are
        /// required before it may stick.
        /// </summary>
        public static ProjectileHandler Launch(Ray ray, Entity attacker, Entity entityToThrow, float strength)
        {
            var go = entityToThrow.Prefab.Pool.GetDefaultObject(false, true);
            var handler = go.AddMissingComponent<ProjectileHandler>();

            //get size for catapult damage
            var collider = entityToThrow.GO.GetComponent<UnityEngine.Collider>();
            // Measured on the live entity's collider, not on the pooled copy.
            var size = collider.bounds.size.x * collider.bounds.size.y * collider.bounds.size.z;

            var explosive = entityToThrow.GetModule<Explosive>();
            if(explosive == null)
            {
                handler.StartCoroutine(handler.Fire(ray, 
                    attacker, 
		            entityToThrow.Prefab, 
                    entityToThrow.Prototype.GetCatapultDamage(), 
                    DamageType.Crushing,
                    strength, 
                    true,
                    0f, 
                    0.25f, 
                    useEntityRotation: true, 
                    rotation: entityToThrow.GO.transform.rotation, 
                    color: entityToThrow.CustomColor,
                    blastRadius:  Mathf.Clamp(size, 0.1f, 3.0f))
                );
            }
            else
            {
                handler.StartCoroutine(handler.Fire(ray, 
                    attacker, 
		            entityToThrow.Prefab, 
                    explosive.Facet.Damage, 
                    DamageType.Explosive,
                    strength, 
                    true, 
                    0.0f, 
                    0.25f,
                    useEntityRotation: true, 
                    entityToThrow.GO.transform.rotation,
                    entityToThrow.CustomColor, 
                    explosive.Facet.Radius)
                );
            }
			
			return handler;
        }

		/// <summary>
		/// Runs once per component and prepares the collider. A non-convex mesh collider is made
		/// convex, because Unity does not support non-convex mesh colliders as triggers. A
		/// CharacterController, on this object or on any child including inactive ones, is replaced
		/// by a CapsuleCollider with the same centre, radius and height. Whichever collider remains
		/// becomes a trigger.
		/// </summary>
		private void Awake()
		{
			_collider = GetComponent<Collider>();
			var go = _collider.gameObject;

			var center = Vector3.zero;
			var radius = 0.0f;
			var height = 0.0f;
			
			var oldCapsuleCollider = _collider.gameObject.GetComponent<CharacterController>();
			if (oldCapsuleCollider == null)
			{
			    oldCapsuleCollider = _collider.gameObject.GetComponentInChildren<CharacterController>(true);
			}
            
			var mc = _collider as MeshCollider;
			if( mc != null && !mc.convex)
			{
				mc.convex = true;
			}

			if (oldCapsuleCollider != null)
			{
				center = oldCapsuleCollider.center;
				radius = oldCapsuleCollider.radius;
				height = oldCapsuleCollider.height;
                
				DestroyImmediate(oldCapsuleCollider);

				// The capsule goes on the object the first collider was found on, which may not be
				// the child that held the controller.
				_collider = go.AddComponent<CapsuleCollider>();
				(_collider as CapsuleCollider).height = height;
				(_collider as CapsuleCollider).radius = radius;
				(_collider as CapsuleCollider).center = center;
			}

			_collider.isTrigger = true;
		}

        /// <summary>
        /// Delays Fire by the given number of seconds and forwards every other argument unchanged.
        /// </summary>
        private IEnumerator WaitThenFire(float seconds, Ray ray, Entity owner, PrefabReference projectilePrefab, int projectileDamage,
                                         DamageType type, float speed, bool useGravity, float vanishingTime, float minDistanceToTravel, bool useEntityRotation, Quaternion rotation,
                                         ETextureColors color = ETextureColors._BEGIN, float blastRadius = 1.0f)
        {
            yield return YieldersUtil.WaitForSeconds(seconds);
            StartCoroutine(Fire(ray, owner, projectilePrefab, projectileDamage, type, speed, useGravity, vanishingTime, minDistanceToTravel, useEntityRotation, rotation, color, blastRadius));
        }

		/// <summary>
		/// Arms a pooled projectile for one shot. It resets per-shot state, places the object at
		/// the ray origin and re-enables the collider that Timeout disables. The rigidbody is made
		/// kinematic without gravity, so only FixedUpdate moves the object. After configuring
		/// DontGoThroughThings and storing the shot parameters, it waits ten seconds and releases
		/// the projectile if nothing was hit. ReleaseGO stops this coroutine, so an earlier release
		/// cancels the wait.
		/// </summary>
		private IEnumerator Fire(Ray ray, Entity owner, PrefabReference projectilePrefab, int projectileDamage, 
            DamageType type, float speed, bool useGravity, float vanishingTime, float minDistanceToTravel, bool useEntityRotation, Quaternion rotation,
            ETextureColors color = ETextureColors._BEGIN, float blastRadius = 1.0f)
        {
            // Reset
            _transform = transform;
            _position = ray.origin;
            _forward = ray.direction;
            _released = false;
            _contact = true;
            
            _transform.position = ray.origin;
            _transform.forward = ray.direction * speed;
            _contact = false;
            _minDistanceToTravel = minDistanceToTravel;

            _collider.enabled = true;

            // ReleaseGO destroys the rigidbody, so a reused object gets a new one here.
            _rigidBody = gameObject.GetComponent<Rigidbody>();
            if (_rigidBody == null)
            {
                _rigidBody = gameObject.AddComponent<Rigidbody>();
            }

            _rigidBody.isKinematic = true;  
            _rigidBody.useGravity = false;
            _rigidBody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

			// _BEGIN, which is also the default, means no colour is applied.
			if(color != ETextureColors._BEGIN)
			{
                _rigidBody.gameObject.AddMissingComponent<ColorableObjectScript>().ApplyColor(color);
			}

			// Thrown entities keep their own orientation; _forward follows it until the first
			// FixedUpdate replaces it with the velocity direction.
			if (useEntityRotation)
			{
				_transform.rotation = rotation;
				_forward = _transform.forward;
			}

			_dgts = gameObject.AddMissingComponent<DontGoThroughThings>();
			_dgts.layerMask = ~g.Constant.LayerProjectileMask;
			_dgts.sendTriggerMessage = true;
            _dgts.Reset();
            _dgts.enabled = true;
            _dgts.MinDistanceToTravel = minDistanceToTravel;
            _owner = owner;
            _contact = false;

            _projectilePrefab = projectilePrefab;
            _damage = projectileDamage;
			_damageType = type;
			_blastRadius = blastRadius;

            _ray = ray;
            _speed = speed;
            _useGravity = useGravity;
			_vanishingTime = vanishingTime;
			// Restarting time at zero makes FixedUpdate trace the path from this shot's origin.
			_tFromLaunch = 0f;

			TurnOffLODs();
            
            // Lifetime cap: a projectile that never registers a hit goes back to the pool after
            // ten seconds.
            yield return YieldersUtil.WaitForSeconds(10f);
            
            if (!_contact)
            {
                ReleaseGO();
            }
        }


        private void TurnOffLODs()
        {
            // Disable LOD on the projectile making it never drop the LOD and remain rotated into its neutral position despite the animation
            var lodGroup = gameObject.GetComponent<LODGroup>();
            if ((bool)lodGroup)
            {
                lodGroup.ForceLOD(0);
            }
        }

		/// <summary>
		/// Places the projectile from a formula rather than through physics: position = origin +
		/// direction·speed·t + ½·t²·G. G points down with the magnitude of Physics.gravity, or is
		/// zero when gravity is off. Example: speed 20, direction (0,0,1), t = 0.5 s and gravity
		/// 9.81 give an offset of (0, −1.23, 10) from the origin.
		/// </summary>
		private void FixedUpdate()
		{
		    // Time does not advance while paused, so resuming continues the same arc. Release
		    // nulls _owner, so a released object stops here too.
		    if (_contact || _owner == null || g.GameState.World.Time.PauseGameTime)
            {
                return;
            }

            // The layer is reasserted every step, so the object stays on the projectile layer in
            // flight even if something else changes it.
            if( _transform.gameObject.layer != g.Constant.LayerProjectile)
            {
                _transform.gameObject.layer = g.Constant.LayerProjectile;
            }

			_tFromLaunch += Time.fixedDeltaTime;

            float t = _tFromLaunch;
            Vector3 o = _ray.origin;
            Vector3 d = _ray.direction;
			var G = new Vector3(0f, -UnityEngine.Physics.gravity.magnitude, 0f);
            if (!_useGravity) G.y = 0f;
			
            _transform.position = o + d * _speed * t  + 0.5f * t * t * G;
			
			// Derivative of the position formula; in the example above it is (0, −4.9, 20), so the
			// projectile noses down as it falls.
			var velocity = (_speed * d + t * G);
			_transform.forward = velocity.normalized;

			_position = _transform.position;
			_forward = _transform.forward;
        }

		// To pretend a little framerate at low FPS, without having to decouple the rendering FPS and the game FPS atm.
		// We need velocity in the model to show bullets that can quickly hit, but we'd need something better in the average/long run.
		private void LateUpdate()
		{
			// After contact the projectile is parented to its target and must follow it, so the
			// cached flight pose is no longer applied.
			if (_contact)
			{
				return;
			}
			_transform.position = _position;
			_transform.forward = _forward;
		}

		/// <summary>
		/// Releases at most once per shot. Stopping coroutines cancels Fire's ten-second wait and
		/// any running Timeout. The rigidbody is destroyed so the pooled object carries none.
		/// Without a DelayedUnpooler the object is destroyed instead of pooled. Clearing _owner
		/// halts FixedUpdate.
		/// </summary>
		private void ReleaseGO()
		{
		    if (!_released)
		    {
		        _released = true;
		        StopAllCoroutines();

		        Destroy(_rigidBody);
		        if (DelayedUnpooler.Instance)
		        {
		            DelayedUnpooler.Instance.UnpoolLater(gameObject, _projectilePrefab.Pool);
		        }
		        else
		        {
		            Destroy(gameObject);
		        }

                _owner = null;
            }
		}

        /// <summary>
        /// Disabling the object also releases it; the _released flag keeps this from repeating a
        /// release that already happened.
        /// </summary>
        private void OnDisable()
        {
            ReleaseGO();
        }

		/// <summary>
		/// Resolves an impact. Hits after contact and on the ignore-raycast layer are skipped, and
		/// StickInto rejects the rest that don't count. An accepted hit on an entity plays the
		/// entity's damage effects and targets its Spine child if one exists; any other hit plays
		/// terrain particles and sound at the closest point. Explosive and crushing shots then
		/// explode at the projectile's position, as a full explosion or a puff, and are released.
		/// Every other damage type damages the entity and sticks into the hit transform.
		/// </summary>
		private void OnTriggerEnter(Collider other)
		{
			if (_contact || other.gameObject.layer == g.Constant.LayerIgnoreRaycast)
            {
				return;
            }


			if (StickInto(other))
			{
				_contact = true;
				var impactArtCategory = ArtCategory.DEFAULT;
				var hitTransform = other.transform;
				var ent = other.GetComponentInParent<CEntityScript>();

				// directly hit on Entity
				var pointClosestFromCollider = other.ClosestPointOnBounds(_transform.position);
				if (ent != null && ent.Entity != null)
				{
				    impactArtCategory = ent.Entity.Prototype.ArtCategory;
				    ent.Entity.ApplyDamageEffects(ArtCategory.DEFAULT, impactArtCategory, pointClosestFromCollider);
					var child = ent.transform.FindChildRecursive("Spine");
					hitTransform = child != null ? child : ent.transform;
				}
				else
				{
					impactArtCategory = TerrainUtil.GetArtCategoryAt(g.World.Engine, pointClosestFromCollider);
					var artKitBundle = g.DB.GetArtKitBundle(new AssetID(5));                   
                    var artKit = artKitBundle.Get(ArtCategory.METAL, impactArtCategory);
					EffectUtility.ParticlesLocal(pointClosestFromCollider, artKit.ParticlesEffectPoint, null);
					EffectUtility.SoundLocal(pointClosestFromCollider, artKit.AudioEffectPoint);
				}

                // Switched off before any release or sticking; Fire switches it on again for the
                // next shot.
                this._dgts.enabled = false;
                // Handle explosive damage
                if(_damageType == DamageType.Explosive)
                {
			        ExplosiveManager.Explode(g.World._explosiveSimulation, _transform.position, _blastRadius, _damage, _owner, ExplosionParticle.ParticleType.Explosion);
					ReleaseGO();
					return;
                }

                //Handle crushing damage
                if(_damageType == DamageType.Crushing)
                {
			        ExplosiveManager.Explode(g.World._explosiveSimulation, _transform.position, _blastRadius, _damage, _owner, ExplosionParticle.ParticleType.Puff);
					ReleaseGO();
					return;
                }

                
				// Apply damage
				if (ent != null && g.IsMaster)
				{             
					ent.Entity.UReceiveDamage(_damage, _owner, DamageCause.HIT_BY_PROJECTILE,  _damageType);
				}

				// If hitTransform exists and is active in hierarchy -> child it.
				if (hitTransform && hitTransform.gameObject.activeInHierarchy)
				{
					Destroy(this._rigidBody);
				    _transform.parent = hitTransform;
					StartCoroutine(Timeout());
				}
				else
				{
					ReleaseGO();
				}
			}
		}

		/// <summary>
		/// Solid collisions take the same path as triggers.
		/// </summary>
		private void OnCollisionEnter(Collision collision)
        {
            var collider = collision.collider;

            OnTriggerEnter(collider);
        }
		
		/// <summary>
		/// Keeps a stuck projectile visible for _vanishingTime, then fades and releases it. The
		/// collider is disabled first, so no further hits arrive. Objects with a CEntityScript fade
		/// through EntityFade and are released by its callback. Others fade their own materials
		/// over one second: the remaining ratio runs from 1 to 0 (0.75 at 0.25 s), is mapped by
		/// ComputeFadeParameterValue and is set on every material each frame.
		/// </summary>
		private IEnumerator Timeout()
		{
		    _collider.enabled = false;
			yield return YieldersUtil.WaitForSeconds(_vanishingTime);

			// Fade into
			var thisEntity = GetComponent<CEntityScript>();
            if( thisEntity )
            {
				EntityFade.FadeOut(thisEntity, new Callback(ReleaseGoDelegate, this));
                yield break;
            }

	        _meshRendererBuffer.Clear();
			// There's no CEntityScript on projectiles atm and they don't fade out but instantly disappear, which looks shitty when they get stuck in resources. 
			// So we had to implement this weird case but doing the first if first if necessary to migrate to a full fledged FadeOut without needing this if.
			GetComponentsInChildren(false, _meshRendererBuffer);
			var materials = new Material[_meshRendererBuffer.Count];
			for (var i = 0; i < _meshRendererBuffer.Count; i++)
			{
				// Renderer.material returns a per-renderer instance, so the keyword change leaves
				// the shared material untouched.
				materials[i] = _meshRendererBuffer[i].material;
				materials[i].EnableKeyword("CUSTOM_FADE");			
			}

			var duration = 1.0f;
			var tFadeStart = Time.time;
			while (tFadeStart + duration > Time.time)
			{
                var remainingFadeTimeAsRatio = 1.0f - Mathf.Clamp((Time.time - tFadeStart) / duration, 0, 1);
				var factor = FadeMaterialUtility.ComputeFadeParameterValue(remainingFadeTimeAsRatio);
				for (var i = 0; i < materials.Length; i++)
				{
					FadeMaterialUtility.SetFadeParameterValue(materials[i], factor);
				}
				yield return null;
			}
			
			// Clearing the keyword lets the pooled object render normally on its next shot.
			foreach (var material in materials)
			{
                material.DisableKeyword("CUSTOM_FADE");
			}
			
			ReleaseGO();
		}

		// Are we able to stick the projectile in an object
		private bool StickInto(Collider col)
		{
		    var layer = col.gameObject.layer;
			if (col.isTrigger && layer != g.Constant.LayerUnits ) 
			{
				return false;
			}

            var entScript = col.GetComponent<CEntityScript>();
            if (entScript == null && layer == g.Constant.LayerUnits)
            {
                entScript = col.GetComponentInParent<CEntityScript>();
            }

			// Exclude hit when the owner stick into itself
			if (entScript != null)
			{
				if (entScript.Entity == _owner)
					return false;

			    if (_owner is Player plyr)
			    {
			        var mount = plyr.GetMount();
			        if (mount != null && mount.Entity == entScript.Entity)
			        {
			            return false;
			        }
			    }
			}

            //This is for multiplayer where sometimes the projectile bumps into the shooter for whatever reason
            //A bolt cannot travel less than one blockage to sit inside an object. This fixes the problem in most cases
			if ((_ray.origin - _transform.position).sqrMagnitude < _minDistanceToTravel * _minDistanceToTravel)
            {
                return false;
            }

			return true;
		}


    }
}
