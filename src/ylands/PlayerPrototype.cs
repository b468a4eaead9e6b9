/*
 * Prototype for player entities: New creates a Player, the property count is fixed, and its XML
 * codec comes from the generic entity codec builder.
 */
using ylands.persistence;

namespace ylands
{
    public class PlayerPrototype : UnitPrototype
    {
        public PlayerPrototype() : base() { }

        public override Entity New() { return new Player(); }

        protected override int PropertyCount { get { return 47; } }

        private static XmlCodec GetCustomXmlCodec() {
            return EntityPrototype.BuildEntityXmlCodec(typeof(PlayerPrototype));
        }
    }
}
