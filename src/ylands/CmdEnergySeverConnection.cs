/*
 * Requests removal of the connection on one energy port. Fire queues the command locally with the
 * port's id. ExecuteMaster resolves the id in g.World, fires WuEnergySeverConnection when the port
 * exists, and always answers with one Response. No connection checks run here, so OK means only
 * that the port resolved and the world update was fired without throwing.
 */
using UnityEngine;
using UdpKit;

namespace ylands
{
    public class CmdEnergySeverConnection : ControlCommandBase<CmdEnergySeverConnection>
    {
        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK = 0,
            INVALID_TARGET = 1,
        }

        public class Response : CommandResponseBase<Response, CmdEnergySeverConnection, RC>
        {
        }

        #region Attributes

        public EnergyPortId Port;

        #endregion Attributes

        #region Ctor

        #endregion Ctor

        #region Static

        public static void Fire(EnergyNetworkPort port)
        {
            var cmd = new CmdEnergySeverConnection();
            cmd.Port = new EnergyPortId(port);
            EnqueueLocal(cmd);
        }

        #endregion Static

        #region Overrides

        public override void ExecuteMaster(Player player)
        {
            RC rc = RC.INTERNAL_ERROR;
            try
            {
                var port = this.Port.Resolve(g.World);
                if (port == null)
                {
                    rc = RC.INVALID_TARGET;
                }
                else
                {
                    WuEnergySeverConnection.Fire(port);
                    rc = RC.OK;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
                rc = RC.INTERNAL_ERROR;
            }

            Response.Fire(this, rc);
        }

        public override void Read(UdpPacket packet)
        {
            base.Read(packet);
            // Reads the single port id after the base data, matching the order used in Write.
            this.Port = packet.ReadPortId();
        }

        public override void Write(UdpPacket packet)
        {
            base.Write(packet);
            packet.WritePortId(this.Port);
        }

        #endregion Overrides
    }
}
