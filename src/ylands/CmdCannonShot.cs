/*
 * Carries a cannon shot request as the cannon entity's uid. Fire queues it locally, and the master
 * resolves the entity to its Cannon module and fires it through WuCannonShot, logging any
 * exception.
 */
using UdpKit;

namespace ylands
{
    public class CmdCannonShot : ControlCommandBase<CmdCannonShot>
    {
        public sealed class Response : EmptyResponseBase<Response, CmdCannonShot>
        {
        };

        public Yuid Cannon;

        public static void Fire(Cannon cannon)
        {
            var c = new CmdCannonShot
            {
                Cannon = cannon.Entity.Uid
            };

            IControlCommand.EnqueueLocal(c);
        }

        public override void ExecuteMaster(Player player)
        {
            try
            {
                Cannon cannon = g.World.GetEntity(Cannon).GetModule<Cannon>();
                if (cannon != null)
                {
                    WuCannonShot.Fire(cannon);
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, ex));
            }

            // Outside the try, so a response is sent whether the shot succeeded, failed or found
            // no cannon.
            Response.Fire(this);
        }

        public override void Read(UdpPacket d)
        {
            base.Read(d);
            // Read mirrors Write: base fields first, then the uid as one uint.
            Cannon = new Yuid(d.ReadUInt());
        }


        public override void Write(UdpPacket s)
        {
            base.Write(s);
            s.WriteUInt(Cannon.Value);
        }
    }
}
