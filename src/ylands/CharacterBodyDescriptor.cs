/*
 * Holds a character's body, head and hair choices plus skin and hair colours, and copies them to
 * and from a persistence serializer or a UDP packet. Both forms use one layout, three ints then
 * two bytes, so each Read must consume fields in the order its Write emits them.
 */
using UdpKit;
using ylands.persistence;

namespace ylands {
	public struct CharacterBodyDescriptor	{
		public int BodyType;
		public int HeadType;
		public int HairType;
		public ETextureColorsSkins SkinColor;
		public ETextureColors HairColor;

		internal void Write(BinarySerializer bs) {
			bs.Write(this.BodyType);
			bs.Write(this.HeadType);
			bs.Write(this.HairType);
			bs.Write((byte)this.SkinColor);
			bs.Write((byte)this.HairColor);
		}

		/// <summary>
		/// The settingsVersion argument is not read here, so every version decodes the same layout.
		/// </summary>
		internal static CharacterBodyDescriptor Read(BinaryDeserializer bd, int settingsVersion = 0) {
			return new CharacterBodyDescriptor {
				BodyType = bd.ReadInt(),
				HeadType = bd.ReadInt(),
				HairType = bd.ReadInt(),
				SkinColor = (ETextureColorsSkins)bd.ReadByte(),
				HairColor = (ETextureColors)bd.ReadByte()
			};
		}

		internal void Write(UdpPacket bs) {
			bs.WriteInt(this.BodyType);
			bs.WriteInt(this.HeadType);
			bs.WriteInt(this.HairType);
			bs.WriteByte((byte)this.SkinColor);
			bs.WriteByte((byte)this.HairColor);
		}

		internal static CharacterBodyDescriptor Read(UdpPacket bd) {
			return new CharacterBodyDescriptor {
				BodyType = bd.ReadInt(),
				HeadType = bd.ReadInt(),
				HairType = bd.ReadInt(),
				SkinColor = (ETextureColorsSkins)bd.ReadByte(),
				HairColor = (ETextureColors)bd.ReadByte()
			};
		}
	}
}
