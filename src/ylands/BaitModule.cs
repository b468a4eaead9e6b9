/*
 * Turns bait entities into animal lures on the master. BaitModule keeps no data of its own. When
 * its game object attaches on the master, it adds a CBait component and hands it the prototype's
 * BaitFacet and the entity. Every 10–11 seconds, CBait looks for animals near the bait, orders
 * suitable idle or sleeping ones to the bait, and widens its search radius step by step up to the
 * facet's Radius. Each lured animal is blocked from being lured again for 300 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public class BaitModule : PermanentModuleBase
	{
		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			this._SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
		}

		public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
			// Nothing is read. If the prototype no longer carries a BaitFacet, the module is
			// removed.
			base.RemoveModuleIfObsolete<BaitFacet>(0);
		}

		public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
		}

		public override void OnGoAttached()
		{
			// Luring runs only on the master. Other peers add no CBait.
			if (g.IsMaster)
			{
				CBait cbait = this.Entity.GO.AddMissingComponent<CBait>();
				cbait.Init(this.Entity.Prototype.GetFacet<BaitFacet>(), this.Entity);
			}
		}

		private const int BinaryFormatVersion = 0;
	}
	public class CBait : MonoBehaviour
	{
		public void Init(BaitFacet facet, Entity baitEntity)
		{
			this.m_Facet = facet;
			this.m_BaitEntity = baitEntity;
			// The search starts at a tenth of the full radius. With Radius 20 it starts at 2 and
			// grows by 2 after each check until it stops at 20.
			this.m_CurrentRadius = this.m_Facet.Radius / 10f;
			this.m_canLureAgainTime = new Dictionary<Yuid, float>();
			this.m_canLureAgainTime = new Dictionary<Yuid, float>();
		}

		private void Awake()
		{
			this.m_AnimalsInVicinity = new List<Animal>();
			this.OnAttachedToEntityObject();
		}

		/// <summary>
		/// Adding the component runs Awake and then OnEnable, and each of them restarts the search.
		/// Stopping the stored coroutine first keeps a single loop running.
		/// </summary>
		private void OnEnable()
		{
			this.OnAttachedToEntityObject();
		}

		public void OnAttachedToEntityObject()
		{
			this.m_Transform = base.transform;
			if (this.m_Coroutine != null)
			{
				base.StopCoroutine(this.m_Coroutine);
			}
			// Each component gets its own fixed interval between 10 and 11 seconds, so several
			// baits do not all check on the same frame. The loop waits before its first check, so
			// it reads the fields set by Init only after that wait.
			this.m_Coroutine = this.CheckVicinity(10f + UnityEngine.Random.value * 1f);
			base.StartCoroutine(this.m_Coroutine);
		}

		private IEnumerator CheckVicinity(float time)
		{
			while (true)
			{
				yield return YieldersUtil.WaitForSeconds(time);
				g.World._animalSimulation.SphereCast(this.m_Transform.position, this.m_CurrentRadius, this.m_AnimalsInVicinity);
				// The scan starts at a random index and wraps around the list. With 4 animals and
				// start 2, the order is 2, 3, 0, 1, so the animal listed first is not always
				// favoured.
				int testAnimal = UnityEngine.Random.Range(0, this.m_AnimalsInVicinity.Count);
				bool anyAnimalWasLured = false;
				for (int i = 0; i < this.m_AnimalsInVicinity.Count; i++)
				{
					int arrId = (i + testAnimal) % this.m_AnimalsInVicinity.Count;
					if (this.m_Facet.TestAnimal(this.m_AnimalsInVicinity[arrId]))
					{
						if (this.m_AnimalsInVicinity[arrId].AIState == YFSM.States.Idle || this.m_AnimalsInVicinity[arrId].AIState == YFSM.States.Sleep)
						{
							if (!this.m_AnimalsInVicinity[arrId].Prototype.CanDive)
							{
								// The first suitable animal may be anywhere in the current radius.
								// After one has been lured, others must be closer than Radius/5.
								// With Radius 20 that is 4 units, compared as a squared distance
								// of 16.
								if (!anyAnimalWasLured || Vector3.SqrMagnitude(this.m_Transform.position - this.m_AnimalsInVicinity[arrId].Position) < this.m_Facet.Radius / 5f * (this.m_Facet.Radius / 5f))
								{
									// Each animal gets a 300-second cooldown keyed by its Uid. The
									// cooldown is measured in real time since startup and is set
									// before the order is issued.
									if (!this.m_canLureAgainTime.ContainsKey(this.m_AnimalsInVicinity[arrId].Uid) || this.m_canLureAgainTime[this.m_AnimalsInVicinity[arrId].Uid] < Time.realtimeSinceStartup)
									{
										this.m_canLureAgainTime[this.m_AnimalsInVicinity[arrId].Uid] = Time.realtimeSinceStartup + 300f;
										TransitionPayload payload = new YStateEating.Payload(this.m_BaitEntity);
										this.m_AnimalsInVicinity[arrId].Order(YFSM.Orders.LureToBait, payload);
										anyAnimalWasLured = true;
									}
								}
							}
						}
					}
				}
				// The radius grows by a tenth of the full Radius after every check and is capped
				// at Radius.
				this.m_CurrentRadius = Mathf.Min(this.m_Facet.Radius, this.m_CurrentRadius + this.m_Facet.Radius / 10f);
			}
		}

		private Transform m_Transform;

		private BaitFacet m_Facet;

		private List<Animal> m_AnimalsInVicinity;

		private Entity m_BaitEntity;

		private IEnumerator m_Coroutine;

		private const float SameAnimalRepeatCallingTime = 300f;

		private Dictionary<Yuid, float> m_canLureAgainTime;

		private float m_CurrentRadius;
	}
}
