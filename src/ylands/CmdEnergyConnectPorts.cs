/*
 * Validates and requests a link between two energy network ports. Fire packs both ports into ids
 * and queues the command locally. On the executing side, ExecuteMaster resolves the ids against
 * g.World and runs CanConnect again on the live ports. It fires WuEnergyConnectPorts only when
 * that check returns OK. Every execution ends in exactly one Response carrying an RC code,
 * including when resolution fails or an exception is thrown, and Read and Write carry the two port
 * ids in the same order.
 */
using UnityEngine;
using UdpKit;

namespace ylands
{
    public class CmdEnergyConnectPorts : ControlCommandBase<CmdEnergyConnectPorts>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK = 0,
            INVALID_TARGET = 1,
            ALREADY_CONNECTED = 2,
            INVALID_PORT_PAIR = 3,
            SAME_NODE = 4,
            PORTS_TOO_FAR = 5,
            CREATES_CYCLE  = 6,
            DIFFERENT_STORAGES  = 7,
        }

        public class Response : CommandResponseBase<Response, CmdEnergyConnectPorts, RC>
        {
        }

        /// <summary>
        /// Maximum port-to-port distance in world units. CanConnect compares squared distances
        /// against STREAM_LENGTH_SQR (625), so no square root is taken.
        /// </summary>
        public const int STREAM_LENGTH = 25;
        public const int STREAM_LENGTH_SQR = STREAM_LENGTH * STREAM_LENGTH;

        #region Attributes

        public EnergyPortId Port1;
        public EnergyPortId Port2;

        #endregion Attributes

        #region Ctor

        #endregion Ctor

        #region Static

        public static void Fire(EnergyNetworkPort port1, EnergyNetworkPort port2)
        {
            var cmd = new CmdEnergyConnectPorts();
            cmd.Port1 = new EnergyPortId(port1);
            cmd.Port2 = new EnergyPortId(port2);
            EnqueueLocal(cmd);
        }

        #endregion Static

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned, so a pair that is both on
        /// the same node and too far apart reports SAME_NODE. OK comes back only when every check
        /// passes.
        /// </summary>
        public static RC CanConnect(EnergyNetworkPort port1, EnergyNetworkPort port2)
        {
            var rc = RC.OK;

            if (port1.Node == port2.Node)
            {
                return CmdEnergyConnectPorts.RC.SAME_NODE;
            }

            var f1 = port1.Function;
            var f2 = port2.Function;

            // Ports whose function flags share any bit are rejected, so a connection must join
            // ports with disjoint functions.
            if ((f1 & f2) != EnergyNetworkPortFlags.None)
            {
                return CmdEnergyConnectPorts.RC.INVALID_PORT_PAIR;
            }

            if (port1.IsConnected || port2.IsConnected)
            {
                return CmdEnergyConnectPorts.RC.ALREADY_CONNECTED;
            }

            // Example: ports 30 units apart give 900, which exceeds 625 and yields PORTS_TOO_FAR.
            // Exactly 25 units gives 625, which still passes.
            if (Vector3.SqrMagnitude(port1.Transform.position - port2.Transform.position) > CmdEnergyConnectPorts.STREAM_LENGTH_SQR)
            {
                return CmdEnergyConnectPorts.RC.PORTS_TOO_FAR;
            }

            if (EnergyNetwork.ConnectionResultsInLoop(port1, port2))
            {
                return CmdEnergyConnectPorts.RC.CREATES_CYCLE;
            }

            // Storage rule: two entities without storage pass, and two with the same storage
            // object pass. One with storage and one without, or two different storages, fail.
            if ((port1.Node.Entity.Storage == null && port2.Node.Entity.Storage != null) || (port1.Node.Entity.Storage != null && port2.Node.Entity.Storage == null))
            {
                return CmdEnergyConnectPorts.RC.DIFFERENT_STORAGES;
            }

            if (port1.Node.Entity.Storage != null && port2.Node.Entity.Storage != null && port1.Node.Entity.Storage != port2.Node.Entity.Storage)
            {
                return CmdEnergyConnectPorts.RC.DIFFERENT_STORAGES;
            }

            return rc;
        }

        #region Overrides

        public override void ExecuteMaster(Player player)
        {
            RC rc = RC.INTERNAL_ERROR;
            try
            {
                var port1 = this.Port1.Resolve(g.World);
                var port2 = this.Port2.Resolve(g.World);

                if (port1 == null || port2 == null)
                {
                    rc = RC.INVALID_TARGET;
                }
                else
                {
                    // Validation runs here on the ports as they exist at execution time, and the
                    // world update is fired only for OK.
                    rc = CanConnect(port1, port2);
                    if (rc == RC.OK)
                    {
                        WuEnergyConnectPorts.Fire(port1, port2);
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

            // Sent on every path, including INVALID_TARGET and caught exceptions.
            Response.Fire(this, rc);
        }

        public override void Read(UdpPacket packet)
        {
            // Field order must mirror Write: base data first, then Port1, then Port2.
            base.Read(packet);
            this.Port1 = packet.ReadPortId();
            this.Port2 = packet.ReadPortId();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WritePortId(this.Port1);
            packet.WritePortId(this.Port2);
        }

        #endregion Overrides
    }
}
