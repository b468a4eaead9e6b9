/*
 * Network command for releasing a ranged shot. Fire builds one ray per bullet toward the camera's
 * aim point, each jittered by the weapon's accuracy, and enqueues them with the release time. The
 * master and client prediction both hand the rays and the time to Player.RangedRelease, and the
 * master then sends an empty response. Rays travel as a count followed by direction and origin
 * vectors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UdpKit;

namespace ylands
{
	public class CmdRangedRelease : ControlCommandBase<CmdRangedRelease>
	{
		public float tEnd { get; private set; }

		public Ray[] Rays { get; private set; }

		public static void Fire(Player player)
		{
			Item heldItem = player._activeItem;
			RangedWeaponFacet weaponFacet = heldItem.Entity.Prototype.GetFacet<RangedWeaponFacet>();
			Vector3 hitPos = g.CameraMgr.activeCamera.GetShootingRayHitPosition(weaponFacet.EffectiveRange);
			List<Ray> rays = new List<Ray>();
			// A zero hit position enqueues no command, so nothing is fired.
			if (hitPos != Vector3.zero)
			{
				// The bullet count comes from the active ranged weapon, while range and accuracy
				// come from the held item's facet.
				for (int i = 0; i < player.ActiveRangedWeapon.Facet.BulletsPerShot; i++)
				{
					// The default origin is one unit forward and one unit up from the player; it
					// is replaced by the barrel position when a barrel is set.
					Vector3 rayOrigin = player.Transform.position + player.Transform.forward + Vector3.up;
					if (player.ActiveWeaponBarrel != null)
					{
						rayOrigin = player.ActiveWeaponBarrel.position;
					}
					// Each bullet gets a fresh random offset on the aim point, so multi-bullet
					// shots spread. The Ray constructor normalizes this direction.
					Vector3 rayVec = hitPos + CmdRangedRelease.ModifyAccuracy(weaponFacet) - rayOrigin;
					Ray ray = new Ray(rayOrigin, rayVec);
					rays.Add(ray);
				}
				IControlCommand.EnqueueLocal(new CmdRangedRelease
				{
					tEnd = YTime.Real,
					Rays = rays.ToArray()
				});
			}
		}

		/// <summary>
		/// Each axis gets an independent offset in [-Accuracy, Accuracy]; for example, Accuracy 0.5
		/// moves the aim point by up to 0.5 units on each axis.
		/// </summary>
		private static Vector3 ModifyAccuracy(RangedWeaponFacet weaponFacet)
		{
			Vector3 ownAccVec = Vector3.zero;
			ownAccVec.x = UnityEngine.Random.Range(-weaponFacet.Accuracy, weaponFacet.Accuracy);
			ownAccVec.y = UnityEngine.Random.Range(-weaponFacet.Accuracy, weaponFacet.Accuracy);
			ownAccVec.z = UnityEngine.Random.Range(-weaponFacet.Accuracy, weaponFacet.Accuracy);
			return ownAccVec;
		}

		public override void OnBeforeLocalProcessing()
		{
			Analytics.ReportRangedRelease_PreExecute(this);
		}

		public override void ExecuteMaster(Player player)
		{
			try
			{
				this.Apply(player);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
			}
			// Sent outside the try, so a response goes out even if Apply throws.
			CmdRangedRelease.Response.Fire(this);
		}

		public void Apply(Player player)
		{
			player.RangedRelease(this.Rays, this.tEnd);
		}

		public override void PredictClient(Player player)
		{
			this.Apply(player);
		}

		public override void Read(UdpPacket d)
		{
			base.Read(d);
			this.tEnd = d.ReadFloat();
			int RayLength = d.ReadInt();
			List<Ray> Rays = new List<Ray>();
			// The CanRead check stops early when the packet ends before the announced count,
			// leaving a shorter array.
			for (int i = 0; i < RayLength && d.CanRead(); i++)
			{
				Ray ray = default(Ray);
				// Direction is read before origin, matching the order in Write.
				ray.direction = BoltUtils.ReadVector3(d);
				ray.origin = BoltUtils.ReadVector3(d);
				Rays.Add(ray);
			}
			this.Rays = Rays.ToArray();
		}

		public override void Write(UdpPacket s)
		{
			base.Write(s);
			s.WriteFloat(this.tEnd);
			s.WriteInt(this.Rays.Length);
			foreach (Ray ray in this.Rays)
			{
				BoltUtils.WriteVector3(s, ray.direction);
				BoltUtils.WriteVector3(s, ray.origin);
			}
		}

		public sealed class Response : EmptyResponseBase<CmdRangedRelease.Response, CmdRangedRelease>
		{
		}
	}
}
