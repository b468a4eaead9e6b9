/*
 * Runs a cannon's light-and-fire sequence. Fire queues the command locally, and ExecuteMaster
 * marks the cannon as preparing and schedules timed callbacks. Each callback broadcasts a small
 * event so every peer shows the fuse, the match and the effects. The cannon's IsPreparingToShoot
 * flag is shared state: it blocks a second sequence until the final Shoot callback clears it. Each
 * event packet carries only the cannon's entity id.
 */
using UnityEngine;

namespace ylands
{
	public class CmdLightCannon : ControlCommandBase<CmdLightCannon>
	{
		/// <summary>
		/// Entity id of the target cannon, and the only field this command adds to the packet.
		/// </summary>
		public Yuid Cannon;

		/// <summary>
		/// Cached by ExecuteMaster for scheduling; the facet supplies WickCombustionTime.
		/// </summary>
		private CannonFacet _facet;
		private Cannon _cannon;		
		
		/// <summary>
		/// Broadcast to everyone at the start of the sequence; each receiver attaches a fuse prefab
		/// to the controlling player's left hand.
		/// </summary>
		class ManageFuseLocal : GlobalUnreliableEvent
		{
			public Yuid Cannon;					

			public override void Execute(WorldData data)
			{
				Cannon cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();
				Player player = cannon.ControllingPlayer;
				// Peers without a controlling player or its script skip the visuals, since the
				// bone lookup below needs the player's animator.
				if( player != null && player.Script != null )
				{
					cannon.ControllingPlayer.ToggleAnimation("UseTorch", true );
					
					// The match is stored on the cannon so that DestroyMatchLocal can later remove
					// the same object.
					cannon.Match = Object.Instantiate( ( cannon.Facet as CannonFacet ).PlayerFusePrefab.Prefab );	
					player.SetActiveItem(null);
					
					Vector3 localPosition = Vector3.zero, eulerAngles = cannon.Match.transform.eulerAngles, scale = Vector3.one;
					// Only the rotation computed here is applied below; the position is replaced
					// by a fixed offset relative to the bone.
					ItemUtils.CountEquipVisualParameters ( null, cannon.Match, player.GO.transform.localScale.x, ref localPosition, ref eulerAngles, ref scale ); 
					cannon.Match.transform.SetParent ( player.Script.Animations.Animator.GetBoneTransform ( HumanBodyBones.LeftIndexProximal ) );
					
					cannon.Match.transform.localPosition	= new Vector3 ( 0.08f, -0.03f, 0 );
					cannon.Match.transform.localRotation	= Quaternion.Euler ( eulerAngles );
				}
			}
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid ( Cannon );
			}
			public override void Read(UdpKit.UdpPacket packet)
			{
				Cannon = packet.ReadYuid ( );
			}
		} 

		/// <summary>
		/// Sent two seconds into the sequence: removes the match and gives the player back the item
		/// in the active hotbar slot, undoing SetActiveItem(null) from ManageFuseLocal.
		/// </summary>
		class DestroyMatchLocal : GlobalUnreliableEvent
		{
			public Yuid Cannon;
			
			public override void Execute(WorldData data)
			{
				Cannon cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();
				
				Object.Destroy ( cannon.Match );	
				
				Player player = cannon.ControllingPlayer;
				if( player != null )
					player.SetActiveItem(player.GetActiveHotbarSlot().Item);
			}
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid ( Cannon );
			}
			public override void Read(UdpKit.UdpPacket packet)
			{
				Cannon = packet.ReadYuid ( );
			}
		} 

		class PlayCombustionEffectsLocal : GlobalUnreliableEvent
		{
			public Yuid Cannon;
			
			public override void Execute(WorldData data)
			{
				Cannon cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();				 
				cannon.PlayCombustionEffects ( );
			}
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid ( Cannon );
			}
			public override void Read(UdpKit.UdpPacket packet)
			{
				Cannon = packet.ReadYuid ( );
			}
		} 
		
		class StopCombustionEffectsLocal : GlobalUnreliableEvent
		{
			public Yuid Cannon;
			
			public override void Execute(WorldData data)
			{
				Cannon cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();
				cannon.StopCombustionEffects ( );
			}
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid ( Cannon );
			}
			public override void Read(UdpKit.UdpPacket packet)
			{
				Cannon = packet.ReadYuid ( );
			}
		} 
		
		/// <summary>
		/// Sent with the same delay as the shot; besides the effects it sets the cannon animator's
		/// Shoot trigger.
		/// </summary>
		class PlayFireEffectsLocal : GlobalUnreliableEvent
		{
			public Yuid Cannon;
			
			public override void Execute(WorldData data)
			{
				Cannon cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();
				cannon.PlayFireEffects ( );

                cannon.Animator.SetTrigger("Shoot");
			}
			public override void Write(UdpKit.UdpPacket packet)
			{
				packet.WriteYuid ( Cannon );
			}
			public override void Read(UdpKit.UdpPacket packet)
			{
				Cannon = packet.ReadYuid ( );
			}
		} 
		
		/// <summary>
		/// Entry point for callers: builds the command with the cannon's id and enqueues it, and
		/// the scheduling then happens in ExecuteMaster.
		/// </summary>
		public static void Fire ( Cannon cannon )
		{
			CmdLightCannon cMsg			= new CmdLightCannon ();
			cMsg.Cannon 			    = cannon.Entity.Uid;

			IControlCommand.EnqueueLocal ( cMsg );
		}
		
		public override void ExecuteMaster(Player player)
		{
			try
			{
				_cannon = g.World.GetEntity ( Cannon ).GetModule<Cannon> ();	
				// A request that arrives while a sequence is already running is ignored, so
				// callbacks do not stack.
				if( _cannon.IsPreparingToShoot == false )
				{
					// Remembered because StopPlayerAnimation runs later, and by then the
					// controlling player may have changed.
					_cannon.LastControllingPlayer = _cannon.ControllingPlayer;
					_facet = _cannon.Facet as CannonFacet;
					
					_cannon.IsPreparingToShoot = true;
					// Pushes the flag change out now rather than waiting for a later flush.
					Entity.FlushPropertyChanges ( _cannon.Entity );
					
					ManageFuse ( _cannon );

					// "start" the fuse
					_cannon.World.AddTransientCallback(1.0f, new Callback(PlayCombustionEffects, _cannon));

					// slightly delayed player animation stop
					_cannon.World.AddTransientCallback(1.5f, new Callback(StopPlayerAnimation, _cannon));
					
					// slightly delayed match destruction
					_cannon.World.AddTransientCallback(2.0f, new Callback(DestroyMatch, _cannon));
					
					// "end" the fuse
					_cannon.World.AddTransientCallback(1.5f + _facet.WickCombustionTime, new Callback(StopCombustionEffects, _cannon));
					
					// These last callbacks share one delay. With a WickCombustionTime of 3,
					// combustion effects run from 1.0 s to 4.5 s, and the fire effects and the
					// shot follow at 4.5 s.
					_cannon.World.AddTransientCallback(1.5f + _facet.WickCombustionTime, new Callback(PlayFireEffects, _cannon));
					
					// finally shoot after the fuse ends
					_cannon.World.AddTransientCallback(1.5f + _facet.WickCombustionTime, new Callback(Shoot, _cannon));
					
				}
			}
			catch ( System.Exception exc )
			{
				// Errors are logged and not rethrown.
				Debug.LogError ( IControlCommand.ComposeExecutionErrorReport ( this, exc ) );	
			}
			// Reached after success, after the skipped case and after a logged error, so the
			// sender always gets a response.
			EmptyResponseBase<Response, CmdLightCannon>.Fire(this);
		}
		
		private void ManageFuse ( Cannon cannon )
		{
            var ev = new ManageFuseLocal
            {
                Cannon = cannon.Entity.Uid
            };
            ev.Send(Bolt.GlobalTargets.Everyone);
        }

		/// <summary>
		/// The callbacks are static delegates that receive the cannon as their state object, so
		/// they do not capture this command instance.
		/// </summary>
		private static readonly System.Action<object> PlayCombustionEffects = delegate(object _self)
		{
            new PlayCombustionEffectsLocal()
            {
                Cannon = ((Cannon)_self).Entity.Uid
            }.Send(Bolt.GlobalTargets.Everyone);
        };

		private static readonly System.Action<object> StopPlayerAnimation = delegate(object _self)
		{
			((Cannon)_self).LastControllingPlayer.ToggleAnimation("UseTorch", false );
		};

		private static readonly System.Action<object> DestroyMatch = delegate(object _self)
		{
            new DestroyMatchLocal
            {
                Cannon = ((Cannon)_self).Entity.Uid
            }.Send(Bolt.GlobalTargets.Everyone);
        };

		private static readonly System.Action<object> StopCombustionEffects = delegate(object _self)
		{
            new StopCombustionEffectsLocal
            {
                Cannon = ((Cannon)_self).Entity.Uid
            }.Send(Bolt.GlobalTargets.Everyone);
        };

		private static readonly System.Action<object> PlayFireEffects = delegate(object _self)
		{
            new PlayFireEffectsLocal
            {
                Cannon = ((Cannon)_self).Entity.Uid
            }.Send(Bolt.GlobalTargets.Everyone);
        };

		private static readonly System.Action<object> Shoot = delegate(object _self)
		{
			Cannon _c = (Cannon)_self;
			
			CmdCannonShot.Fire ( _c );
			
			// Clearing the flag here, after the shot, is what lets the cannon be lit again.
			_c.IsPreparingToShoot = false;
		};

		/// <summary>
		/// Must mirror Write: the cannon id follows the base fields as a raw uint.
		/// </summary>
		public override void Read(UdpKit.UdpPacket d)
		{
			base.Read(d);
			Cannon					= new Yuid ( d.ReadUInt() );
		}
		
		public override void Write(UdpKit.UdpPacket s)
		{
			base.Write(s);
			s.WriteUInt ( Cannon.Value );
		}

		/// <summary>
		/// Empty acknowledgement that ExecuteMaster sends back.
		/// </summary>
		public sealed class Response : EmptyResponseBase<Response, CmdLightCannon>
		{
		}
	}
}
