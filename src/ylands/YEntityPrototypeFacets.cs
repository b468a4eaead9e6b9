/*
 * A prototype facet adds a ProjectileShooterModule to each new entity. The module listens for the
 * fire event with asset id 13 and builds a ray from the entity's position and facing. It sends
 * that ray to the server as an unreliable event, whose Execute launches the projectile through
 * ProjectileHandler using the entity's facet data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ylands.persistence;

namespace ylands {
	[EditorDisplayName("Shooting")]
	public class ProjectileShooterFacet : EntityPrototypeFacet {
		public PrefabReference Projectile;
		public int Damage;
		public DamageType DamageType;
		public bool UseGravity;
		public float Speed;
		
		public override void SetupInstance(Entity newObject) {
			var module = new ProjectileShooterModule();

			newObject.AddModule(module);
		}

		public override IEnumerable<EntityEvent> EventsListenedInEditor() {
			yield return g.DB.GetEntityEvent(new AssetID(13));
		}
	}
	
	
	public class ProjectileShooterModule : EntityModule {
		const int BinaryFormatVersion = 0;
		public Entity Entity { get; private set; }
		string fireEventString;
		
		public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
			Entity = parent;
			// The event name is cached at attach time, so HandleEvent only compares strings.
			fireEventString = g.DB.GetEntityEvent(new AssetID(13)).InternalName;
		}
		
		public override bool HandleEvent(string evt, object data) {
			if(evt == fireEventString) {
				var facet = Entity.Prototype.GetFacet<ProjectileShooterFacet>();

				Bounds bounds = facet.Projectile.Prefab.GetVisualBounds();
                // Forward is rotated by the entity's Euler angles to get the firing direction.
                Ray ray = new Ray(Entity.Position, Quaternion.Euler(Entity.EulerAngles) * Vector3.forward);

                // Pulls the origin back by half the projectile's visual height; for a bounds
                // height of 0.4, extents.y is 0.2 and the origin moves 0.2 back along the ray.
                ray.origin -= ray.direction * bounds.extents.y;
                (new FireProjectileVisual {
					ShootingRay = ray,
					ShootingEntity = Entity
				}).Send(Bolt.GlobalTargets.OnlyServer);
				
				return true;
			}
			
			return false;
		}
		
		class FireProjectileVisual : GlobalUnreliableEvent {
			public Ray ShootingRay;
			public Entity ShootingEntity;
			Yuid _shootingEntityId;
			
			public override void Execute(WorldData data) {
				// The sender keeps a direct reference, while a received event has only the id read
				// in Read.
				var entity = ShootingEntity ?? data.GetEntity(_shootingEntityId);
				if(entity != null) {
					var facet = entity.Prototype.GetFacet<ProjectileShooterFacet>();
					
					ProjectileHandler.Launch(ShootingRay, entity, facet);
				}
			}
			
			public override void Write(UdpKit.UdpPacket packet) {
				// Falls back to the stored id, so an event built by Read still writes the same
				// entity.
				packet.WriteYuid(ShootingEntity != null ? ShootingEntity.Uid : _shootingEntityId);
				packet.WriteRay(ShootingRay);
			}
			
			public override void Read(UdpKit.UdpPacket packet) {
				_shootingEntityId = packet.ReadYuid();
				ShootingRay = packet.ReadRay();
			}
		}
		
		#region Serialization
		/// <summary>
		/// The module keeps no persisted data, so both serialization methods are empty.
		/// </summary>
		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion) {
		}
		
		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context) {
		}
		#endregion
	}
}
