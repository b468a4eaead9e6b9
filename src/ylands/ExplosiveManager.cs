/*
 * Applies an explosion on the master and does nothing on other peers. Explode jitters the radius
 * once and then uses that radius for every step. It queues terrain removal in the
 * ExplosiveSimulation, where the next Simulate step submits it. It then damages players, animals
 * and other entities with damage falling off linearly with distance, and detonates nearby
 * explosives that have not yet exploded. Last, it records the blast for mesh-update processing and
 * sends an unreliable event so the other peers show the particle and sound at the same position
 * and radius.
 */
using System;
using System.Collections.Generic;
using Bolt;
using TerrainEngine;
using UdpKit;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace ylands
{
	public static class ExplosiveManager
	{
		/// <summary>
		/// Network event carrying the blast position, radius and particle type. A receiver spawns
		/// the particle and plays a positional sound only for the Explosion particle type.
		/// </summary>
		class PlaySoundAndParticleLocal : GlobalUnreliableEvent
		{
			public Vector3 Position;
			public float Radius;
			public ExplosionParticle.ParticleType ParticleType;

			public override void Execute(WorldData data)
			{
				ExplosionParticle.Create(Position, ParticleType, Radius);

				if (ParticleType == ExplosionParticle.ParticleType.Explosion)
				{
					SoundEffect soundEffect = g.DB.GetSoundEffect(new AssetID(10));
					CSingleton<CAudioManager>.Instance.PlaySound(soundEffect.Sound.RandomClip, Position, ESoundType.GeneralSFX, 1f, "Explosion");
				}
			}

			/// <summary>
			/// Read must consume the fields in the same order Write produces them: position,
			/// radius, then particle type as an int.
			/// </summary>
			public override void Write(UdpPacket packet)
			{
				packet.WriteVector3(Position);
				packet.WriteFloat(Radius);
				packet.WriteInt((int) ParticleType);
			}

			public override void Read(UdpPacket packet)
			{
				Position = packet.ReadVector3();
				Radius = packet.ReadFloat();
				ParticleType = (ExplosionParticle.ParticleType) packet.ReadInt();
			}
		}

		/// <summary>
		/// Queues removal volume for each voxel of the block containing position that lies within
		/// maxDist of the center voxel. The cube scanned spans center-radInt up to center+radInt-1
		/// on each axis; radius 3 gives maxDist 4 and radInt 6. Each voxel gets falloff times
		/// 2*strength/hardness, with that factor capped at 2. Example: strength 30 on a voxel at
		/// distance 3.5 gives falloff 0.5 and factor 2, so volume 1.
		/// </summary>
		static void DestroyTerrain(ExplosiveSimulation sim, Vector3 position, float radius, float strength )
		{
			var block = sim.World.Engine.GetBlockFromWorldPosition(position);

			if (block == null)
				return;
	
			VectorI3 blockPosition = block.GetVoxelFromWorldPosition(position);

			int cx = blockPosition.x;
			int cy = blockPosition.y;
			int cz = blockPosition.z;

			var maxDist = radius/0.75f;

			int radInt = (int) (maxDist + 1) + 1;

			var center = new VectorI3(cx, cy, cz);

			int startX = center.x - radInt;
			int startY = center.y - radInt;
			int startZ = center.z - radInt;

			// terrain end
			int finishX = center.x + radInt;
			int finishY = center.y + radInt;
			int finishZ = center.z + radInt;
			for (int x = startX; x < finishX; x++)
				for (int y = startY; y < finishY; y++)
					for (int z = startZ; z < finishZ; z++)
					{
						Vector3 diff = new Vector3(x - center.x, y - center.y, z - center.z);
						float dist = diff.magnitude;
						float delta = maxDist - dist;
						float mod = 0;

						if (delta > 0)
						{
							// Voxels fully inside get falloff 1; the outermost shell gets the
							// fraction of distance still left, so the crater edge tapers.
							if (delta < 1)
							{
								mod = delta;
							}
							else
							{
								mod = 1;
							}

							float hardness;
							byte voxelId = block.GetByte(x, y, z);
							// Voxel id 0 is not looked up in the database; it takes hardness 0 and
							// then the 0.1 floor below.
							if (voxelId != 0)
							{
								Voxel voxel = g.DB.GetVoxel(voxelId);
								hardness = voxel.Hardness;
							}
							else
							{
								hardness = 0;
							}

							// The floor keeps the following division finite, so soft or empty
							// voxels always hit the cap of 2.
							if (hardness < 0.1f)
							{
								hardness = 0.1f;
							}

							float hardnessMod = 2 * strength / hardness;
							if (hardnessMod > 2)
							{
								hardnessMod = 2;
							}

							sim.AddTerrainModification(block, x, y, z, mod * hardnessMod);
						}
					}
		}

		/// <summary>
		/// Distance is measured to the closest point on the character's bounds rather than its
		/// center. Damage is (1 - dist/radius)*strength truncated to int; radius 4, strength 100
		/// and dist 1 give 75.
		/// </summary>
		static void DamagePlayers( Vector3 position, float radius, float strength, Entity damageSource )
		{
			foreach (var player in g.Players)
			{
				var pos = player.CharacterController.ClosestPointOnBounds(position);
				float dist = Vector3.Distance(pos, position);
				if (dist < radius)
				{
					float initialForce = (1.0f - dist/radius)*strength;
					int force = (int) initialForce;
					player.UReceiveDamage(force, damageSource, DamageCause.EXPLOSION, DamageType.Explosive);
					// Players with CANNOT_DIE_BY_DAMAGE take damage but no ragdoll. Others are
					// pushed from the blast toward a point one unit above them, with the impulse
					// capped at 200.
					if (!player.HasPassiveSkill(PlayerAttribute.CANNOT_DIE_BY_DAMAGE))
					{
						WuEnterRagdoll.Fire(player, (player.Position + Vector3.up - position).normalized*Mathf.Min(initialForce,200.0f), 0);
					}
				}
			}		
		}

		/// <summary>
		/// Candidates come from the animal manager's sphere query and are then checked against
		/// their bounds with the same linear falloff as players, without ragdoll.
		/// </summary>
		static void DamageAnimals( Vector3 position, float radius, float strength, Entity damageSource )
		{
			var animals = CAnimalManager.GetAnimalsInSphere(position, radius);

			foreach (var animal in animals)
			{
				var pos = animal.CharacterController.ClosestPointOnBounds(position);
				float dist = Vector3.Distance(pos, position);
				if (dist < radius)
				{
					float initialForce = (1f-dist/radius)*strength;
					int force = (int) initialForce;
					animal.UReceiveDamage(force, damageSource, DamageCause.EXPLOSION, DamageType.Explosive);
				}
			}
		}

		/// <summary>
		/// Only colliders whose own GameObject carries a CEntityScript are checked, not parent
		/// objects. Each found Explosive that has not exploded is detonated with the same damage
		/// source.
		/// </summary>
		static void ChainReaction(Vector3 position, float radius, Entity damageSource)
		{
			var colliders = Physics.OverlapSphere(position, radius);
			foreach (var collider in colliders)
			{
				var entityScript = collider.gameObject.GetComponent<CEntityScript>();
				if (entityScript != null)
				{
					var entity = entityScript.Entity;

					if(entity == null)
						continue;

					var explosive = entity.GetModule<Explosive>();
					if (explosive != null)
					{
						if (!explosive.Exploded)
						{
							explosive.Explode(damageSource, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// GetComponentInParent maps child colliders to their entity. Animals are skipped here
		/// because DamageAnimals handles them.
		/// </summary>
		static void DamageEntities( Vector3 center, float radius, int damage, Entity damageSource )
		{
			var hit = Physics.OverlapSphere(center, radius, g.Constant.MaskAllStaticInteractive);
			var damaged = new HashSet<Entity>();
			foreach (var h in hit)
			{
				CEntityScript script;
				if (null != (script = h.GetComponentInParent<CEntityScript>()))
				{
					Entity entity = script.Entity;

					if (entity is Animal)
						continue;

					if(entity == null)
						continue;

					float dist = Vector3.Distance(h.ClosestPointOnBounds(center), center);
					if (dist < radius)
					{
						// The set makes an entity with several colliders take damage once, from
						// the first of its colliders in overlap order that is within radius.
						if (!damaged.Add(entity))
							continue;
						float ind = (1.0f - dist/radius)*damage;
						int val = (int) ind;
						entity.UReceiveDamage(val, damageSource, DamageCause.EXPLOSION, DamageType.Explosive);
					}					
				}
			}
		}

		/// <summary>
		/// The jittered radius goes to every step and to the network event, so the damage, terrain
		/// removal and visuals of one blast agree. The int damage serves as the strength for
		/// terrain and players.
		/// </summary>
		public static void Explode( ExplosiveSimulation sim, Vector3 position, float radius, int damage, Entity dmgSource, ExplosionParticle.ParticleType particleType = ExplosionParticle.ParticleType.Explosion )
		{
			if (g.IsMaster)
			{
				radius = GetModifiedRadius(radius);

				DestroyTerrain(sim, position, radius, damage );
				DamagePlayers( position, radius, damage, dmgSource );
				DamageAnimals( position, radius, damage, dmgSource);
				DamageEntities(position, radius, damage, dmgSource);
				ChainReaction(position,radius,dmgSource);
				sim.AddExplosion(new ExplosionInfo()
				{
					Center = position,
					Radius = radius
				});

				var playSoundAndParticle = new PlaySoundAndParticleLocal()
				{
					Position = position,
					Radius = radius,
					ParticleType = particleType
				};

				playSoundAndParticle.Send(GlobalTargets.Others);
			}
		}


		/// <summary>
		/// Returns radius plus or minus radius/d, with d drawn from 10 to 20, a change of roughly 5
		/// to 10 percent. Example: radius 4 and d 16 give 3.75 or 4.25.
		/// </summary>
		private static float GetModifiedRadius(float radius)
		{
			float changeDivider = Random.Range(10f, 20f);
			float delta = radius / changeDivider;

			// The int overload excludes its maximum, so this picks 0 or 1 with equal odds to
			// choose shrinking or growing.
			changeDivider = Random.Range(0, 2);
			if (changeDivider == 0.0f)
			{
				return radius - delta;
			}

			return radius + delta;
		}
	}
}
