/*
 * Data definition for ambient sound with four optional loop clips, one per part of the day, and a
 * codec for fields that reference it.
 */
using System;
using ylands.persistence;

namespace ylands {
	[DataVersion(0)]
	public class AmbientAudio : DataDefinition {

		[OptionalEditor(Name = "Morning loop clip")]
		public AudioReference AudioLoopMorning;

		[OptionalEditor(Name = "Day loop clip")]
		public AudioReference AudioLoopDay;
		
		[OptionalEditor(Name = "Evening loop clip")]
		public AudioReference AudioLoopEvening;
		
		[OptionalEditor(Name = "Night loop clip")]
		public AudioReference AudioLoopNight;


		/// <summary>
		/// Only reference bindings get a codec, one that resolves AMBIENT_AUDIO definitions; any
		/// other binding throws.
		/// </summary>
		protected static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa) {
			if (pa is SerializeAsReferenceAttribute) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.AMBIENT_AUDIO);
			}
			throw new Exception(MiscExtensions.Fmt("no codec for binding of type {0}", pa.GetType()));
		}

		public sealed override DataDefinitionType Type {
			get {
				return DataDefinitionType.AMBIENT_AUDIO;
			}
		}
	}
}
