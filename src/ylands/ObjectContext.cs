/*
 * Carries the settings and side state of one serialization pass. The shared base stores the
 * ObjectSerializationFlags, exposes them as boolean views, and keeps an optional per-kind size
 * tally. The read side adds the source format versions (defaulted when negative), a type map for
 * per-type binary versions, and error and note logging that can be spooled and flushed in bulk. It
 * also provides a mass-read bracket: BeginMassRead, then callbacks and userdata added during the
 * batch, then EndMassRead, which runs the callbacks and clears both. The write side maps runtime
 * types to integer codes and throws on unknown types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Base class for common functionality and state shared between
    /// serialization and deserialization contexts
    /// </summary>
    public abstract class ObjectSerializationContext
    {
        /// <summary>
        /// Flags indicating how this objec is being serialized
        /// </summary>
        public readonly ObjectSerializationFlags Flags;

        /// <summary>
        /// Running totals per kind, filled by AddSizeStat and reported by DumpSizeStats.
        /// </summary>
        public readonly Dictionary<string, int> SizeStats =
            new Dictionary<string, int>();

        /// <summary>
        /// create a new object serialization context
        /// </summary>
        /// <param name="flags">flags to use for context</param>
        public ObjectSerializationContext(ObjectSerializationFlags flags)
        {
            this.Flags = flags;
        }

        public bool bSubobjectsAsReferences
        {
            get { return (Flags & ObjectSerializationFlags.SubobjectsAsReferences) != 0; }
        }

        /// <summary>
        /// returns true if <see cref="ObjectSerializationFlags.ClearUids"/> is in <see cref="Flags"/>. 
        /// </summary>
        public bool ClearYuids
        {
            get
            {
                return (Flags & ObjectSerializationFlags.ClearUids) != 0;
            }
        }

        /// <summary>
        /// returns true if <see cref="ObjectSerializationFlags.MpReplicate"/> is in <see cref="Flags"/>. 
        /// </summary>
        public bool IsMpReplicate
        {
            get { return (Flags & ObjectSerializationFlags.MpReplicate) != 0; }
        }

        /// <summary>
        /// Size optimization is tied to multiplayer replication alone.
        /// </summary>
        public bool OptimizeForSize
        {
            get { return IsMpReplicate; }
        }

        /// <summary>
        /// returns true if <see cref="ObjectSerializationFlags.SaveLoad"/> is in <see cref="Flags"/>. 
        /// </summary>
        public bool IsSaveLoad
        {
            get
            {
                return (Flags & ObjectSerializationFlags.SaveLoad) != 0;
            }
        }

        public void ClearSizeStats()
        {
            SizeStats.Clear();
        }

        /// <summary>
        /// Logs each kind's share of total and skips shares under 1%: 30 of 1000 logs 0.03, while 5
        /// of 1000 is dropped.
        /// </summary>
        public void DumpSizeStats(int total)
        {
            foreach (KeyValuePair<string, int> kp in SizeStats)
            {
                var v = (float)kp.Value / (float)total;
                if (v >= 0.01)
                {
                    UnityEngine.Debug.LogFormat("{0}= {1}",
                        kp.Key, v);
                }
            }
        }

        /// <summary>
        /// Because of Conditional("off"), calls to this method are compiled only when an "off"
        /// symbol is defined; otherwise they are removed and do not fill SizeStats. A kind not yet
        /// present starts from 0.
        /// </summary>
        [System.Diagnostics.Conditional("off")]
        public void AddSizeStat(string kind, int count)
        {
            int kxv;
            SizeStats.TryGetValue(kind, out kxv);
            SizeStats[kind] = kxv + count;
        }
    }

    public sealed class ObjectReadContext : ObjectSerializationContext
    {
        /// <summary>
        /// The most recent format version being deserialized from
        /// </summary>
        public readonly int FormatVersion;

        /// <summary>
        /// The most recent world data format version being deserialized from
        /// </summary>
        public readonly int WorldDataFormatVersion;

        /// <summary>
        /// The <see cref="WorldData"/> the deserialization occurs in and into
        /// </summary>
        public readonly WorldData WorldContext;

        /// <summary>
        /// Per-type binary format versions, looked up by GetBinaryFormatVersion.
        /// </summary>
        public readonly SerializedTypeInfo[] TypeMap;

        public bool bLogVersionUpdateInfo;

        /// <summary>
        /// When set, LogError and LogNote store messages for BulkLogSpooledMessages instead of
        /// logging them immediately.
        /// </summary>
        public bool SpoolMessages;
        private bool _massRead;

        public List<FormattedMessage> SpooledErrorMessages =
            new List<FormattedMessage>();

        public List<FormattedMessage> SpooledNotes =
            new List<FormattedMessage>();

        /// <summary>
        /// Seeded from the current clock ticks, so each context gets its own sequence.
        /// </summary>
        public global::SFastRandom Rng = new global::SFastRandom(DateTime.Now.Ticks);
        private Dictionary<object, object> _userdata = new Dictionary<object, object>();

        public Dictionary<Yuid, Entity> BufferedStoredObjects =
            new Dictionary<Yuid, Entity>();
        
        /// <summary>
        /// Run and then cleared by EndMassRead.
        /// </summary>
        List<Callback<ObjectReadContext>> _onMassReadEnd = new List<Callback<ObjectReadContext>>();

        /// <summary>
        /// construct a deserialization context
        /// </summary>
        /// <param name="flags">flags indicating how the deserialization occurs</param>
        /// <param name="target">world to deserialize into</param>
        /// <param name="worldDataVersion">format version of the <see cref="WorldData"/> to deserialize from</param>
        /// <param name="entityDataVersion"> format version of the <see cref="Entity"/> objects to deserialize from</param>
        public ObjectReadContext(ObjectSerializationFlags flags,
            WorldData target, int worldDataVersion = -1,
            int entityDataVersion = -1, SerializedTypeInfo[] typeMap = null) :
            base(flags)
        {
            // Negative versions mean the current ones: 21 for world data and 45 for entities. A
            // null type map falls back to the current runtime types.
            WorldContext = target;
            WorldDataFormatVersion = worldDataVersion < 0
                ? 21
                : worldDataVersion;

            FormatVersion = entityDataVersion < 0
                ? 45
                : entityDataVersion;

            TypeMap = typeMap ?? SerializedTypeInfo.CurrentRuntimeTypes;
        }

        public bool IsMassRead
        {
            get { return _massRead; }
        }

        /// <summary>
        /// A second begin without an end is only logged. There is no nesting count, so a single
        /// EndMassRead closes the bracket.
        /// </summary>
        public void BeginMassRead()
        {
            if (_massRead)
            {
                UnityEngine.Debug.LogError("double begin mass read");
            }
            _massRead = true;
        }

        /// <summary>
        /// Runs each end callback once and isolates its exceptions so one failure does not skip the
        /// rest, then drops callbacks and userdata. A mismatched end is logged and ignored.
        /// _massRead is reset at the end.
        /// </summary>
        public void EndMassRead()
        {
            if (!_massRead)
            {
                UnityEngine.Debug.LogError(
                    "EndMassRead without BeginMassRead");
                return;
            }
            // Count is re-read on each iteration, so callbacks registered by a running callback
            // also run in this pass.
            for (int i = 0; i < _onMassReadEnd.Count; i++)
            {
                try
                {
                    _onMassReadEnd[i].Invoke(this);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            _onMassReadEnd.Clear();
            _userdata.Clear();
            _massRead = false;
        }

        /// <summary>
        /// Does not check that a mass read is active; a callback added outside one waits until the
        /// next EndMassRead.
        /// </summary>
        public void RegisterMassReadEndCallback(Callback<ObjectReadContext> callback)
        {
            _onMassReadEnd.Add(callback);
        }

        /// <summary>
        /// Returns null for an unknown key. EndMassRead clears the userdata, so values last only
        /// for one mass read.
        /// </summary>
        public object GetUserdata(object key)
        {
            object res;
            _userdata.TryGetValue(key, out res);
            return res;
        }

        /// <summary>
        /// Overwrites any earlier value for the key and returns the value that was stored.
        /// </summary>
        public object SetUserdata(object key, object value)
        {
            _userdata[key] = value;
            return value;
        }

        public DataSource DB
        {
            get { return g.DB; }
        }

        /// <summary>
        /// Returns the <see cref="WorldData"/> being used in the render plane
        /// </summary>
        public WorldData SubobjectContext
        {
            get { return WorldContext; }
        }

        public bool RebaseTime
        {
            get { return IsSaveLoad; }
        }

        /// <summary>
        /// For real time, returns the world's current real seconds. For game time, returns the
        /// hours rounded down to a whole 24-hour day, so 50.5 hours gives 48.
        /// </summary>
        public float GetRebaseOffset(TimeUnit unit)
        {
            if (unit == TimeUnit.RealSeconds)
            {
                return WorldContext.RealTimeSeconds;
            }
            else
            {
                var md = WorldContext.GameTimeHours % 24.0f;
                return WorldContext.GameTimeHours - md;
            }
        }

        /// <summary>
        /// Linear search of TypeMap by exact type; a type that is absent yields 0.
        /// </summary>
        public int GetBinaryFormatVersion(Type type)
        {
            for (int i = 0; i < TypeMap.Length; i++)
            {
                if (TypeMap[i].Type == type)
                {
                    return TypeMap[i].BinaryFormatVersion;
                }
            }
            return 0;
        }

        public void LogError(string format, params object[] args)
        {
            if (SpoolMessages)
            {
                SpooledErrorMessages.Add(new FormattedMessage { Format = format, Parameters = args });
                return;
            }

            UnityEngine.Debug.LogErrorFormat(format, args);
        }
        /// <summary>
        /// When spooled, the exception itself becomes the single format argument and is later
        /// printed through its ToString. When logged directly, its message and stack trace are
        /// passed as one string.
        /// </summary>
        public void LogError(string format, Exception e)
        {
            if (SpoolMessages)
            {
                SpooledErrorMessages.Add(new FormattedMessage { Format = format, Parameters = new object[] { e } });
                return;
            }

            UnityEngine.Debug.LogErrorFormat(format, e.Message + "\n" + e.StackTrace);
        }
        public void LogNote(string format, params object[] args)
        {
            if (SpoolMessages)
            {
                SpooledNotes.Add(new FormattedMessage { Format = format, Parameters = args });
                return;
            }
            UnityEngine.Debug.LogFormat(format, args);
        }
        /// <summary>
        /// These overloads forward to LogNote only when bLogVersionUpdateInfo is set, so version
        /// messages follow the same spooling rule.
        /// </summary>
        public void LogVersionUpdateInfo(string format, params object[] args)
        {
            if (bLogVersionUpdateInfo)
            {
                LogNote(format, args);
            }
        }
        public void LogVersionUpdateInfo(string format, object arg1)
        {
            if (bLogVersionUpdateInfo)
            {
                LogNote(format, arg1);
            }
        }
        public void LogVersionUpdateInfo(string format, object arg1, object arg2)
        {
            if (bLogVersionUpdateInfo)
            {
                LogNote(format, arg1, arg2);
            }
        }


        /// <summary>
        /// Emits one error entry and one note entry, each holding every spooled message of its
        /// kind, and reuses a single StringBuilder. Clearing depends only on bClear, not on whether
        /// anything was logged.
        /// </summary>
        public void BulkLogSpooledMessages(bool bClear)
        {
            if (this.SpooledErrorMessages.Count > 0 || this.SpooledNotes.Count > 0)
            {
                StringBuilder messageBuilder = new StringBuilder();
                if (this.SpooledErrorMessages.Count > 0)
                {
                    string errors = ConcatMessages(this.SpooledErrorMessages, "Deserialization Errors ({0})", messageBuilder);
                    UnityEngine.Debug.LogError(errors);
                }

                if (this.SpooledNotes.Count > 0)
                {
                    string notes = ConcatMessages(this.SpooledNotes, "Deserialization Notes ({0})", messageBuilder);
                    UnityEngine.Debug.Log(notes);
                }
            }

            if (bClear)
            {
                this.SpooledErrorMessages.Clear();
                this.SpooledNotes.Clear();
            }
        }

        /// <summary>
        /// Empties the shared buffer, then writes the label with the message count, such as
        /// "Deserialization Notes (3)", followed by each formatted message and a blank line.
        /// </summary>
        private static String ConcatMessages(List<FormattedMessage> messages, string labelFormat, StringBuilder buffer)
        {
            buffer.Remove(0, buffer.Length);

            buffer.AppendFormat(labelFormat, messages.Count);
            buffer.AppendLine();
            for (int i = 0; i < messages.Count; i++)
            {
                buffer.AppendFormat(messages[i].Format, messages[i].Parameters);
                buffer.AppendLine();
                buffer.AppendLine();
            }

            return buffer.ToString();
        }

    }
    public sealed class ObjectWriteContext : ObjectSerializationContext
    {
        /// <summary>
        /// Type-to-code table used by GetTypeCodeOrThrow.
        /// </summary>
        Dictionary<Type, int> _typeToCode;
        /// <summary>
        /// create a serialization context
        /// </summary>
        /// <param name="flags">flags indicating how the serialization occurs</param>
        public ObjectWriteContext(ObjectSerializationFlags flags, Dictionary<Type, int> typeToCode = null) : base(flags)
        {
            // A null table falls back to the current runtime type codes.
            _typeToCode = typeToCode ?? SerializedTypeInfo.CurrentRuntimeTypes_TypeToCode;
        }

        /// <summary>
        /// Builds a fresh context with no flags on every access.
        /// </summary>
        public static ObjectWriteContext CurrentVersionDefault
        {
            get
            {
                return new ObjectWriteContext(ObjectSerializationFlags.None);
            }
        }

        /// <summary>
        /// Throws for a type missing from the table, naming the type, instead of returning a
        /// default code.
        /// </summary>
        public int GetTypeCodeOrThrow(Type type)
        {
            int code;
            if (_typeToCode.TryGetValue(type, out code))
            {
                return code;
            }
            throw new Exception(ylands.MiscExtensions.Fmt("Unrecognized type '{0}'",type.Name));
        }
    }
}
