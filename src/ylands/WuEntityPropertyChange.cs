/*
 * Create snapshots the entity's dirty mask and reads one property value per set bit. Serialization
 * sends the mask and then the floats. On a client, a per-property handler, when one exists, takes
 * the value instead of a direct write into _properties. Modules, entity events and local listeners
 * are told only after every value is in place.
 */
using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// The entity properties that changed since the last dispatch: bit n of Properties is
    /// property n, with the new values in bit order. A client writes them through the entity's
    /// change handlers, then tells the modules and the entity's event handlers.
    /// </summary>
    public class WuEntityPropertyChange : EntityScopedWorldUpdateBase
    {
        public ulong Properties { get; private set; }
        public float[] Values { get; private set; }

        public static WuEntityPropertyChange Create(Entity entity)
        {
            // Example: dirty = 0b1010 gives a two-element array holding property 1 and then
            // property 3.
            ulong dirty = entity._dirtyProperties;
            var values = new float[CountBits(dirty)];
            int n = 0;
            for (int i = 0; i < 64; i++)
            {
                if ((dirty & (1UL << i)) != 0)
                    values[n++] = entity._GetProperty(i);
            }

            return new WuEntityPropertyChange
            {
                _entityId = entity.Uid,
                Properties = dirty,
                Values = values
            };
        }

        public bool HasPropertyChanged(int property)
        {
            return (Properties & (1UL << property)) != 0;
        }

        /// <summary>
        /// A missing entity drops the update silently. The counter n advances only on set bits, so
        /// Values.Length has to equal the number of set bits in Properties.
        /// </summary>
        public override bool UpdateClientState(ClientGameState state)
        {
            var entity = g.World.GetEntity(_entityId);
            if (entity == null)
                return false;

            var handlers = entity.ClientPropertyChangeHandlers;
            int n = 0;
            for (int i = 0; i < 64; i++)
            {
                if ((Properties & (1UL << i)) == 0)
                    continue;

                float value = Values[n++];
                if (handlers != null && handlers[i] != null)
                    handlers[i](entity, i, value);
                else
                    entity._properties[i] = value;
            }

            // These run once after all values are written, so each handler sees the whole new
            // state.
            entity.InvokeModulePropertyChangeHandlers(this);
            entity.HandleEvent(EntityEvent.PROPERTY_CHANGED, this);
            NotifyLocalListeners(state);
            return false;
        }

        protected override void DoSerialize(BinarySerializer s)
        {
            base.DoSerialize(s);
            s.Write(Properties);
            for (int i = 0; i < Values.Length; i++)
                s.Write(Values[i]);
        }

        /// <summary>
        /// The array length is not sent; it is rebuilt from the mask, which is why DoSerialize
        /// writes exactly one float per set bit.
        /// </summary>
        protected override void DoDeserialize(BinaryDeserializer d)
        {
            base.DoDeserialize(d);
            Properties = d.ReadULong();
            Values = new float[CountBits(Properties)];
            for (int i = 0; i < Values.Length; i++)
                Values[i] = d.ReadFloat();
        }

        /// <summary>
        /// Each pass clears the lowest set bit (mask &amp; (mask - 1)), so the loop runs once per
        /// set bit: 0b1011 becomes 0b1010, then 0b1000, then 0, giving 3.
        /// </summary>
        static int CountBits(ulong mask)
        {
            int count = 0;
            for (; mask != 0; mask &= mask - 1)
                count++;
            return count;
        }
    }
}
