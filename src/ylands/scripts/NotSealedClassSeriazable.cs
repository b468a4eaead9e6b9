/*
 * Generic base that writes an object together with its assembly-qualified type name and recreates
 * it from that name, so a field typed as an abstract base can hold any subclass. Deserialize
 * returns null when the name cannot be resolved, when the type is not a T, or when the subclass
 * rejects its data, so callers must handle null. Clone does a full write and read round trip at
 * the current scenario scripts version. It opens a deserialization session on the given scripts
 * when none is active.
 */
using System;
using ylands.scripts;
using ylands.persistence;
using UnityEngine;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ylands.scripts {
    /// <summary>
    /// Base class for all our user serializable objects, which are sealed
    /// normally in C# but this case a baseclass is needed for all our trigger-parameter-objects.
    /// we don't want to force everyone to inherit from baseclass because of memory constraints.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class NotSealedClassSeriazable<T> : IDeepCopyable
    where T : NotSealedClassSeriazable<T> {
        protected NotSealedClassSeriazable() : base() {
        }

        abstract protected void DoSerialize(BinarySerializer bs);
        abstract protected bool DoDeserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css);

        public void Serialize(BinarySerializer bs) {
            bs.Write(this.GetType().AssemblyQualifiedName);
            this.DoSerialize(bs);
        }

        public static T Deserialize(BinaryDeserializer bd, int version, IAssignMeLaterScripts css) {
            string className = bd.ReadString();
            // A name that does not resolve gets one retry after TryTranslateObsoleteName, which
            // replaces every Interier in it with Interior.
            var objectType = Type.GetType(className);
            if (objectType == null) {
                className = TryTranslateObsoleteName(className);
                objectType = Type.GetType(className);
                if (objectType == null) {
                    return null;
                }
            }
            if (!typeof(T).IsAssignableFrom(objectType)) {
                return null;
            }

            // Activator needs a public parameterless constructor on the concrete type.
            var result = (T)Activator.CreateInstance(objectType);
            if (!result.DoDeserialize(bd, version, css)) {
                return null;
            }
            return result;
        }
        static string TryTranslateObsoleteName(string objectName) {
            if (objectName.Contains("Interier")) {
                return objectName.Replace("Interier", "Interior");
            }
            return objectName;
        }

        public T Clone(CommonScenarioScripts css) {
            bool hasTocall = false;
            // Only the call that opened the session closes it, so clones made during a
            // deserialization already in progress share that outer session.
            if (!css.IsDeserializationInProgress()) {
                hasTocall = true;
                css.InitDeserialization();
            }
            var bs = new BinarySerializer();
            Serialize(bs);

            BinaryDeserializer bd = new BinaryDeserializer(bs.Bytes, 0);
            const int version = EditScenarioScripts.CURRENT_SCENARIO_SCRIPTS_VERSION;
            T result = Deserialize(bd, version, css);

            if (hasTocall) {
                css.FinalizeDeserialization();
            }
            return result;
        }

        public object DeepClone() {
            return this.Clone(g.CurrentScripts);
        }
    }
}
