// Stand-in for the middleware's factories (Bolt.IFactory and its kinds, Bolt.Factory): the
// generated metas register here, and states, commands, events and tokens are made from them.
using System;
using System.Collections.Generic;
using UdpKit;

namespace Bolt
{
    public interface IFactory
    {
        TypeId TypeId { get; }
        UniqueId TypeKey { get; }
        Type TypeObject { get; }
        object Create();
        void Return(object obj);
    }

    public interface ISerializerFactory : IFactory { }
    public interface ICommandFactory : IFactory { }
    public interface IEventFactory : IFactory { }

    public static class Factory
    {
        static readonly Dictionary<UniqueId, IFactory> s_ByKey = new Dictionary<UniqueId, IFactory>();
        static readonly Dictionary<Type, IFactory> s_ByType = new Dictionary<Type, IFactory>();
        static readonly Dictionary<TypeId, IFactory> s_ById = new Dictionary<TypeId, IFactory>();
        static readonly List<Type> s_TokenTypes = new List<Type>();

        public static void Register(IFactory factory)
        {
            s_ByKey[factory.TypeKey] = factory;
            s_ByType[factory.TypeObject] = factory;
            s_ById[factory.TypeId] = factory;
        }

        internal static void UnregisterAll()
        {
            s_ByKey.Clear();
            s_ByType.Clear();
            s_ById.Clear();
            s_TokenTypes.Clear();
        }

        internal static IFactory GetFactory(Type stateInterface)
        {
            IFactory factory;
            s_ByType.TryGetValue(stateInterface, out factory);
            return factory;
        }

        internal static IFactory GetFactory(TypeId id)
        {
            IFactory factory;
            s_ById.TryGetValue(id, out factory);
            return factory;
        }

        static object Create(UniqueId key)
        {
            IFactory factory;
            if (!s_ByKey.TryGetValue(key, out factory))
                throw new BoltException("No factory registered for type key {0}", key);
            return factory.Create();
        }

        public static Command NewCommand(UniqueId key) { return (Command)Create(key); }
        public static Event NewEvent(UniqueId key) { return (Event)Create(key); }
        internal static NetworkState NewState(IFactory factory) { return (NetworkState)factory.Create(); }

        public static void RegisterTokenClass(Type type)
        {
            if (s_TokenTypes.Count == byte.MaxValue)
                throw new BoltException("Can not register more than {0} token classes", byte.MaxValue);
            if (!s_TokenTypes.Contains(type))
                s_TokenTypes.Add(type);
        }

        internal static void WriteToken(UdpPacket packet, IProtocolToken token)
        {
            if (token == null)
            {
                packet.WriteByte(0);
                return;
            }
            int id = s_TokenTypes.IndexOf(token.GetType());
            if (id < 0)
                throw new BoltException("Token class {0} is not registered", token.GetType());
            packet.WriteByte((byte)(id + 1));
            token.Write(packet);
        }

        internal static IProtocolToken ReadToken(UdpPacket packet)
        {
            int id = packet.ReadByte();
            if (id == 0)
                return null;
            IProtocolToken token = (IProtocolToken)Activator.CreateInstance(s_TokenTypes[id - 1], true);
            token.Read(packet);
            return token;
        }
    }
}
