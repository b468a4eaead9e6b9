/*
 * Defines entity event data definitions with internal event name constants and a localized display
 * name, plus the script payloads carried by events. Payloads serialize to a binary form: the base
 * payload writes nothing and converts to no runtime object. The damage payload stores an amount
 * and a type and converts to a damage instance marked as caused by script.
 */
using System;
using ylands.persistence;
using ylands.scripts;

namespace ylands {

	[DataVersion(0)]
	public sealed class EntityEvent : DataDefinition, ITranslatableDataDefinition {
		public enum TranslatableStringID {
			Name
		}

		public const int ID_OPEN_CLOSE = 22;

		// event names:
		public const string LOOTED = "_int.looted";
		public const string DESPAWNED = "_int.despawned";
		public const string SPAWNED = "_int.spawned";
		public const string ZERO_HP = "_int.zeroHp";
		public const string DESTROYED = "_int.died";
		public const string KILL = "_int.kill";
		public const string RECLAIM = "_int.reclaim";
		public const string INCOMING_DAMAGE = "_int.damage";
		public const string TIMED_OUT = "_int.timed_out";
		public const string DISINTEGRATE = "_int.disintegrate";
		public const string PROPERTY_CHANGED = "_int.propertyChanged";

		// editor properties
		public string InternalName = string.Empty;
		public EntityEventScriptPayload DefaultPayload = new EntityEventScriptPayload();

		public EntityEvent() { }

		/// <summary>
		/// Only reference bindings are supported, written as ENTITY_EVENT references; any other
		/// binding kind throws.
		/// </summary>
		static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			if (pa is SerializeAsReferenceAttribute) {
				return MakeReferenceXmlCodec(DataDefinitionType.ENTITY_EVENT);
			}
			throw new Exception($"no codec for binding of type {pa.GetType()}");
		}

		public sealed override DataDefinitionType Type => DataDefinitionType.ENTITY_EVENT;

		/// <summary>
		/// Looks up the translation under the key from GetTranslatableID and falls back to the
		/// untranslated Name when the lookup reports failure.
		/// </summary>
		public string NameTr {
			get {
				var value = g.LangManager.GetActionTr(GetTranslatableID((int)TranslatableStringID.Name), out var ok);
				return ok ? value : base.Name;
			}
		}

		public override string GetNameTr() {
			return NameTr;
		}

		#region ITranslatableDataDefinition implementation

		public int GetTranslatableStringCount() {
			return 1;
		}

		public string GetTranslatableString(int stringID) {
			return base.Name;
		}

		/// <summary>
		/// stringID is ignored; the key depends only on ID, so for ID 5 it is "EntityEvent=5.Name".
		/// </summary>
		public string GetTranslatableID(int stringID) {
			return $"EntityEvent={ID}.Name";
		}

		#endregion
	}

	[DataVersion(0)]
	public sealed class DamagePayload : EntityEventScriptPayload {
		[Script(Name = "Damage", Description = "")]
		public float Damage;

		[Script(Name = "Type", Description = "")]
		public DamageType Type;

		public DamagePayload() { }

		protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
			Damage = bd.ReadFloat();
			// Data older than version 9 has no type byte, so nothing more is read and the type
			// defaults to DamageType._BEGIN.
			Type = version < 9 ? DamageType._BEGIN : (DamageType)bd.ReadByte();
			return true;
		}

		protected override void DoSerialize(BinarySerializer bs) {
			bs.Write(Damage);
			// Type is written as a single byte, matching the read, so its values must fit 0..255.
			bs.Write((byte)Type);
		}

		public override object GetRealEntityPayload() {
			// Source is left null and the cause is fixed to SCRIPT.
			return new DamageInstance { Damage = Damage, Cause = DamageCause.SCRIPT, Type = Type, Source = null };
		}
	}

	[DataVersion(0)]
	public class EntityEventScriptPayload : NotSealedClassSeriazable<EntityEventScriptPayload> {
		public EntityEventScriptPayload() { }

		/// <summary>
		/// Copies by serializing into a buffer and reading it back as version 9, so a subclass
		/// keeps every field its current format writes, such as the damage type.
		/// </summary>
		public EntityEventScriptPayload Clone() {
			var bs = new BinarySerializer();
			Serialize(bs);
			var bd = new BinaryDeserializer(bs.Bytes, 0);
			return NotSealedClassSeriazable<EntityEventScriptPayload>.Deserialize(bd, 9, AssignImmidiatelyScripts.Instance);
		}

		protected override void DoSerialize(BinarySerializer bs) { 
			// do nothing
		}

		protected override bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
			return true;
		}

		public virtual object GetRealEntityPayload() {
			return null;
		}
	}
}
