/*
 * Status effects come as data prototypes (StatusEffect) that create per-target runtime instances
 * (StatusEffectInstance). Changes to a player's effects go through WuAddStatusEffect and
 * WuClearStatusEffect, and changes to a unit's effects go through the WuAddUnitStatusEffect and
 * WuClearUnitStatusEffect variants. Each of these applies the change locally, dispatches itself,
 * and repeats the same change on clients in UpdateClientState. An instance is sent as its
 * prototype ID followed by the subclass's own data, so each subclass must read back exactly what
 * it writes. SimpleDurationBasedStatusEffect adds a countdown that ends the effect when it reaches
 * zero.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
	public abstract class SimpleDurationBasedStatusEffect<T> : StatusEffectInstance where T : StatusEffect
	{
		public override StatusEffect Prototype
		{
			get
			{
				return this._prototype;
			}
		}

		public override bool Simulate(float realDt)
		{
			// The countdown is clamped at zero and reports the effect as finished at zero. With
			// 0.3 s left and dt 0.5, it becomes 0 and returns true.
			this.RemainingDuration = Mathf.Max(0f, this.RemainingDuration - realDt);
			return this.RemainingDuration <= 0f;
		}

		public override float RemainingTime
		{
			get
			{
				return this.RemainingDuration;
			}
		}

		protected override void DeserializeFromBinary(BinaryDeserializer d, ObjectReadContext context)
		{
			// Only the remaining duration is stored. Subclasses that add data call this base first
			// and then read their own part.
			this.RemainingDuration = d.ReadFloat();
		}

		protected override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
			s.Write(this.RemainingDuration);
		}

		public T _prototype;

		public float RemainingDuration;
	}
	[DataVersion(0)]
	public abstract class StatusEffect : DataDefinition
	{
		public abstract StatusEffectInstance CreateInstance();

		public sealed override DataDefinitionType Type
		{
			get
			{
				return DataDefinitionType.STATUS_EFFECT;
			}
		}

		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
		{
			if (pa is SerializeAsReferenceAttribute)
			{
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.STATUS_EFFECT);
			}
			throw new Exception("no codec for binding of type {0}".Fmt(new object[] { pa.GetType() }));
		}

		/// <summary>
		/// By default, applying an effect replaces every effect the player already has.
		/// </summary>
		public virtual StatusEffectInstance TryApplyTo(Player target, Entity source)
		{
			return GenericStatusEffectApplicationLogic.ApplyEffectOverrideAll(this, target, source);
		}
	}
	public abstract class StatusEffectInstance
	{
		public abstract StatusEffect Prototype { get; }

		public virtual void InitializeNew(Entity source)
		{
		}

		public virtual void OnApply()
		{
		}

		public virtual void OnRemove()
		{
		}

		/// <summary>
		/// Returning false keeps the effect. The base never ends on its own, and the -1 returned by
		/// RemainingTime stands for no duration.
		/// </summary>
		public virtual bool Simulate(float realDt)
		{
			return false;
		}

		public virtual float RemainingTime
		{
			get
			{
				return -1f;
			}
		}

		public void Serialize(BinarySerializer s, ObjectWriteContext context)
		{
			// The prototype ID goes first, because Deserialize needs it to create the right
			// instance type before the subclass data is read.
			s.Write((int)this.Prototype.ID);
			this.SerializeToBinary(s, context);
		}

		/// <summary>
		/// Reads what Serialize wrote: the prototype makes the instance, which then reads its data.
		/// </summary>
		public static StatusEffectInstance Deserialize(BinaryDeserializer d, ObjectReadContext context)
		{
			StatusEffectInstance instance = g.DB.GetStatusEffect(new AssetID(d.ReadInt())).CreateInstance();
			instance.DeserializeFromBinary(d, context);
			return instance;
		}

		protected virtual void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
		{
		}

		protected virtual void DeserializeFromBinary(BinaryDeserializer d, ObjectReadContext context)
		{
		}

		/// <summary>
		/// Runs after loading. Subclasses use it to put back changes that OnApply made, because
		/// those changes are not serialized.
		/// </summary>
		public virtual void PostDeserializeSetup()
		{
		}

		public Player Target;
	}
	public class WuAddUnitStatusEffect : WorldUpdate
	{
		public static void Fire(Unit target, UnitStatusEffectInstance effect, bool merge = false)
		{
			// The change is applied here first, then the same merge-or-add choice is sent and
			// repeated on each client.
			if (merge)
			{
				target.MergeStatusEffect(effect);
			}
			else
			{
				target.AddStatusEffect(effect);
			}
			WorldUpdate.Dispatch(new WuAddUnitStatusEffect
			{
				Target = target,
				Effect = effect,
				Merge = merge
			});
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    // The fields are written as target Uid, effect, merge flag. DoDeserialize must read
		    // them in this order.
		    s.Write(Target.Uid);
		    Effect.Serialize(s, g.World.MpReplicateWriteContext);
		    s.Write(Merge);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    // The "as" cast yields null for a missing entity or one that is not a Unit.
		    // UpdateClientState then logs an error instead of applying the change.
		    Target = g.World.GetEntity(new Yuid(d.ReadUInt())) as Unit;
		    Effect = UnitStatusEffectInstance.Deserialize(d, g.World.MpReplicateReadContext);
		    Merge = d.ReadBool();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			if (this.Effect != null && this.Target != null)
			{
				if (this.Merge)
				{
					this.Target.MergeStatusEffect(this.Effect);
				}
				else
				{
					this.Target.AddStatusEffect(this.Effect);
				}
			}
			else
			{
				Debug.LogError("bad ApplyStatusEffect deserialization");
			}
			return false;
		}

		public UnitStatusEffectInstance Effect;

		public Unit Target;

		public bool Merge;
	}
	public class WuClearUnitStatusEffect : WorldUpdate
	{
		public static void Fire(Unit target, Yuid effectSource)
		{
			// Clears the unit's effects by source Yuid, locally and then on clients.
			target.ClearStatusEffects(effectSource);
			WorldUpdate.Dispatch(new WuClearUnitStatusEffect
			{
				Target = target,
				EffectSourceId = effectSource
			});
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(Target.Uid);
		    s.Write(EffectSourceId);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    Target = g.World.GetEntity(new Yuid(d.ReadUInt())) as Unit;
		    EffectSourceId = new Yuid(d.ReadUInt());
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			if (this.Target != null)
			{
				this.Target.ClearStatusEffects(this.EffectSourceId);
			}
			else
			{
				Debug.LogError("bad WuClearUnitStatusEffect deserialization");
			}
			return false;
		}

		public Yuid EffectSourceId;

		public Unit Target;
	}
	public class WuAddStatusEffect : WorldUpdate
	{
		public static StatusEffectInstance Fire(Player target, StatusEffect effect, Entity source)
		{
			// Target is set before InitializeNew because initializers may read it; for example,
			// RandomizeCharacterVisuals reads the target's body.
			StatusEffectInstance statusEffectInstance = effect.CreateInstance();
			statusEffectInstance.Target = target;
			statusEffectInstance.InitializeNew(source);
			target._AddStatusEffect(statusEffectInstance);
			WorldUpdate.Dispatch(new WuAddStatusEffect
			{
				Target = target,
				Effect = statusEffectInstance
			});
			return statusEffectInstance;
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(Target.Uid);
		    Effect.Serialize(s, g.World.MpReplicateWriteContext);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    Target = g.World.GetEntity(new Yuid(d.ReadUInt())) as Player;
		    Effect = StatusEffectInstance.Deserialize(d, g.World.MpReplicateReadContext);
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			if (this.Effect != null && this.Target != null)
			{
				// Clients never call InitializeNew. The instance arrives already set up from the
				// master's serialized data and only needs its target before being added.
				this.Effect.Target = this.Target;
				this.Target._AddStatusEffect(this.Effect);
			}
			else
			{
				Debug.LogError("bad ApplyStatusEffect deserialization");
			}
			return false;
		}

		public StatusEffectInstance Effect;

		public Player Target;
	}
	public class WuClearStatusEffect : WorldUpdate
	{
		/// <summary>
		/// Effects are identified by list position, so the index is only right on clients whose
		/// effect list has the same order as the master's.
		/// </summary>
		public static void Fire(Player target, int index)
		{
			WuClearStatusEffect.Apply(target, index);
			WorldUpdate.Dispatch(new WuClearStatusEffect
			{
				Target = target,
				Index = index
			});
		}

		public static void Apply(Player target, int index)
		{
			target._RemoveStatusEffect(index);
		}

		protected override void DoSerialize(ylands.persistence.BinarySerializer s)
		{
		    s.Write(Target.Uid);
		    s.Write(Index);
		}

		protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
		{
		    Target = g.World.GetEntity(new Yuid(d.ReadUInt())) as Player;
		    Index = d.ReadInt();
		}

		public override bool UpdateClientState(ClientGameState state)
		{
			if (this.Target != null)
			{
				WuClearStatusEffect.Apply(this.Target, this.Index);
			}
			else
			{
				Debug.LogError("bad ClealStatusEffects deserialization");
			}
			return false;
		}

		public Player Target;

		public int Index;
	}
}
