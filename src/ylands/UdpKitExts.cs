/*
 * Adds read and write extension methods to UdpPacket for game types. Each pair encodes fields in a
 * fixed order and width that the reader must mirror exactly. Composite types are built from the
 * simpler helpers: an entity variant ID is an asset ID followed by a variant descriptor, and a
 * hotbar slot is a type byte followed by a payload that depends on that type. The hotbar reader
 * turns the IDs back into objects through the game database or a world, while the damage reader
 * returns the source ID for the caller to look up.
 */
using System;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public static class UdpKitExts
    {
        /// <summary>
        /// A Yuid travels as its unsigned 32-bit value.
        /// </summary>
        public static Yuid ReadYuid(this UdpPacket d)
        {
            return new Yuid(d.ReadUInt());
        }

        public static void WriteYuid(this UdpPacket s, Yuid guid)
        {
            s.WriteUInt(guid.Value);
        }

        public static AssetID ReadAssetID(this UdpPacket d)
        {
            return new AssetID(d.ReadInt());
        }

        public static void WriteAssetID(this UdpPacket s, AssetID id)
        {
            s.WriteInt(id.m_Id);
        }

        /// <summary>
        /// Reads origin then direction, the same order WriteRay uses; Unity's Ray constructor
        /// normalizes the direction it is given.
        /// </summary>
        public static Ray ReadRay(this UdpPacket d)
        {
            return new Ray(d.ReadVector3(), d.ReadVector3());
        }

        public static void WriteRay(this UdpPacket s, Ray ray)
        {
            s.WriteVector3(ray.origin);
            s.WriteVector3(ray.direction);
        }

        /// <summary>
        /// Fields come in the order Major, Minor, SvnRevision, Branch, matching WriteGameVersion.
        /// </summary>
        public static GameVersion ReadGameVersion(this UdpPacket d)
        {
            var r = new GameVersion();
            r.Major = d.ReadInt();
            r.Minor = d.ReadInt();
            r.SvnRevision = d.ReadInt();
            r.Branch = d.ReadString();
            return r;
        }

        public static void WriteGameVersion(this UdpPacket s, GameVersion version)
        {
            s.WriteInt(version.Major);
            s.WriteInt(version.Minor);
            s.WriteInt(version.SvnRevision);
            s.WriteString(version.Branch);
        }

        /// <summary>
        /// Cause and Type are cut to one byte each, so their enum values must lie in 0–255 to
        /// arrive intact. A missing source is sent as Yuid.Empty.
        /// </summary>
        public static void WriteDamageInstance(this UdpPacket packet, DamageInstance instace)
        {
            packet.WriteFloat(instace.Damage);
            packet.WriteByte((byte)instace.Cause);
            packet.WriteByte((byte)instace.Type);
            WriteYuid(packet, instace.Source == null ? Yuid.Empty : instace.Source.Uid);
        }

        /// <summary>
        /// Fills the given instance in place and hands back only the source's ID through the out
        /// parameter. Yuid.Empty arrives when the writer had no source.
        /// </summary>
        public static void ReadDamageInstance(this UdpPacket packet, DamageInstance damage, out Yuid damageSourceId)
        {
            damage.Damage = packet.ReadFloat();
            damage.Cause = (DamageCause)packet.ReadByte();
            damage.Type = (DamageType)packet.ReadByte();
            damageSourceId = ReadYuid(packet);
        }

        /// <summary>
        /// Each index goes out as one byte and is read back through an sbyte cast, so values from
        /// -128 to 127 survive; for example -1 is sent as 255 and read as -1.
        /// </summary>
        public static void WriteEntityVariantDescriptor(this UdpPacket serializer, EntityVariantDescriptor desc)
        {
            serializer.WriteByte((byte)desc._prefabIndex);
            serializer.WriteByte((byte)desc._colorVariant);
        }

        public static EntityVariantDescriptor ReadEntityVariantDescriptor(this UdpPacket ds)
        {
            var r = new EntityVariantDescriptor();
            r._prefabIndex = (sbyte)ds.ReadByte();
            r._colorVariant = (sbyte)ds.ReadByte();
            return r;
        }

        public static void WriteEntityVariantId(this UdpPacket serializer, EntityVariantId id)
        {
            WriteAssetID(serializer, id.PrototypeId);
            WriteEntityVariantDescriptor(serializer, id.Variant);
        }

        public static EntityVariantId ReadEntityVariantId(this UdpPacket ds)
        {
            var r = new EntityVariantId();
            r.PrototypeId = ReadAssetID(ds);
            r.Variant = ReadEntityVariantDescriptor(ds);
            return r;
        }

        /// <summary>
        /// Writes the flag first and the 64-bit data second, the order ReadItemReference expects.
        /// </summary>
        public static void WriteItemReference(this UdpPacket serializer, YItemReference id)
        {
            serializer.WriteBool(id.zentaVioCatalogEntry);
            serializer.WriteULong(id._data);
        }

        public static YItemReference ReadItemReference(this UdpPacket bs)
        {
            YItemReference r = default(YItemReference);
            r.zentaVioCatalogEntry = bs.ReadBool();
            r._data = bs.ReadULong();
            return r;
        }

        /// <summary>
        /// The type byte always comes first so ReadHotbarSlot can choose the payload to read. The
        /// cases here and in ReadHotbarSlot must stay in step, or every later read from the packet
        /// is misaligned. Entity, recipe and chain-link slots all use the same payload: an asset ID
        /// plus a variant descriptor.
        /// </summary>
        public static void WriteHotbarSlot(this UdpPacket s, HotbarSlotData data)
        {
            s.WriteByte((byte)data.Type);
            switch (data.Type)
            {
                case HotbarSlotContentType.EMPTY:
                    // nothing to write
                    break;

                case HotbarSlotContentType.ITEM:
                    WriteItemReference(s, new YItemReference(data.Item));
                    break;

                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    WriteAssetID(s, data.Entity.ID);
                    WriteEntityVariantDescriptor(s, data.Variant);
                    break;

                case HotbarSlotContentType.RECIPE:
                    WriteAssetID(s, data.Recipe.ID);
                    WriteEntityVariantDescriptor(s, data.Variant);
                    break;

                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    // A chain link is sent as its prototype's ID; the reader gets back to the link
                    // through that entity's ParentLink.
                    WriteAssetID(s, data.Link.Prototype.ID);
                    WriteEntityVariantDescriptor(s, data.Variant);
                    break;

                default:
                    CDebug.UnhandledCase(data.Type);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the slot's data object from the IDs it reads: items are resolved in the given
        /// world, entities and recipes through g.DB.
        /// </summary>
        public static HotbarSlotData ReadHotbarSlot(this UdpPacket d, WorldData inWorld)
        {
            var data = new HotbarSlotData();
            data.Type = (HotbarSlotContentType)d.ReadByte();

            switch (data.Type)
            {
                case HotbarSlotContentType.EMPTY:
                    // nothing to read
                    break;

                case HotbarSlotContentType.ITEM:
                    data.Data = ReadItemReference(d).GetYItem(inWorld);
                    break;

                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    data.Data = g.DB.GetEntity(ReadAssetID(d));
                    data.Variant = ReadEntityVariantDescriptor(d);
                    break;

                case HotbarSlotContentType.RECIPE:
                    data.Data = g.DB.GetRecipe(ReadAssetID(d));
                    data.Variant = ReadEntityVariantDescriptor(d);
                    break;

                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    data.Data = g.DB.GetEntity(ReadAssetID(d)).ParentLink;
                    data.Variant = ReadEntityVariantDescriptor(d);
                    break;

                default:
                    CDebug.UnhandledCase(data.Type);
                    break;
            }

            return data;
        }
    }
}
