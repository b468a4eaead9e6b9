/*
 * A duration paired with a unit, real seconds or in-game hours. It is written as a float and then
 * a one-byte kind, and read back in the same order.
 */
using System;

namespace ylands.scripts
{
    public sealed class EditTime
    {
        public enum Kind : int
        {
            [global::ylands.Script(Name = "Real time seconds")]
            RealTimeSeconds = 0,
            
            [global::ylands.Script(Name = "In game hours")] 
            GameHours       = 1
        }

        [global::ylands.Script(Name = "Duration")]
        public float duration;

        [global::ylands.Script(Name = "Type")] 
        public Kind kind;

        public void Serialize(global::ylands.persistence.BinarySerializer bs)
        {
            bs.Write( duration );
            // The kind is stored as one byte, so its values must fit in 0-255.
            bs.Write( (byte) kind );
        }

        public static EditTime Deserialize( global::ylands.persistence.BinaryDeserializer bd, int version, IAssignMeLaterScripts css)
        {
            return new EditTime
            {
                duration = bd.ReadFloat(),
                kind = (Kind) bd.ReadByte()
            };
        }
    }
}
