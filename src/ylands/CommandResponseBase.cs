/*
 * Base for master-to-client replies to control commands. Create copies the command's id and
 * issuing connection, and Filter sends the reply to that connection only. Only the packed id goes
 * over the wire, plus a result code in the three-argument form. On the client,
 * PairWithSourceCommand matches the reply with the locally queued command of the same stream and
 * sequence, treating every earlier queued command as lost, before listeners are notified.
 */
using System;
using Bolt;
using UnityEngine;
using ylands.mp;
using ylands.persistence;

namespace ylands
{
    public abstract class CommandResponseBase<T, C> : WorldUpdate
        where T : CommandResponseBase<T, C>, new()
        where C : IControlCommand
    {
        public C Command { get; private set; }
        private ControlCommandId _commandId;
        private ServerToClientConnection _target;

        protected override void DoSerialize(BinarySerializer s)
        {
            s.Write(_commandId.Packed);
        }

        protected override void DoDeserialize(BinaryDeserializer s)
        {
            _commandId.Packed = s.ReadUShort();
        }

        protected static T Create(C command)
        {
            T t = new T();

            t._commandId = command.Id;
            t._target = command.IssuingConnection;

            return t;
        }
        
        public override bool Filter(ServerToClientConnection connection)
        {
            return connection == _target;
        }

        public override void NotifyLocalListeners(ClientGameState state)
        {
            if (PairWithSourceCommand(g.LocalState))
            {
                base.NotifyLocalListeners(state);
            }
        }

        /// <summary>
        /// Dequeues commands from the id's stream until the sequence matches. Each one skipped is
        /// reported and gets OnCommandLost, whose exceptions are logged so the loop keeps draining.
        /// Once paired, Command is cached and later calls return at once.
        /// </summary>
        protected bool PairWithSourceCommand(ClientGameState localState)
        {
            if (Command != null)
            {
                return true;
            }

            while (true)
            {
                var lostCommand = localState.DequeueSequencedCommand(_commandId.Stream);
                if (lostCommand.Sequence == _commandId.Sequence)
                {
                    Command = (C)lostCommand;
                    return true;
                }

                var lostType = lostCommand.GetType().Name;

                // This is a circular distance. More than 511 apart is logged as an error, and
                // closer ones as a warning.
                var gap = ControlCommandId.GetSequenceDistance(_commandId.Sequence, lostCommand.Id.Sequence);
                if (gap > 511)
                {
                    // Strips the namespace from the type name for the message, e.g.
                    // ylands.CmdAnswerQuestion+Response becomes CmdAnswerQuestion+Response.
                    string self = GetType().FullName;
                    string name = GetType().Namespace;
                    if (name != null)
                        self = self.Substring(name.Length + 1);

                    Debug.LogErrorFormat("Large distance {4} on lost command local={0}{1} x response={2}{3}", lostType, lostCommand.Id, self, _commandId, gap);
                }
                else
                {
                    Debug.LogWarningFormat("Lost command command {0}{1}", lostType, lostCommand.Id);
                }

                try
                {
                    lostCommand.OnCommandLost();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    public abstract class CommandResponseBase<T, C, R> : CommandResponseBase<T, C>
        where T : CommandResponseBase<T, C, R>, new()
        where C : IControlCommand
        where R : struct
    {
        public R Result { get; protected set; }

        protected override void DoSerialize(BinarySerializer s)
        {
            base.DoSerialize(s);
            // The result travels as a 16-bit short. R must be an enum whose underlying type is
            // int, since the boxed value is unboxed as int both ways.
            s.Write((short)(int)(object)Result);
        }

        protected override void DoDeserialize(BinaryDeserializer s)
        {
            base.DoDeserialize(s);
            Result = (R)(object)(int)s.ReadShort();
        }

        public static void Fire(C command, R result)
        {
            T nue = Create(command);
            nue.Result = result;
            Dispatch(nue);
        }
    }
}
