/*
 * Turns powered input into repeated area damage against nearby units. SettleFlow switches the coil
 * on when input power reaches PowerThreshold and starts a chain of world transient callbacks; each
 * callback deals one pulse and schedules the next, until the power drops or the coil leaves the
 * world. A pulse collects live units inside a sphere around the hit-source child, keeps those a
 * raycast reaches unobstructed, sends ShowTeslaVisual to the simulation targets and damages each
 * kept unit. The visual event draws one particle ray per target on receivers, while
 * SynchronizeGameObjectState plays or stops particles and swaps EnergyUsed and EnergyNeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public class Enn_TeslaCoil : InOutEnergyNode
	{
		[EditorDisplayName("Energy Tesla Coil")]
		public class Designation : EntityEnergyNetworkNodeDesignation
		{
			public float PowerThreshold;
			public int DamagePerPulse;
			[Editor(Name = "Seconds between waves of attacks (e.g.: 2)")]
			public float SecondsBetweenPulses;
			[Editor(Name = "Seconds between every single hit (e.g.: 0.05)")]
			public float SecondsBetweenSingleHits;
			public float Range;

			public override void SetupInstance(Entity newObject)
			{
				var module = new Enn_TeslaCoil();
				InitializeModule(module);
				newObject.AddModuleUnchecked(module);
			}
			
			public void InitializeModule(Enn_TeslaCoil module)
			{
				module._designation = this;
				// One input port, no outputs and a zero modifier, so the inherited EnergyGenerated
				// is Max(0, 0) = 0.
				module.Initialize(1, 0, 0);
				// The coil starts off, so it reports the whole threshold as needed until
				// SynchronizeGameObjectState moves it to EnergyUsed.
				module.EnergyNeeded = PowerThreshold;
			}
		}

		private const int BinaryFormatVersion = 0;

		private Designation _designation;
		private bool _isOn;
		private Transform _teslaCoilCenter;
		private int _damagePulseTimerHandle;

		public Enn_TeslaCoil()
		{
		}

		public override void OnAttach(Entity parent, ref int propertyBufferOffset)
		{
			_SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset);
			// When SetupInstance did not assign the designation, it is taken from the owner
			// prototype's facet so that the ports and threshold still get initialized.
			if (_designation == null)
			{
				var fac = Owner.Prototype.GetFacet<Designation>();
				fac.InitializeModule(this);
			}
		}

		#region EnergyNetworkNode

		public override void SettleFlow(EnergyNetworkFlowContext context)
		{
			var wasTeslaOn = _isOn;
			
			var inputPower = GetInputPort(0).Power;
			// With SkipSideEffects, _isOn and the timer are left untouched, so the check below
			// finds no change and nothing is synchronized.
			if (!context.SkipSideEffects)
			{
				// Example: with PowerThreshold 5, an input of exactly 5 turns the coil on and 4.9
				// turns it off.
				if (inputPower >= _designation.PowerThreshold)
				{
					_isOn = true;
					// Safe to call on every settle, because ScheduleDamagePulse returns early
					// while a callback is still pending.
					ScheduleDamagePulse();
				}
				else
				{
					_isOn = false;
					CancelDamagePulseTimer();
				}
			}

			// Particle playback and the energy fields are refreshed only when the on/off state
			// actually flips.
			if(_isOn != wasTeslaOn) // only synch game object state in case something changed
				SynchronizeGameObjectState();
		}

		public override void OnRemovedFromWorld()
		{
			CancelDamagePulseTimer();
		}

		#endregion

		#region Damage

		private static readonly Action<object> OnDealDamagePulseDelegate = _self =>
		{
			var ennTesla = (Enn_TeslaCoil) _self;
			// The handle is cleared before rescheduling; otherwise ScheduleDamagePulse would see a
			// pending handle and the chain of pulses would stop.
			ennTesla._damagePulseTimerHandle = 0;
			ennTesla.DealDamagePulse();
			ennTesla.ScheduleDamagePulse();
		};

		private void ScheduleDamagePulse()
		{
			// A handle of 0 means no callback is pending.
			if (_damagePulseTimerHandle != 0)
				return;
			
			var cb = new Callback(OnDealDamagePulseDelegate, this);
			_damagePulseTimerHandle = Owner.World.AddTransientCallback(_designation.SecondsBetweenPulses, cb);
		}

		private void CancelDamagePulseTimer()
		{
			if (_damagePulseTimerHandle == 0)
				return;
			
			Owner.World.CancelTransientCallback(_damagePulseTimerHandle);
			_damagePulseTimerHandle = 0;
		}

		/// <summary>
		/// Shared by every coil, this buffer caps a pulse at 64 colliders; OverlapSphereNonAlloc
		/// drops any beyond that. The same length caps the target count accepted in
		/// ShowTeslaVisual.Read.
		/// </summary>
		private static Collider[] _overlapHits = new Collider[64];
		
		private void DealDamagePulse()
		{
			// Unity's bool conversion is false when the hit-source child was not found or was
			// destroyed, and then no damage is dealt.
			if (_teslaCoilCenter)
			{
				Vector3 pos = _teslaCoilCenter.position;
				var nearbyUnits = StaticListInstance<Entity>.ClearAndGet();
				
				// Do a spherical area check for all units in nearby units
				int hits = Physics.OverlapSphereNonAlloc(pos, _designation.Range*2, _overlapHits, 1 << g.Constant.LayerUnits);
				// Filter out all the units and do a raycast between the center and each unit.
				if (hits > 0)
				{
					nearbyUnits = new List<Entity>();
					RaycastHit hit;
					// Terrain and interactive objects both block the ray, so a unit behind a wall
					// or another object is skipped.
					int mask = g.Constant.LayerTerrainMask | g.Constant.MaskAllInteractive;
					for (int i = 0; i < hits; ++i)
					{
						var script = _overlapHits[i].gameObject.GetComponentInParent<CEntityScript>();
						if (script != null)
						{
							var unit = script.Entity as Unit;
							if (unit != null)
							{
								if (!unit.IsAlive)
									continue;

								Vector3 unitPosition = _overlapHits[i].bounds.center;
								Vector3 dir = unitPosition - pos;
								var dist = Vector3.Magnitude(dir);
								if (Physics.Raycast(pos, dir / dist, out hit, dist, mask))
								{
									// A unit is targeted only if the first collider the ray
									// reaches is that unit's own collider.
									if (hit.collider == _overlapHits[i])
									{
										nearbyUnits.Add(unit);
									}
								}
							}
						}
					}
				}

				if (nearbyUnits.Count > 0)
				{
					// Send visual event
					var targetIds = new List<Yuid>(nearbyUnits.Count);
					for (int i = 0; i < nearbyUnits.Count; i++)
						targetIds.Add(nearbyUnits[i].Uid);
					
					// The visual event is sent only when at least one target was found, before any
					// damage is applied.
					new ShowTeslaVisual
					{
						TeslaId = Entity.Uid,
						TargetIds = targetIds
					}.Send(Bolt.GlobalTargets.OnlySimulation);
					
					// Deal damage to those units
					for (int i = 0; i < nearbyUnits.Count; i++)
					{
						nearbyUnits[i].UReceiveDamage(_designation.DamagePerPulse, Owner, DamageCause._START, DamageType.Energy);
					}
					nearbyUnits.Clear();
				}
			}
		}

		#endregion
		
		#region Visual

		private class ShowTeslaVisual : GlobalUnreliableEvent
		{
			public Yuid TeslaId;
			public List<Yuid> TargetIds;

			public override void Execute(WorldData data)
			{
				Entity owner = data.GetEntity(TeslaId);
				Enn_TeslaCoil ennTesla = owner?.GetModule<Enn_TeslaCoil>();
				// A missing entity, a missing coil module or an unset hit source makes the event
				// do nothing.
				if (ennTesla == null || ReferenceEquals(ennTesla._teslaCoilCenter, null))
					return;
				
				// Setup ray visual(s)
				for (int i = 0; i < TargetIds.Count; i++)
				{
					Entity unit = data.GetEntity(TargetIds[i]);
					if (unit == null || ReferenceEquals(unit.GO, null))
						continue;

					Vector3 unitPosition = unit.GO.GetComponent<Collider>().bounds.center;
					// Each ray starts from a random point 0.375 units from the coil center, so
					// rays to several targets do not overlap.
					TeslaCoilParticleRay.Create(ennTesla._teslaCoilCenter.position + UnityEngine.Random.onUnitSphere * 0.375f, unitPosition);
				}
			}

			/// <summary>
			/// Wire layout: the coil id, the target count, then one id per target. Read must
			/// consume these in the same order.
			/// </summary>
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid(TeslaId);
				packet.WriteInt(TargetIds.Count);
				for (int i = 0; i < TargetIds.Count; i++)
					packet.WriteYuid(TargetIds[i]);
			}

			public override void Read(UdpKit.UdpPacket packet)
			{
				TeslaId = packet.ReadYuid();
				var count = packet.ReadInt();
				// A count below 0 or above 64 gives an empty target list, and the remaining ids
				// are not read.
				if (count < 0 || count > _overlapHits.Length)
				{
					TargetIds = new List<Yuid>();
					return;
				}
				TargetIds = new List<Yuid>(count);
				for (int i = 0; i < count; i++)
					TargetIds.Add(packet.ReadYuid());
			}
		}

		#endregion

		#region CEntity

		public override void OnGoAttached()
		{
			base.OnGoAttached();
			
			// Fetch reference to the source of the tesla hits
			_teslaCoilCenter = Owner.GO.transform.FindChild("Tesla_Coil_Hit_Source");
			
			SynchronizeGameObjectState();
		}

		/// <summary>
		/// Only acts when a game object exists. When on, the threshold moves to EnergyUsed and
		/// EnergyNeeded becomes 0; when off, it is the reverse.
		/// </summary>
		public void SynchronizeGameObjectState()
		{
			GameObject go = Owner.GO;
			if (go)
			{
				ParticleSystem[] pss = Owner.GO.GetComponentsInChildren<ParticleSystem>();
				if (pss != null)
				{
					if (_isOn)
					{
						foreach (var ps in pss)
							ps.Play();
					}
					else
					{
						foreach (var ps in pss)
							ps.Stop();
					}
				}

				if (_isOn)
				{
					EnergyUsed = _designation.PowerThreshold;
					EnergyNeeded = 0;
				}
				else
				{
					EnergyNeeded = _designation.PowerThreshold;
					EnergyUsed = 0;
				}
			}
		}

		/// <summary>
		/// Casts a ray from the coil center toward the unit's CharacterController bounds center, up
		/// to twice Range, and is true only if the first hit belongs to that unit.
		/// </summary>
		private bool IsUnitVisible(Unit unit)
		{
			// Use a heuristic of unit position vs Tesla's to determine if it is visible
			CharacterController collider = unit.GO.GetComponent<CharacterController>();
			RaycastHit hit;
			hit = new RaycastHit();
			var ray = new Ray(_teslaCoilCenter.position, collider.bounds.center - _teslaCoilCenter.position);
			Physics.Raycast(ray, out hit, _designation.Range*2);
			if (hit.collider != null)
			{
				var script = hit.collider.gameObject.GetComponentInParent<CEntityScript>();
				if (script != null)
				{
					return script.Entity == unit;
				}
			}
			return false;
		}
		#endregion
	}
}
