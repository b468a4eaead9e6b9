using System;
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [DataVersion(0)]
    public sealed class ArtKit : DataDefinition
    {
        /// <summary>
        /// Use to play when something started, another fx played for 
        /// whole duration of "thing" and then another fx played at end... like particles + sound
        /// 
        /// For example: when an entity attacks some block.
        /// Start -> when attack, End -> an entity and effect is destroyed, Fx -> hit something
        /// 
        /// But you can also use it for the need of shooting a projectile (halves are spawned at Start and End position)
        /// and another fx runs constantly on a trail between them.
        /// </summary>

        /// <summary>
        /// Fx
        /// </summary>
        [AudioReferenceEditor(Optional = true, EditType = true)]
        public AudioReference AudioStart;
                
        /// <summary>
        /// Fx
        /// </summary>
        [AudioReferenceEditor(Optional = true, EditType = true)]
        public AudioReference AudioEffectPoint;

        /// <summary>
        /// Fx
        /// </summary>
        [AudioReferenceEditor(Optional = true, EditType = true)]
        public AudioReference AudioEnd;

        /// <summary>
        /// Fx
        /// </summary>
        [OptionalEditor]
        public PrefabReference ParticlesStart;

        /// <summary>
        /// Fx
        /// </summary>
        [OptionalEditor]
        public PrefabReference ParticlesEffectPoint;

        /// <summary>
        /// Fx
        /// </summary>
        [OptionalEditor]
        public PrefabReference ParticlesEnd;
                
        public const int RandomClipId = -1;
        /// <summary>
        /// The clip id -1 means a random clip; clipId 2 picks that clip, and sound is always played
        /// with the 0.25 value.
        /// </summary>
        public static void ParticlesAndSoundLocal(Vector3 position, AudioReference sound, PrefabReference particles, Entity instigator, int clipId = RandomClipId, Transform parent = null, float particleScale = 1.0f, MonoBehaviour host = null)
        {
            EffectUtility.ParticlesLocal(position, particles, parent, particleScale);
            EffectUtility.SoundLocal(position, sound, clipId, instigator, 0.25f);
        }

        public static void SoundLocal(AudioReference acr, Vector3 point, Entity source, int clipId = RandomClipId)
        {
            EffectUtility.SoundLocal(point, acr, clipId, source, 0.25f);
        }
        
        public static void ParticlesLocal(PrefabReference prt, Vector3 origin, MonoBehaviour host, Transform parent = null, float particleScale = 1.0f)
        {
            EffectUtility.ParticlesLocal(origin, prt, parent, particleScale);
        }   

        /// <summary>
        /// Only by-reference binding is supported; any other binding type throws.
        /// </summary>
        static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute)
            {
                return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.ART_KIT);
            }
            else
            {
                throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
            }
        }
        public sealed override DataDefinitionType Type
        {
            get { return DataDefinitionType.ART_KIT; }
        }
    }          
}
