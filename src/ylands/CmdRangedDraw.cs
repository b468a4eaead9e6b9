/*
 * Network command sent when a player starts drawing a ranged weapon. Fire stamps the local real
 * time and enqueues the command. The master and client prediction both pass that time to Prepare
 * on the active ranged weapon, and only the time is sent over the network.
 */
using System;
using UdpKit;

namespace ylands
{
	public class CmdRangedDraw : ControlCommandBase<CmdRangedDraw>
	{
		public float tStart { get; private set; }

		public static void Fire()
		{
			IControlCommand.EnqueueLocal(new CmdRangedDraw
			{
				tStart = YTime.Real
			});
		}

		public override void OnBeforeLocalProcessing()
		{
			Analytics.ReportRangedDraw_PreExecute(this);
		}

		public override void ExecuteMaster(Player player)
		{
			try
			{
				player.ActiveRangedWeapon.Prepare(player, this.tStart);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
			}
			// Sent outside the try, so the client still gets a response when Prepare throws.
			CmdRangedDraw.Response.Fire(this);
		}

		public override void PredictClient(Player player)
		{
			player.ActiveRangedWeapon.Prepare(player, this.tStart);
		}

		public override void Read(UdpPacket d)
		{
			base.Read(d);
			this.tStart = d.ReadFloat();
		}

		public override void Write(UdpPacket s)
		{
			base.Write(s);
			s.WriteFloat(this.tStart);
		}

		public sealed class Response : EmptyResponseBase<CmdRangedDraw.Response, CmdRangedDraw>
		{
		}
	}
}
