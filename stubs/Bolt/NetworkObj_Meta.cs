// Stand-in for the middleware's metas (Bolt.NetworkObj_Meta and the state, command and event
// kinds): the layout that the generated metas fill in, property by property.
using System;

namespace Bolt
{
    public abstract class NetworkObj_Meta
    {
        public struct Offsets
        {
            public int OffsetProperties;
            public int OffsetStorage;
            public int OffsetObjects;

            public Offsets(int properties, int storage, int objects)
            {
                OffsetProperties = properties;
                OffsetStorage = storage;
                OffsetObjects = objects;
            }
        }

        internal TypeId TypeId;
        internal int CountStorage;
        internal int CountObjects;
        internal int CountProperties;
        internal NetworkPropertyInfo[] Properties;

        internal virtual void InitMeta()
        {
            if (Properties == null)
                Properties = new NetworkPropertyInfo[CountProperties];
        }

        internal abstract void InitObject(NetworkObj obj, Offsets offsets);

        internal void AddProperty(int propertyIndex, int objectIndex, NetworkProperty property, int arrayIndex)
        {
            Properties[propertyIndex] = new NetworkPropertyInfo
            {
                Property = property,
                OffsetObjects = objectIndex,
                Path = property.PropertyName,
                ArrayIndex = arrayIndex,
            };
        }

        internal void CopyProperties(int propertyOffset, int objectIndex, NetworkObj_Meta from, string path, int arrayIndex)
        {
            for (int i = 0; i < from.CountProperties; i++)
            {
                NetworkPropertyInfo info = from.Properties[i];
                info.OffsetObjects += objectIndex;
                info.Path = path + "." + info.Path;
                info.ArrayIndex = arrayIndex;
                Properties[propertyOffset + i] = info;
            }
        }
    }

    public abstract class NetworkState_Meta : NetworkObj_Meta
    {
        internal int PropertyIdBits;
        internal int PacketMaxBits;
        internal int PacketMaxProperties;
        internal int PacketMaxPropertiesBits;
        internal PropertyVectorCompressionSettings InstantiationPositionCompression;
        internal PropertyQuaternionCompression InstantiationRotationCompression;
    }

    public abstract class Command_Meta : NetworkObj_Meta
    {
        internal int SmoothFrames;
        internal bool CompressZeroValues;
    }

    public abstract class Event_Meta : NetworkObj_Meta
    {
    }
}
