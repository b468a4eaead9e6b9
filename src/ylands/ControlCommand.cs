/*
 * Defines control commands that a client issues and the master executes, along with their 16-bit
 * ids. An id packs a 4-bit stream index above a 12-bit sequence that wraps, which lets responses
 * be paired with queued commands. Commands are written to and read from UDP packets in a fixed
 * order and queued locally through the player controller. ToString builds a text form from public
 * properties through a function compiled once per type and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bolt;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public struct ControlCommandId
    {
        public const int kSequenceBits = 12;
        public const int kStreamIndexBits = 16 - kSequenceBits;

        public const int kMaxSequence = (1 << kSequenceBits) - 1;
        public const int kMaxStreamIndex = (1 << kStreamIndexBits) - 1;

        public ushort Packed;

        public ControlCommandId(int stream, int sequence)
        {
            // Example: stream 3 with sequence 5 gives 3 << 12 | 5 = 12293. Sequence masks the low
            // 12 bits (max 4095), and Stream shifts them off.
            Packed = (ushort)((stream << kSequenceBits) | sequence);
        }

        public int Sequence
        {
            get { return Packed & kMaxSequence; }
        }

        public int Stream
        {
            get { return Packed >> kSequenceBits; }
        }

        public bool IsValid
        {
            // Stream 0 marks an id that was never assigned.
            get { return Stream != 0; }
        }

        public static ControlCommandId GetNextId(ControlCommandId id)
        {
            int stream = id.Stream;
            // Wraps within the same stream, so sequence 4095 is followed by 0.
            int sequence = (id.Sequence + 1) & ControlCommandId.kMaxSequence;
            return new ControlCommandId(stream, sequence);
        }

        public static int GetSequenceDistance(int sa, int sb)
        {
            // Shortest way around the 4096-step ring. For example, sa=2 and sb=4094 give x=4 and
            // y=4092, so the distance is 4.
            int x = (sa - sb + (1 << kSequenceBits)) & kMaxSequence;
            int y = (sb - sa + (1 << kSequenceBits)) & kMaxSequence;
            return x < y ? x : y;
        }

        public override string ToString()
        {
            return string.Format("(stream={0}, sequence={1})", Stream, Sequence);
        }
    }

    public abstract class IControlCommand : IProtocolToken
    {
        public ylands.mp.ServerToClientConnection IssuingConnection;
        public Player Issuer;
        public MovementInstructions MovementInput;
        public ControlCommandId Id;
        public int FrameOfIssue;
        public bool IsFirstExecution;

        public virtual void PredictClient(Player player)
        {
        }

        public virtual void ExecuteMaster(Player player)
        {
        }

        public virtual void OnBeforeLocalProcessing()
        {
        }

        public virtual void OnAfterLocalProcessing()
        {
        }

        protected static string ComposeExecutionErrorReport(IControlCommand self, Exception cause)
        {
            return "error executing '{0}': {1}\n{2}".Fmt(self, cause.Message, cause.StackTrace);
        }

        public virtual void OnCommandLost()
        {
        }

        public ushort Sequence
        {
            get { return (ushort)Id.Sequence; }
        }

        public virtual bool IsSequenced
        {
            get { return true; }
        }

        public virtual bool ExecuteAlways
        {
            get { return false; }
        }

        protected static void EnqueueLocal(IControlCommand cmd)
        {
            PlayerController.SetCurrentLocalCommand(cmd);
        }

        /// <summary>
        /// Subclasses call base first and then append their own fields, and Read must consume them
        /// in the same order.
        /// </summary>
        public virtual void Write(UdpKit.UdpPacket packet)
        {
            packet.WriteUShort(Id.Packed);
            MovementInput.Write(packet);
        }

        public virtual void Read(UdpKit.UdpPacket packet)
        {
            Id.Packed = packet.ReadUShort();
            MovementInput = MovementInstructions.Read(packet);
        }

        public override string ToString()
        {
            return SerializeToString(this);
        }

        private static Dictionary<Type, Func<IControlCommand, string>> _methodCache = new Dictionary<Type, Func<IControlCommand, string>>();
        public static string SerializeToString(IControlCommand cmd)
        {
            Func<IControlCommand, string> serialize;

            Type type = cmd.GetType();
            if (!_methodCache.TryGetValue(type, out serialize))
            {
                // Built once per concrete type: public instance properties that have a setter are
                // paired with their name lowercased at the first letter, then compiled and cached.
                // Public fields are not included.
                var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance);

                var filtered = members.Where(x => x is PropertyInfo && ((PropertyInfo)x).CanWrite);
                var mapped = filtered.Select(x => Tuple.Create(x, x.Name.SetCharacterAt(0, char.ToLower(x.Name[0]))));
                serialize = type.CompileToStringImplementationSlow<IControlCommand>(mapped);
                _methodCache[type] = serialize;
            }
            return serialize(cmd);
        }
    }

    public abstract class ControlCommandBase<T> : IControlCommand
        where T : ControlCommandBase<T>, new()
    {
    }
}
