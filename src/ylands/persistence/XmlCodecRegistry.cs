/*
 * Maps a type plus its serialization binding attributes to an XmlCodec and caches the result.
 * GetCodec orders and validates the binding set, then checks the cache. On a miss it prefers a
 * static GetCustomXmlCodec method found on the type or a base class, otherwise it generates a
 * codec, and either result is cached. Field lookups can get a wrapper codec that stores the value
 * in an object element naming its runtime type. The static constructor seeds primitive and vector
 * codecs, and CleareCache seeds them again, so they survive a cache clear.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;


namespace ylands.persistence
{
    public static class XmlCodecRegistry
    {
        /// <summary>
        /// Reads and writes through XmlPersistence's object element, whose type attribute records
        /// the runtime type, so a field declared as a base type can hold a derived value.
        /// </summary>
        private static readonly XmlCodec DynamicCodec = new XmlCodec(XmlPersistence.ReadObject, XmlPersistence.WriteObject);
        /// <summary>
        /// Parameter list for the GetCustomXmlCodec overload that takes the default binding
        /// attribute.
        /// </summary>
        private static readonly Type[]  _customCodecParameterTypes = new Type[1] { typeof(SerializationBindingAttribute) };
        /// <summary>
        /// Holds every codec handed out, including the empty codecs left behind by failed
        /// generation.
        /// </summary>
        private static Dictionary<BindKey, XmlCodec> _binding2Codec = new Dictionary<BindKey, XmlCodec>();

        /// <summary>
        /// Cache key. Equality compares the type, then each binder's Target and attribute class
        /// position by position, so the same binders in a different order form a different key.
        /// </summary>
        private struct BindKey : IEquatable<BindKey>
        {
            public Type                          Type;
            public SerializationBindingAttribute[] Binders;

            public BindKey(Type type) {
                this.Type    = type;
                this.Binders = EmptyArray<SerializationBindingAttribute>.Instance;
            }

            /// <summary>
            /// Order-dependent like Equals: the type's hash, then for each binder hash*13 plus its
            /// Target value plus its attribute class hash. With no binders the result is the type's
            /// hash alone, so BindKey(type) matches a lookup made with an empty tag array.
            /// </summary>
            public override int GetHashCode() {
                int hash = Type.GetHashCode();
                foreach (SerializationBindingAttribute sb in Binders) {
                    hash = hash * 13 + (int) sb.Target + sb.GetType().GetHashCode();
                }
                return hash;
            }

            public bool Equals(BindKey rhs) {
                if (rhs.Type != Type || Binders.Length != rhs.Binders.Length) {
                    return false;
                }
                for (int i = 0; i < Binders.Length; i++) {
                    if (Binders[i].Target != rhs.Binders[i].Target || Binders[i].GetType() != rhs.Binders[i].GetType()) {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals(object obj) {
                return obj is BindKey && Equals((BindKey) obj);
            }
        }

        static XmlCodecRegistry() {
            RegisterPrimitiveCodecs();
        }

        /// <summary>
        /// The key is built only after OrderCanonically, because BindKey equality depends on the
        /// order of the binders.
        /// </summary>
        public static XmlCodec GetCodec(Type type, SerializationBindingAttribute[] tags) {
            XmlCodec codec = new XmlCodec();

            RecursiveAttributeHelpers.OrderCanonically(tags);
            if (!RecursiveAttributeHelpers.IsValidSet(tags)) {
                throw new Exception("invalid tag set on");
            }
            // The key holds the tags array itself rather than a copy, so later changes to that
            // array would change the cached key.
            var key = new BindKey(type) { Binders = tags };

            if (!_binding2Codec.TryGetValue(key, out codec)) {
                // FindDefault supplies the attribute passed to GetCustomXmlCodec; when it returns
                // null, only the parameterless overload is searched for.
                var defaultbind = RecursiveAttributeHelpers.FindDefault(tags);

                if (CheckForCustomCodec(type, out codec, defaultbind)) {
                    _binding2Codec[key] = codec;
                    return codec;
                }

                try {
                    codec                = XmlCodecGenerator.GenerateCodec(type, tags);
                    _binding2Codec[key]  = codec;
                }
                catch (Exception) {
                    _binding2Codec[key]  = new XmlCodec();
                    throw;
                }
                return codec;
            }
            // A cached entry without a writer is the marker left by a failed generation.
            if (codec.Writer == null) {
                throw new Exception("no codec for " + type);
            }
            return codec;
        }
        public static XmlCodec GetCodec(Type type) {
            return GetCodec(type, EmptyArray<SerializationBindingAttribute>.Instance);
        }

        /// <summary>
        /// HandleAsSealedAttribute makes the field use the codec of its declared type directly;
        /// otherwise the dynamic path may wrap the value together with its runtime type.
        /// </summary>
        public static XmlCodec GetCodec(FieldInfo field) {
            if (field.HasAttribute<HandleAsSealedAttribute>()) {
                return GetCodec(field.FieldType, field.GetAttributes<SerializationBindingAttribute>());
            }
            return GetDynamicCodec(field.FieldType, field.GetAttributes<SerializationBindingAttribute>());
        }
        /// <summary>
        /// The wrapper codec is chosen only when there are no binding attributes and
        /// PersistenceUtil.RequiresDynamicHandling accepts the type; any attribute forces the keyed
        /// lookup.
        /// </summary>
        public static XmlCodec GetDynamicCodec(Type type, SerializationBindingAttribute[] tag) {
            if (tag.Length == 0 && PersistenceUtil.RequiresDynamicHandling(type)) {
                return DynamicCodec;
            }
            return GetCodec(type, tag);
        }

        /// <summary>
        /// Walks from type up the base class chain, stopping before object, and takes the first
        /// static GetCustomXmlCodec with the matching parameter list, public or not. When a tag is
        /// given it is passed as the single argument; otherwise the method is called with no
        /// arguments.
        /// </summary>
        private static bool CheckForCustomCodec(Type type, out XmlCodec codec, SerializationBindingAttribute tag) {
            codec = new XmlCodec();
            Type[]      typeArray  = tag != null ? _customCodecParameterTypes : Type.EmptyTypes;
            MethodInfo  methodInfo = null;
            while (type != null && type != typeof (object)) {
                methodInfo = type.GetMethod("GetCustomXmlCodec", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, typeArray, null);
                if (methodInfo != null) {
                    break;
                }
                type = type.BaseType;
            }
            if (methodInfo == null) {
                return false;
            }
            codec = (XmlCodec) methodInfo.Invoke(null, tag != null ? new object[1] {tag} : null);
            return true;
        }

        /// <summary>
        /// Seeds keys with no binders, so these codecs serve only requests with an empty tag set;
        /// every reader here ignores the context argument.
        /// </summary>
        private static void RegisterPrimitiveCodecs() {
            // A byte is written as its int value, so 200 appears as the text 200 and is narrowed
            // back on read.
            _binding2Codec[new BindKey(typeof(byte))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((int) (byte) obj),
                                   Reader = (reader, _)   => (byte) reader.ReadContentAsInt()
                               };
            _binding2Codec[new BindKey(typeof(string))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((string) obj),
                                   Reader = (reader, _)   => reader.ReadContentAsString()
                               };
            _binding2Codec[new BindKey(typeof(int))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((int) obj),
                                   Reader = (reader, _)   => reader.ReadContentAsInt()
                               };
            // Read as a long and narrowed, because values above int.MaxValue, such as 4000000000,
            // would not fit ReadContentAsInt.
            _binding2Codec[new BindKey(typeof(uint))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((uint) obj),
                                   Reader = (reader, _)   => (uint) reader.ReadContentAsLong()
                               };
            _binding2Codec[new BindKey(typeof(bool))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((bool) obj),
                                   Reader = (reader, _)   => reader.ReadContentAsBoolean()
                               };
            _binding2Codec[new BindKey(typeof(float))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((float) obj),
                                   Reader = (reader, _)   => reader.ReadContentAsFloat()
                               };
            _binding2Codec[new BindKey(typeof(double))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((double) obj),
                                   Reader = (reader, _)   => reader.ReadContentAsDouble()
                               };

            // AssetID is stored as its int value and rebuilt with the int constructor.
            _binding2Codec[new BindKey(typeof(AssetID))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => writer.WriteValue((int) (AssetID) obj),
                                   Reader = (reader, _) => new AssetID (reader.ReadContentAsInt())
                               };

            // Components are space-separated invariant-culture numbers: Vector2(1.5, -2) is
            // written as "1.5 -2" and split back on whitespace into two floats.
            _binding2Codec[new BindKey(typeof(Vector2))] =
                               new XmlCodec { Writer = (obj, writer) => {
                                       var v = (Vector2)obj;
                                       writer.WriteValue(string.Format("{0} {1}", ToString(v[0]), ToString(v[1])));
                                   },
                                   Reader = (reader, _) => {
                                       var token = reader.ReadContentAsString().Split();
                                       return new Vector2(ToFloat(token[0]), ToFloat(token[1]));
                                   }
                               };
            _binding2Codec[new BindKey(typeof(Vector3))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var v = (Vector3)obj;
                                       writer.WriteValue(string.Format("{0} {1} {2}", ToString(v[0]), ToString(v[1]), ToString(v[2])));
                                   },
                                   Reader = (reader, _) => {
                                       var token = reader.ReadContentAsString().Split();
                                       return new Vector3(ToFloat(token[0]), ToFloat(token[1]), ToFloat(token[2]));
                                   }
                               };
            // Integer vectors use the same space-separated layout and are parsed with ToInt when
            // read.
            _binding2Codec[new BindKey(typeof(VectorI2))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var v = (VectorI2)obj;
                                       writer.WriteValue(string.Format("{0} {1}", ToString(v[0]), ToString(v[1])));
                                   },
                                   Reader = (reader, _) => {
                                       var token = reader.ReadContentAsString().Split();
                                       return new VectorI2(ToInt(token[0]), ToInt(token[1]));
                                   }
                               };
            _binding2Codec[new BindKey(typeof(VectorI3))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var v = (VectorI3)obj;
                                       writer.WriteValue(string.Format("{0} {1} {2}", ToString(v[0]), ToString(v[1]), ToString(v[2])));
                                   },
                                   Reader = (reader, _) => {
                                       var token = reader.ReadContentAsString().Split();
                                       return new VectorI3(ToInt(token[0]), ToInt(token[1]), ToInt(token[2]));
                                   }
                               };
            _binding2Codec[new BindKey(typeof(Vector4))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var   v = (Vector4) obj;
                                       Write4Tuple(writer, v.x, v.y, v.z, v.w);
                                   },
                                   Reader = (reader, _) => {
                                       var v = Read4Tuple(reader);
                                       return new Vector4(v.x, v.y, v.z, v.w);
                                   }
                               };
            // Quaternion and Color share the four-value format; Color's r, g, b, a travel as the
            // x, y, z, w of the Vector4 from Read4Tuple.
            _binding2Codec[new BindKey(typeof(Quaternion))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var v   = (Quaternion) obj;
                                       Write4Tuple(writer, v.x, v.y, v.z, v.w);
                                   },
                                   Reader = (reader, _) => {
                                       var v = Read4Tuple(reader);
                                       return new Quaternion(v.x, v.y, v.z, v.w);
                                   }
                               };
            _binding2Codec[new BindKey(typeof(Color))] =
                               new XmlCodec {
                                   Writer = (obj, writer) => {
                                       var v = (Color) obj;
                                       Write4Tuple(writer, v.r, v.g, v.b, v.a);
                                   },
                                   Reader = (reader, _) => {
                                       var v = Read4Tuple(reader);
                                       return new Color(v.x, v.y, v.z, v.w);
                                   }
                               };
        }
        private static void Write4Tuple(System.Xml.XmlWriter writer, float a, float b, float c, float d) {
            writer.WriteValue(string.Format("{0} {1} {2} {3}", ToString(a), ToString(b), ToString(c), ToString(d)));
        }
        /// <summary>
        /// Needs at least four whitespace-separated numbers; with fewer, indexing the token array
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static Vector4 Read4Tuple(System.Xml.XmlReader reader) {
            var token = reader.ReadContentAsString().Split();
            return new Vector4(ToFloat(token[0]), ToFloat(token[1]), ToFloat(token[2]), ToFloat(token[3]));
        }
        /// <summary>
        /// The invariant culture keeps the dot as decimal separator whatever the machine's locale,
        /// so values written on one machine parse the same on another.
        /// </summary>
        private static string ToString(float value) {
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        private static string ToString(int value) {
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        private static float ToFloat(string str) {
            return Convert.ToSingle(str, System.Globalization.CultureInfo.InvariantCulture);
        }
        private static int ToInt(string str) {
            return Convert.ToInt32(str, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops every cached codec, including custom and generated ones and the failure markers,
        /// then re-adds the primitive codecs, because the static constructor does not run again.
        /// </summary>
        public static void CleareCache() {
            _binding2Codec.Clear();
            RegisterPrimitiveCodecs();
        }
    }
}
