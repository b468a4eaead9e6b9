using ylands.persistence;

namespace ylands.scripts
{
    /// <summary>
    /// A sound placed by a scenario: which sound effect (none when null) and which of its clips,
    /// "&lt;any&gt;" for a random one.
    /// </summary>
    public sealed class EditSoundEffect
    {
        [Script(Name = "Sound")]
        [NullReferenceAllowed]
        public SoundEffect Sound;

        [Script(Name = "Clip")]
        public string ClipName = "<any>";

        /// <summary>
        /// The sound is stored by its id; no sound is stored as the null id.
        /// </summary>
        public void Serialize(BinarySerializer bs)
        {
            bs.Write((int)(Sound == null ? AssetID.INVALID : Sound.ID));
            bs.Write(ClipName);
        }

        public static EditSoundEffect Deserialize(BinaryDeserializer bd)
        {
            return new EditSoundEffect
            {
                Sound = g.DB.GetSoundEffect(new AssetID(bd.ReadInt())),
                ClipName = bd.ReadString()
            };
        }
    }
}
