/*
 * Holds shared binary serializer and deserializer instances for building and reading network
 * messages. It also reads a Bolt command's non-public Flags field by reflection for display.
 */
#region Using Statements
using System;
using System.Security.Cryptography;
using UdpKit;
using Bolt;
using System.Reflection;

#endregion

namespace ylands.mp
{
    public static class Utility
    {
        public static readonly persistence.BinaryDeserializer Deserializer = new persistence.BinaryDeserializer();

        public static readonly persistence.BinarySerializer Serializer = new persistence.BinarySerializer();

        private static bool _writingMessage = false;

        /// <summary>
        /// Returns the single shared serializer after clearing it and reserving header space. One
        /// message must therefore be finished with EndWriteMessage before another begins.
        /// </summary>
        public static persistence.BinarySerializer BeginWriteMessage()
        {
            Serializer.Reset();
            NetworkDataStream.ReservePacketHeader(Serializer);
            return Serializer;
        }

        public static byte[] EndWriteMessage(persistence.BinarySerializer bs)
        {
            return bs.Bytes;
        }

        /// <summary>
        /// Looked up once when the class initializes and reused on every call.
        /// </summary>
        private static FieldInfo _boltCommandFlagsField =
            typeof(Bolt.Command).GetField("Flags", BindingFlags.Instance | BindingFlags.NonPublic);

        public static string GetCommandFlagsString(Command cmd)
        {
            return _boltCommandFlagsField.GetValue(cmd).ToString();
        }
    }
}
