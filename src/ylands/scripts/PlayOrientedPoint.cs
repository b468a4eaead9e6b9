/*
 * Play-time object with no runtime state: it writes no subclass data, so its base record stores
 * length zero, and reading always succeeds.
 */
using ylands.scripts;
using ylands.persistence;

namespace ylands.scripts
{
    public class PlayOrientedPoint: PlayGameLogicObject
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
