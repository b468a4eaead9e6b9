/*
 * Plays particle and sound effects at a point and can replicate them to clients.
 * PlayAndReplicateEffect plays the effect on the sending side and then sends an unreliable global
 * event. Write and Read encode the position, a prefab id followed by a scale only when the id is
 * nonzero, and the audio packed into one int, where 0 means none. Execute replays the effect on
 * each receiving client.
 */
using TerrainEngine;
using UdpKit;
using UnityEngine;

namespace ylands
{
    public class EffectUtility
    {
        /// <summary>
        /// Passing this asks SpawnAudioEffectLocal to pick a clip at random; the chosen index is
        /// written back through its ref parameter.
        /// </summary>
        public const int RandomClipId = -1;

        /// <summary>
        /// The local play stores the chosen clip index in effect.AudioClipId before the event is
        /// built, so clients hear the same clip as the sender. On a dedicated server no clip is
        /// chosen, so a random request stays random and each client picks its own. The particle
        /// parent is not sent, so clients play the particles unparented.
        /// </summary>
        public static void PlayAndReplicateEffect(EffectData effect)
        {
            if (effect.ParticlePrefab.IsValid)
            {
                SpawnParticleEffectLocal(effect.Position, effect.ParticlePrefab, effect.ParticleParent,
                    effect.ParticleScale);
            }
            if (effect.Audio.IsValid)
            {
                // World sound simulation runs even on a dedicated server, because only
                // SpawnAudioEffectLocal checks for one.
                g.World.SimulateSound(effect.Position, effect.Audio.AudioStrength, effect.AudioSource);
                SpawnAudioEffectLocal(effect.Position, effect.Audio, ref effect.AudioClipId, effect.AudioSource);
            }
            var evt = new EvtPlayEffect
            {
                Effect = effect
            };
            evt.Send(Bolt.GlobalTargets.OnlyClients);
        }

        /// <summary>
        ///     Plays particle effect at given point.
        /// </summary>
        public static void ParticlesLocal(Vector3 position, PrefabReference particleEffectGo,
            Transform transformParent = null, float particleScale = 1f)
        {
            if (particleEffectGo.IsValid)
            {
                SpawnParticleEffectLocal(position, particleEffectGo, transformParent, particleScale);
            }
        }

        /// <summary>
        /// Plays at 0.25 volume unless told otherwise, while the replicated path plays at 1.
        /// </summary>
        public static void SoundLocal(Vector3 point, AudioReference audio, int clipId = RandomClipId, 
                                        Entity source = null, float volume = 0.25f)
        {
            if (audio.IsValid)
            {
                SpawnAudioEffectLocal(point, audio, ref clipId, source, volume);
            }
        }

        private static void SpawnParticleEffectLocal(Vector3 position, PrefabReference particleEffectGo,
            Transform transformParent, float particleScale)
        {
            CSingleton<ParticleEffectManager>.Instance.Play(particleEffectGo, position, transformParent,
                particleScale);
        }

        private static void SpawnAudioEffectLocal(Vector3 position, AudioReference audio, ref int clipId, 
                                                    Entity source, float volume = 1)
        {
            if (g.IsDedicatedServer)
            {
                return;
            }
            var clips = audio.Clips;
            // With no clips nothing plays, and clipId keeps its value.
            if (clips != null && clips.Length > 0)
            {
                if (clipId == RandomClipId)
                {
                    clipId = Random.Range(0, clips.Length);
                }
                else
                {
                    // Indices out of range are clamped: with 3 clips, 7 becomes 2 and -5 becomes
                    // 0.
                    clipId = Mathf.Clamp(clipId, 0, clips.Length - 1);
                }
                var audioClip = clips[clipId];
                CSingleton<CAudioManager>.Instance.PlaySound(audioClip, position, audio.SoundType, volume);
            }
        }

        /// <summary>
        /// Bit layout from the low end: 16 bits of clip set id, 8 bits of clip index, 4 bits of
        /// strength and 4 bits of sound type. For example, id 5, clip 2, strength 1 and type 3 pack
        /// to 0x31020005.
        /// </summary>
        private static int PackAudio(AudioReference reference, int clipId)
        {
            const int SHORT_MASK = 0xffff;
            // Only the low 16 bits of the id and the low 8 bits of the clip index survive; strength
            // and type are not masked, so a value above 15 spills into higher bits.
            int idInt16 = (short) reference._clips._id & SHORT_MASK;
            int clipIdByte = clipId & 0xff;
            int volumeIntUpper = (ushort) reference._strength;
            int soundTypeIntUpper = (int) reference.SoundType;
            return idInt16
                   | (clipIdByte << 16)
                   | (volumeIntUpper << 24)
                   | (soundTypeIntUpper << 28);
        }

        private static void UnpackAudio(int packedAudio, out AudioReference reference, out int clipId)
        {
            const int SHORT_MASK = 0xffff;
            const int BYTE_MASK = 0xff;
            const int HALFSHORT_MASK = 0xf;
            int idInt16 = packedAudio & SHORT_MASK;
            clipId = (packedAudio >> 16) & BYTE_MASK;
            // A random clip (-1) arrives as 255 and stays random.
            if (clipId == BYTE_MASK)
                clipId = RandomClipId;
            int volumeIntHalfShort = (packedAudio >> 24) & HALFSHORT_MASK;
            // The mask removes the sign bits that the arithmetic right shift copies in when the
            // type sets the top bit.
            int wantedSoundInt = (packedAudio >> 28) & HALFSHORT_MASK;
            reference = new AudioReference
            {
                _clips = new AudioClipSetReference(g.DB.AudioClipSetDb, idInt16),
                _strength = (AudioReference.AudioStrenghtType) ((ushort) volumeIntHalfShort),
                _type = (ESoundType) wantedSoundInt
            };
        }

        private class EvtPlayEffect : GlobalUnreliableEvent
        {
            public EffectData Effect;

            /// <summary>
            /// Fields must be read in exactly the order Write wrote them. The scale float is
            /// present only when the prefab id is nonzero, and a zero audio int leaves Effect.Audio
            /// untouched.
            /// </summary>
            public override void Read(UdpPacket packet)
            {
                Effect.Position = BoltUtils.ReadVector3(packet);
                int particlePrefabId = packet.ReadInt();
                if (particlePrefabId != 0)
                {
                    Effect.ParticlePrefab = new PrefabReference(g.DB.PrefabDb, particlePrefabId);
                    Effect.ParticleScale = packet.ReadFloat();
                }
                int packedAudio = packet.ReadInt();
                if (packedAudio != 0)
                {
                    EffectUtility.UnpackAudio(packedAudio, out Effect.Audio, out Effect.AudioClipId);
                }
            }

            public override void Write(UdpPacket packet)
            {
                BoltUtils.WriteVector3(packet, Effect.Position);
                // A zero id marks "no particles" and is sent without a scale, which is why Read
                // reads the float only for nonzero ids.
                if (Effect.ParticlePrefab.IsValid)
                {
                    packet.WriteInt(Effect.ParticlePrefab._id);
                    packet.WriteFloat(Effect.ParticleScale);
                }
                else
                {
                    packet.WriteInt(0);
                }
                if (Effect.Audio.IsValid)
                {
                    packet.WriteInt(EffectUtility.PackAudio(Effect.Audio, Effect.AudioClipId));
                }
                else
                {
                    packet.WriteInt(0);
                }
            }

            /// <summary>
            /// Runs on receiving clients with no parent and full volume; UnpackAudio has already
            /// turned a clip index of 255 back into a random pick.
            /// </summary>
            public override void Execute(WorldData world)
            {
                if (Effect.ParticlePrefab.IsValid)
                {
                    EffectUtility.SpawnParticleEffectLocal(Effect.Position, Effect.ParticlePrefab, null, Effect.ParticleScale);
                }
                if (Effect.Audio.IsValid)
                {
                    EffectUtility.SpawnAudioEffectLocal(Effect.Position, Effect.Audio, ref Effect.AudioClipId, null);
                }
            }
        }
    }
}
