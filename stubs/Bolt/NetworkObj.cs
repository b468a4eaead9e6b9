// Stand-in for Bolt.NetworkObj: a state, command or event, or one of their parts; the root owns
// the value storage and the list of parts, the parts read the root's.
using System.Collections.Generic;
using UdpKit;

namespace Bolt
{
    public abstract class NetworkObj
    {
        internal readonly NetworkObj_Meta Meta;
        internal NetworkObj Root;
        internal string Path;
        internal int OffsetObjects;
        internal int OffsetStorage;
        internal int OffsetProperties;
        NetworkStorage m_Storage;
        List<NetworkObj> m_Objects;

        protected NetworkObj(NetworkObj_Meta meta)
        {
            Meta = meta;
        }

        internal NetworkStorage Storage { get { return Root.m_Storage; } }
        internal List<NetworkObj> Objects { get { return Root.m_Objects; } }

        /// <summary>Makes this object a root: its storage, its parts, transform slots made.</summary>
        internal void InitRoot()
        {
            Root = this;
            Path = "";
            m_Storage = new NetworkStorage(Meta.CountStorage) { Root = this };
            m_Objects = new List<NetworkObj>(new NetworkObj[Meta.CountObjects]);
            m_Objects[0] = this;
            Meta.InitObject(this, new NetworkObj_Meta.Offsets(0, 0, 0));
            for (int i = 0; i < Meta.CountProperties; i++)
            {
                NetworkProperty p = Meta.Properties[i].Property;
                if (p is NetworkProperty_Transform)
                    m_Storage.Values[p.OffsetStorage].Transform = new NetworkTransform();
            }
        }

        internal void Init(string path, NetworkObj root, NetworkObj_Meta.Offsets offsets)
        {
            Path = path;
            Root = root;
            OffsetProperties = offsets.OffsetProperties;
            OffsetStorage = offsets.OffsetStorage;
            OffsetObjects = offsets.OffsetObjects;
            root.m_Objects[offsets.OffsetObjects] = this;
            Meta.InitObject(this, offsets);
        }

        internal virtual void OnPropertyChanged(int property) { }

        /// <summary>Writes every property's value of this root to the packet, then its parts' tokens.</summary>
        internal void WriteAll(UdpPacket packet)
        {
            for (int i = 0; i < Meta.CountProperties; i++)
            {
                NetworkProperty p = Meta.Properties[i].Property;
                p.Write(packet, ref m_Storage.Values[p.OffsetStorage]);
            }
            foreach (NetworkObj part in m_Objects)
            {
                NetworkCommand_Data data = part as NetworkCommand_Data;
                if (data != null)
                    Factory.WriteToken(packet, data.Token);
            }
        }

        /// <summary>Reads every property's value; each one that changed runs its callbacks.</summary>
        internal void ReadAll(UdpPacket packet)
        {
            for (int i = 0; i < Meta.CountProperties; i++)
            {
                NetworkProperty p = Meta.Properties[i].Property;
                UdpPacket before = new UdpPacket();
                p.Write(before, ref m_Storage.Values[p.OffsetStorage]);
                p.Read(packet, ref m_Storage.Values[p.OffsetStorage]);
                UdpPacket after = new UdpPacket();
                p.Write(after, ref m_Storage.Values[p.OffsetStorage]);
                if (!System.Linq.Enumerable.SequenceEqual(before.ToArray(), after.ToArray()))
                    m_Storage.PropertyChanged(i);
            }
            foreach (NetworkObj part in m_Objects)
            {
                NetworkCommand_Data data = part as NetworkCommand_Data;
                if (data != null)
                    data.Token = Factory.ReadToken(packet);
            }
        }
    }

    public interface INetworkCommandData
    {
        IProtocolToken Token { get; set; }
    }

    public abstract class NetworkCommand_Data : NetworkObj, INetworkCommandData
    {
        protected NetworkCommand_Data(NetworkObj_Meta meta) : base(meta) { }

        public IProtocolToken Token { get; set; }

        /// <summary>The command that this input or result belongs to.</summary>
        internal Command RootCommand { get { return (Command)Root; } }
    }
}
