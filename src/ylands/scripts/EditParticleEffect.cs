using ylands.persistence;

namespace ylands.scripts
{
    /// <summary>
    /// A particle effect placed by a scenario: which effect (none when null) and its scale.
    /// </summary>
    public sealed class EditParticleEffect
    {
        [Script(Name = "Particle")]
        [NullReferenceAllowed]
        public ParticleEffect Particle;

        [Script(Name = "Scale")]
        public float Scale = 1f;

        /// <summary>
        /// The effect is stored by its id; no effect is stored as the null id.
        /// </summary>
        public void Serialize(BinarySerializer bs)
        {
            bs.Write((int)(Particle == null ? AssetID.INVALID : Particle.ID));
            bs.Write(Scale);
        }

        public static EditParticleEffect Deserialize(BinaryDeserializer bd)
        {
            return new EditParticleEffect
            {
                Particle = g.DB.GetParticleEffect(new AssetID(bd.ReadInt())),
                Scale = bd.ReadFloat()
            };
        }
    }
}
