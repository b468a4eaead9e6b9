/*
 * Adds paired write and read extensions for variant descriptors, variant ids, item references,
 * nullable polymorphic objects and Suids. Each read must consume fields in the same order its
 * write produced them. Item references and polymorphic objects also take a context: its format
 * version selects legacy layouts, and its type map resolves stored type codes.
 */
using System;
using ylands.persistence;
using ylands.legacy;

namespace ylands
{
    public static class BinaryUtilityExts
    {
        public static void Write(this BinarySerializer serializer, EntityVariantDescriptor desc)
        {
            // Both fields are narrowed to one byte and read back as sbyte, so only values in
            // -128..127 survive; e.g. -1 is stored as 255 and read back as -1.
            serializer.Write((byte)desc._prefabIndex);
            serializer.Write((byte)desc._colorVariant);
        }

        public static EntityVariantDescriptor ReadEntityVariantDescriptor(this BinaryDeserializer ds)
        {
            EntityVariantDescriptor desc = default(EntityVariantDescriptor);
            desc._prefabIndex = (sbyte)ds.ReadByte();
            desc._colorVariant = (sbyte)ds.ReadByte();
            return desc;
        }

        /// <summary>
        /// Stored as the prototype id as an int, followed by the two descriptor bytes.
        /// </summary>
        public static void Write(this BinarySerializer serializer, EntityVariantId id)
        {
            serializer.Write((int)id.PrototypeId);
            Write(serializer, id.Variant);
        }

        public static EntityVariantId ReadEntityVariantId(this BinaryDeserializer ds)
        {
            EntityVariantId id = default(EntityVariantId);
            id.PrototypeId = new AssetID(ds.ReadInt());
            id.Variant = ReadEntityVariantDescriptor(ds);
            return id;
        }

        public static void Write(this BinarySerializer serializer, YItemReference id)
        {
            serializer.Write(id.zentaVioCatalogEntry);
            serializer.Write(id._data);
        }

        public static YItemReference ReadYItemReference(this BinaryDeserializer bs, ObjectReadContext context)
        {
            YItemReference id = default(YItemReference);
            id.zentaVioCatalogEntry = bs.ReadBool();
            // Before format version 32 a 32-bit value was stored, read either as a legacy catalog
            // id or as an instance uid depending on the flag.
            if (context.FormatVersion < 32)
            {
                uint data = bs.ReadUInt();
                if (id.zentaVioCatalogEntry)
                    id.VariantId = EntityVariantId.ReadFromLegacyCatalogId(data, context.FormatVersion);
                else
                    id.InstanceUid = new Yuid(data);
            }
            else
            {
                id._data = bs.ReadULong();

                // For catalog entries, the prototype id is passed through
                // LegacyAssetIdMap.UpgradeEntityId with the file's format version.
                if (id.zentaVioCatalogEntry)
                    id.VariantId.PrototypeId = LegacyAssetIdMap.UpgradeEntityId(id.VariantId.PrototypeId, context.FormatVersion);
            }
            return id;
        }

        public static IBinarySerializable ReadBinarySerializable(this BinaryDeserializer d, ObjectReadContext context)
        {
            // A negative code means null, matching the -1 that Write emits. Any other code indexes
            // context.TypeMap, and Activator.CreateInstance then needs a parameterless constructor
            // for that type.
            int typeId = d.ReadInt();
            if (typeId < 0)
                return null;
            else
            {
                SerializedTypeInfo typeInfo = context.TypeMap[typeId];
                IBinarySerializable obj = (IBinarySerializable)Activator.CreateInstance(typeInfo.Type);
                obj.DeserializeFromBinary(d, context, typeInfo.BinaryFormatVersion);
                return obj;
            }
        }

        public static void Write(this BinarySerializer s, IBinarySerializable obj, ObjectWriteContext context)
        {
            if (obj == null)
            {
                s.Write(-1);
                return;
            }
            int typeCode = context.GetTypeCodeOrThrow(obj.GetType());
            s.Write(typeCode);
            obj.SerializeToBinary(s, context);
        }

        public static Suid ReadSuid(this BinaryDeserializer d)
        {
            uint value = d.ReadUInt();
            return new Suid(value);
        }

        public static void Write(this BinarySerializer s, Suid uid)
        {
            s.Write(uid.Value);
        }
    }
}
