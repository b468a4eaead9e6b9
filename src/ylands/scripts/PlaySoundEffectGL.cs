/*
 * Play-time sound effect object with no runtime state: nothing is written after the edit object,
 * so the stored length is zero.
 */
using ylands.scripts;
using ylands.persistence;

namespace ylands.scripts
{
    public class PlaySoundEffectGL: PlayGameLogicObject
    {
        protected override void DoSerialize(BinarySerializer bs)
        {
     
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
        {

            return true;
        }

        public override void ResetToDefaultValues()
        {
            
        }
    }
}
