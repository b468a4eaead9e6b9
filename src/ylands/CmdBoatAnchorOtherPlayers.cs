/*
 * Sends a request from the issuing client to the master to anchor a player onto a boat. The master
 * runs Execute, which looks up both entities and hands them to the world update, then fires a
 * Response carrying a result code. On the issuing side RespondLocal turns off the placer,
 * copy-paster and wire-putter tools. Read and Write carry the two ids in the same order.
 */
using System;
using UnityEngine;
using UdpKit;

namespace ylands
{
	public class CmdBoatAnchorOtherPlayers : ControlCommandBase<CmdBoatAnchorOtherPlayers>
	{
		public sealed class Response : CommandResponseBase<CmdBoatAnchorOtherPlayers.Response, CmdBoatAnchorOtherPlayers, CmdBoatAnchorOtherPlayers.RC>
		{
			public static void RespondLocal(CmdBoatAnchorOtherPlayers.Response response)
			{
				// INTERNAL_ERROR and OK share one branch, so the tools are turned off even when
				// execution failed.
				switch (response.Result)
				{
				case CmdBoatAnchorOtherPlayers.RC.INTERNAL_ERROR:
				case CmdBoatAnchorOtherPlayers.RC.OK:
					g.Placer.Disable(false, false);
					g.CopyPaster.Disable();
					g.WirePutter.Disable();
					break;
				case CmdBoatAnchorOtherPlayers.RC.CANT_SIT_IN_THIS_STATE:
					break;
				default:
					CDebug.UnhandledCase(response.Result);
					break;
				}
			}
		}

		public enum RC
		{
			INTERNAL_ERROR = -1,
			OK,
			CANT_SIT_IN_THIS_STATE
		}

		public Yuid PlayerId;

		public Yuid BoatId;

		public override void ExecuteMaster(Player player)
		{
			// Stays INTERNAL_ERROR if Execute throws, so a response is still fired on failure.
			CmdBoatAnchorOtherPlayers.RC result = CmdBoatAnchorOtherPlayers.RC.INTERNAL_ERROR;
			try
			{
				result = CmdBoatAnchorOtherPlayers.Execute(PlayerId, BoatId);
			}
			catch (Exception exception)
			{
				Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, exception));
			}
			CmdBoatAnchorOtherPlayers.Response.Fire(this, result);
		}

		/// <summary>
		/// Field order must match Write exactly: base data, then PlayerId, then BoatId.
		/// </summary>
		public override void Read(UdpKit.UdpPacket d)
		{
			base.Read(d);
			PlayerId = d.ReadYuid();
			BoatId = d.ReadYuid();
		}

		public override void Write(UdpKit.UdpPacket s)
		{
			base.Write(s);
			s.WriteYuid(PlayerId);
			s.WriteYuid(BoatId);
		}

		public static void Fire(Yuid playerid, Yuid boatId)
		{
			ControlCommandBase<CmdBoatAnchorOtherPlayers>.EnqueueLocal(new CmdBoatAnchorOtherPlayers
			{
				PlayerId = playerid,
				BoatId = boatId
			});
		}

		public static CmdBoatAnchorOtherPlayers.RC Execute(Yuid playerId, Yuid boatId)
		{
			Player player = g.World.GetEntity(playerId) as Player;
			Boat boat = g.World.GetEntity(boatId) as Boat;
			// With the player found but the boat missing, the update is fired with no boat and no
			// state. With no player nothing is fired, yet OK is still returned.
			if (boat == null && player != null)
			{
				WuBoatAnchorOtherPlayers.Fire(player, null, null);
			}
			else if (player != null)
			{
				WuBoatAnchorOtherPlayers.Fire(player, boat, new SittingPlayerState());
			}
			return CmdBoatAnchorOtherPlayers.RC.OK;
		}
	}
}
