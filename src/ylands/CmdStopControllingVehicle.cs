/*
 * Asks the server to make a player stop driving a vehicle. A client builds the command from either
 * the player or the vehicle side and queues it locally. Its two ids travel over the network
 * through Write and Read. On the master, ExecuteMaster checks them and fires the world update that
 * ends control. A Response with an RC code is sent back for every execution, including failed
 * ones.
 */
using UdpKit;
using ylands;

namespace ylands
{
    public class CmdStopControllingVehicle : ControlCommandBase<CmdStopControllingVehicle>
    {
        private Yuid PlayerId;
        private Yuid VehicleId;

        /// <summary>
        /// Queues nothing when the player is not using a vehicle, so no empty request is ever sent.
        /// </summary>
        public static void Fire(Player player)
        {
            if (player.UsedVehicle != null)
            {
                var cmd = new CmdStopControllingVehicle
                {
                    PlayerId = player.Uid,
                    VehicleId = player.UsedVehicle.Uid
                };
                IControlCommand.EnqueueLocal(cmd);
            }
        }

        /// <summary>
        /// Same request as the player overload, but the player id is taken from the vehicle's
        /// controlling player.
        /// </summary>
        public static void Fire(Vehicle vehicle)
        {
            if (vehicle.ControllingPlayer != null)
            {
                var cmd = new CmdStopControllingVehicle
                {
                    PlayerId = vehicle.ControllingPlayerId,
                    VehicleId = vehicle.Uid
                };
                IControlCommand.EnqueueLocal(cmd);
            }
        }

        public override void ExecuteMaster(Player player)
        {
            // Starts as INTERNAL_ERROR, so if either id no longer resolves to a Player or Vehicle,
            // that code is what gets sent back.
            var rc = RC.INTERNAL_ERROR;
            try
            {
                var targetPlayer = g.World.GetEntity(PlayerId) as Player;
                var vehicle = g.World.GetEntity(VehicleId) as Vehicle;
                if (targetPlayer != null && vehicle != null)
                {
                    // Only the sender may release itself, and only from a vehicle it really
                    // controls. Any other combination answers CANT_DO_THAT_NOW.
                    if (targetPlayer == player && vehicle.ControllingPlayer == targetPlayer)
                    {
                        WuStopControllingVehicle.Fire(vehicle, targetPlayer);
                        rc = RC.OK;
                    }
                    else
                    {
                        rc = RC.CANT_DO_THAT_NOW;
                    }
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, ex));
                rc = RC.INTERNAL_ERROR;
            }
            // Sits outside the try, so the sender gets an answer even after an exception.
            Response.Fire(this, rc);
        }

        public class Response : CommandResponseBase<Response, CmdStopControllingVehicle, RC>
        {
        }

        public enum RC
        {
            INTERNAL_ERROR = -1,
            OK = 0,
            CANT_DO_THAT_NOW = 1,
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            // Must read the fields in the same order Write writes them: base fields, then
            // PlayerId, then VehicleId.
            PlayerId = d.ReadYuid();
            VehicleId = d.ReadYuid();
        }

        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteYuid(PlayerId);
            s.WriteYuid(VehicleId);
        }

    }
}
