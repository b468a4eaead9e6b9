/*
 * Fuse-driven explosive module. Igniting registers it in the world's ExplosiveSimulation, whose
 * steps call Simulate to add to ElapsedTime. Once ElapsedTime reaches the facet's
 * SecondsToExplode, the module explodes with its owner as the damage source. The ignite and defuse
 * events switch this on and off, starting and stopping particles and sound as well. Ignited and
 * ElapsedTime are saved, and loading an ignited module re-registers it so the fuse continues after
 * a reload.
 */
using System.Collections.Generic;
using Bolt;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class TimedExplosive : Explosive
	{
		private const int BinaryFormatVersion = 2;

		public bool Ignited { get; set; }
		public float ElapsedTime { get; set; }

		AudioSource _ignitedAudioSource;


		public TimedExplosive()
		{
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
			// Format 1 stored an extra int before the fuse state, which is read and discarded.
			// Format 0 reads nothing and keeps the defaults.
			if (selfFormatVersion == 1)
			{
				int _explosionType = s.ReadInt();
			}

			if (selfFormatVersion >= 1)
			{
				Ignited = s.ReadBool();
				ElapsedTime = s.ReadFloat();

				ExplosiveSimulation es = context.WorldContext._explosiveSimulation;
				// The guard matters because registration uses Dictionary.Add, which throws on a
				// Uid that is already present.
				if (!es.SimulatedExplosives.ContainsKey(Entity.Uid) && Ignited)
				{
					es.SimulatedExplosives.Add(Entity.Uid, this);
				}
			}
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
			s.Write(Ignited);
			s.Write(ElapsedTime);
		}

		public override void OnRemovedFromWorld()
		{
			if(_ignitedAudioSource)
				_ignitedAudioSource.Stop();
		}

		public override void Simulate( float dtReal )
		{
			ElapsedTime += dtReal;
			// Assumes the facet is a TimedExplosiveFacet. With SecondsToExplode 3 and 0.1 s steps,
			// it explodes after about 30 steps.
			if (ElapsedTime >= ((TimedExplosiveFacet) Facet).SecondsToExplode)
			{
				Explode(Owner, true);
			}
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
		}

		public override bool HandleEvent(string type, object data)
		{
			// The base class gets the first chance at every event. Ignite only applies when not
			// ignited and defuse only when ignited; anything else returns false.
			if (base.HandleEvent(type, data))
			{
				return true;
			}

			if (!Ignited && type == "ignite")
			{
				Ignite();
				return true;
			}

			if (Ignited && type == "defuse")
			{
				var defuseData = data as DefuseExplosivePayload;
				// A defuse without a DefuseExplosivePayload resets the fuse. A payload with
				// ResetTimer false keeps ElapsedTime, so the next ignition resumes from there.
				var resetTimer = true;
				if (defuseData != null)
				{
					resetTimer = defuseData.ResetTimer;
				}
				Defuse(resetTimer);
				return true;
			}

			return false;
		}

		private void Defuse(bool resetTimer)
		{
			World._explosiveSimulation.SimulatedExplosives.Remove(Entity.Uid);
			if (resetTimer)
			{
				ElapsedTime = 0.0f;
			}

			Ignited = false;
			StopParticles();
			StopSounds();
		}

		void StopParticles()
		{
			var particlesAttached = Entity.GO.GetComponentInChildren<ParticleSystem>();
			if (particlesAttached)
			{
				particlesAttached.Stop();
			}
		}

		void StopSounds()
		{
			if (_ignitedAudioSource != null)
			{
				_ignitedAudioSource.Stop();
			}
		}

		void PlayParticles()
		{
			var particlesAttached = Entity.GO.GetComponentInChildren<ParticleSystem>();
			if (particlesAttached)
			{
				particlesAttached.Play();
			}
		}

		void PlaySounds()
		{
			var audioReference = ((TimedExplosiveFacet) Facet).IgnitedSound;
			if (audioReference.IsValid)
			{
				_ignitedAudioSource =CSingleton<CAudioManager>.Instance.PlaySound(
					audioReference.RandomClip,
					Entity.Position,
					CMasterMixer.GetSoundTypeForWeight(ESoundType.ObjectSound, 500f),
					1,
					"Timed Explosive");
			}
		}

		public void Ignite()
		{
			// Throws if this Uid is already registered, so call this only on an explosive that is
			// not already in the simulation.
			World._explosiveSimulation.SimulatedExplosives.Add( Entity.Uid, this );
			Ignited = true;
			PlayParticles();
			PlaySounds();
		}

		/// <summary>
		/// Places a new entity from the player's held item and points this module's Entity at it.
		/// It sets the player as owner on that entity's TimedExplosive, and Ignite then registers
		/// this module under the new Uid.
		/// </summary>
		public void Ignite(Player player, Vector3 position, Quaternion orientation)
		{
			var placedEntity = ItemUtils.PlaceItemEntity(player.ActiveItem.Prototype, default(EntityVariantDescriptor),1, orientation, position);
			this.Entity = placedEntity;
			var tremine = Entity.GetModule<TimedExplosive>();
			tremine.Owner = player;
			Ignite();
			
		}

		public override YAction SelectAction(Player player)
		{
			// The ignite action is offered only when the facet allows igniting on the ground.
			return ((TimedExplosiveFacet) Facet).IsIgnitableOnGround ? SingletonEntityActionBase<ActIgnite>.Instance : null;
		}
	}
}
