/*
 * Describes a sound as a clip set, a loudness level and a sound type, and adds an editor attribute
 * for fields of this type. The custom XML codec stores all three as one "path|strength|type"
 * string.
 */
using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{        
    public class AudioReferenceEditorAttribute : EditorBindingAttribute
    {
        public bool EditType;

        public bool Optional;
    }

    public struct AudioReference : IEquatable<AudioReference>
    {
        #region public members

        public enum AudioStrenghtType : ushort
        {
            Ignored = 0,
            Silent = 1,
            Normal = 2,
            Loud = 3,
            VeryLoud = 4,
        }

        public string Path { get { return _clips.Path; } }

        public AudioStrenghtType AudioStrength { get { return _strength; } }

        public ESoundType SoundType { get { return _type; } }

        public AudioClip RandomClip
        {
            get
            {
                var clips = Clips;
                // Returns null for a missing or empty clip array. Otherwise it returns a uniformly
                // chosen clip, since the integer Random.Range excludes its upper bound, giving
                // indices 0 to Length - 1.
                return ((clips == null) || (clips.Length == 0)) ? null : clips[UnityEngine.Random.Range(0, clips.Length)];
            }
        }

        public AudioClip[] Clips
        {
            get
            {
                return _clips.Clips;
            }
        }

        public bool Equals(AudioReference other)
        {
            // _type takes no part in equality or in the hash, so two references that differ only
            // in sound type count as equal.
            return _clips.Equals(other._clips) && _strength == other._strength;
        }

        public override int GetHashCode()
        {
            return Path != null ? (Path.GetHashCode() ^ _strength.GetHashCode()) : _strength.GetHashCode();
        }

        public bool IsValid { get { return _clips.IsValid; } }
        #endregion

        public AudioClipSetReference _clips;
        public AudioStrenghtType _strength;
        public ESoundType _type;

        #region private members

        private static ylands.persistence.XmlSerializer XmlSerializeStatic;
        private static ylands.persistence.XmlDeserializer XmlDeserializeStatic;

        #endregion
        #region XmlCode

        static XmlCodec GetCustomXmlCodec()
        {
            var xc = new XmlCodec();
            xc.Writer = (obj, writer) =>
             {
                 var ac = (AudioReference)obj;

                 writer.WriteString(ac.Path ?? string.Empty);
                 writer.WriteString("|");
                 // Strength is written as its number, so a Loud sound with path P and the default
                 // type becomes "P|3|".
                 writer.WriteString(((ushort)ac.AudioStrength).ToString());
                 writer.WriteString("|");
                 // GeneralSFX is left as an empty third part. The reader maps an empty or absent
                 // part back to GeneralSFX.
                 if(ac._type != ESoundType.GeneralSFX)
                 {
                     writer.WriteString(ac._type.ToString());
                 }
             };

            xc.Reader = (reader, context) =>
             {
                 string s = reader.ReadContentAsString();
                 var splitted = s.Split('|');

                 ESoundType type = ESoundType.GeneralSFX;
                 // The path is registered with the database's clip set store with persist set to
                 // false. An empty path string is passed through as it is.
                 AudioClipSetReference clips = context.DB.AudioClipSetDb.AddClipSetPath(splitted[0], persist: false);
                 AudioStrenghtType strength = AudioStrenghtType.Ignored;
                 // A string with only a path keeps strength Ignored. int.Parse throws on text that
                 // is not a number.
                 if (splitted.Length > 1) //backward compatibility 2018-03-21
                 {
                     strength = (AudioStrenghtType)(ushort)int.Parse(splitted[1]);
                 }
                 //backward compatibility 2018-08-01
                 if (splitted.Length > 2 && !string.IsNullOrEmpty(splitted[2]))
                 {
                     // Enum.Parse throws on a name that is not a member of ESoundType.
                     type = (ESoundType)Enum.Parse(typeof(ESoundType), splitted[2]);
                 }

                 return new AudioReference { _clips = clips, _strength = strength, _type = type };
             };
            return xc;
        }                    
        #endregion
    }
}
