using TerrainEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

namespace ylands.mp
{
	/// <summary>
	/// Exactly one instance of this component will exist in the world for a player entity that can be controlled at
	/// any period of time except for the whole duration of its shutdown scope. A player entity can move from one
	/// controller to another and even if such situation is not supported yet, the player controllers state is not
	/// touched upon detachment. The player controller registers its lifetime to entity callbacks and forwards movement
	/// input to the player.
	/// </summary>
	public class PlayerController : Bolt.EntityEventListener<IPlayerState>
	{
		private Player _player;
		private bool _bUpdateProxyMotionType;

		// command serialization and processing
		private Queue<FrameInput> _input;
		private int _lastFrameProcessed;
		private static IControlCommand _currentLocalCommand;
		private ControlCommandId _nextId;

		// ground probing
		private Yuid _smashGuid;
		private Vector3 _smashPosition;
		private Vector3? _alignedPositon;

		// bolt jun13 overrides
		private BoltEntity _boltEntity;

		/// <summary>
		/// Set from the focused input handler's ProcessInput result in SimulateLocalPlayer, then
		/// passed to ProcessInputIntoMovementInstructions. It is reset to false each frame that has
		/// input, and it keeps the value from the last frame that had input.
		/// </summary>
		public static bool bProcessLocalActorPlayerControlHack { get; private set; }

		/// <summary>
		/// Only one command may be issued per frame. A second call is logged and dropped, and the
		/// first command wins until SimulateLocalPlayer takes it and clears the slot.
		/// </summary>
		public static void SetCurrentLocalCommand( IControlCommand command )
		{
			if ( _currentLocalCommand != null )
			{
				Debug.LogErrorFormat( "2nd cmd on frame {2}: '{0}', '{1}' already enqueued", command.GetType(), _currentLocalCommand.GetType(), Time.frameCount );
				return;
			}

			_currentLocalCommand = command;
		}

		public Player Player { get { return _player; } }

		private const float CHECK_PERIOD = 0.5f;

		private void Awake()
		{
			CharacterController controller = GetComponent<CharacterController>();
			if ( controller )
				controller.detectCollisions = false;
		}

		public override void Attached()
		{
			// The attach token must be a SpawnPayloadToken. Any other token makes the cast yield
			// null and the next line throws.
			var token = (this.entity.attachToken as SpawnPayloadToken);
			Yuid playerId = token.EntityId;

			var animator = GetComponent<Animator>();
			if ( !animator.isInitialized )
				animator.Rebind();

			// The entity stays frozen until InitializeWithData runs. That may happen now or later,
			// once ClientAwaitEntityArrival delivers the player.
			entity.Freeze( true );

			Player player = g.World.GetEntity( playerId ) as Player;
			Player playerComponent = player as Player;
			if ( playerComponent != null )
			{
				InitializeWithData( playerComponent );
			}
			else
			{
				ClientAwaitEntityArrival.AddUnitCallback( playerId, InitializeWithData );
			}
		}

		private void InitializeWithData( Unit playerUnit )
		{
			// This is said to be unnecessary nowadays (to do the cast) but does not harm that much.
			Player player = (Player)playerUnit;

			_player = player;
			_boltEntity = GetComponent<BoltEntity>();

			// Clients map the Bolt-provided GameObject into the player. On master the player
			// already owns its GameObject.
			if ( ylands.g.IsClient )
			{
				//The reason why first arg is the controller gameobject is that on clients, the player GO that this is attached to is the old Ylands pseudoprefab
				//the factory would then instantiate so called full version of the player GO. This seems very unoptimal and redundatnt so we just map the
				//pre-instantiated pseudo-prefab provided by bolt.
				_player.GOFactory = new MockEntityGameObjectFactory( entity.gameObject );

				//this part is, from our POV,  ~equivalent to what used to happen in Player.Uni-Create (dated 11/20/2013, for reference)
				_player.UAssignGO();
			}

			// update for Bolt
			state.SetTransforms( state.Transform, transform );
			state.SetAnimator( GetComponent<Animator>() );

			// rebind fix
			if ( !state.Animator.isInitialized )
				state.Animator.Rebind();

			// "UnFreeze"
			entity.Freeze( false );
		}

		private void OnProxyMotionTypeChanged()
		{
			// Set by Bolt property callbacks and consumed once in LateUpdate, so several property
			// changes in one frame cause a single motion type update.
			_bUpdateProxyMotionType = true; // we use simulateController, which is updated every tick even if variables don't update, the only way to get it nicely is this for now
		}

		public override void Detached()
		{
			//The reason for this separation is that on master the PC script should remain attached and if these two would be tied
			//together, the player GO would remain handled until application quit.
			if ( ylands.g.IsClient )
			{
				// if player hasn't been assigned yet and was scheduled to be assigned, that schedule should be removed
				if ( _player != null )
				{
					_player.URemoveGO();
				}
				else
				{
					// No player was delivered yet, so the pending arrival callback is removed.
					// Otherwise it could initialize a detached controller.
					ClientAwaitEntityArrival.RemoveUnitCallback( ((SpawnPayloadToken)(entity.attachToken)).EntityId, InitializeWithData );
				}
			}

			if ( _player != null )
			{
				//If it's our player, set it to null.
				if ( g.Player == _player )
				{
					g.LocalState.ChangeLocalPlayer( null );
				}
			}

			// On clients the player has lost its GameObject above: this frame's Update must not read its transform.
			if ( ylands.g.IsClient )
				_player = null;
		}

		private void LateUpdate()
		{
			if ( _bUpdateProxyMotionType )
			{
				UpdateProxyMotionType();
				_bUpdateProxyMotionType = false;
			}
		}

		/// <summary>
		/// Since this component resides on both server and clients side, it can be attached to Player on either even
		/// multiple times until the player is active. We need to assert that there is only one player with control.
		/// Hence this method schedules active instance for activation after all reassignments are over.
		/// </summary>
		public override void ControlGained()
		{
			gameObject.name = "Player Local";

			// set up input
			_input = new Queue<FrameInput>();
			// The queue is registered with the shared collector and must be removed on ControlLost
			// and OnDestroy, or the collector keeps filling it.
			CFrameInputCollector.Instance.AddInputQueue(_input);

			// Drops any command left from a previous controller. Sequenced ids restart at 0 on a
			// freshly opened stream.
			_currentLocalCommand = null;
			_nextId = new ControlCommandId(g.LocalState.OpenCommandStream(), 0);

			if ( g.IsMaster )
				_player.OnControlStateChanged(_player);
		}

		/// <summary>
		/// This callback exists to predictably deactivate a player. It is fired even when a Bolt entity is destroyed, but
		///  it is not called when a player is on the same host as the world hence we do not need to check whether we are
		///  going to disconnect or server is shutting down here.
		/// </summary>
		public override void ControlLost()
		{
			if ( CFrameInputCollector.Instance )
				CFrameInputCollector.Instance.RemoveInputQueue(_input);

			_input = null;

			// A default ControlCommandId marks "no stream open", so the stream is closed at most
			// once.
			if ( g.LocalState != null && _nextId.IsValid )
			{
				g.LocalState.CloseCommandStream( _nextId.Stream );
				_nextId = default( ControlCommandId );
			}

			// this step is (in a way) equal to player.uremovego

			gameObject.name = "Player Remote";

			// Once control is lost on a client, this player becomes a proxy and its motion type
			// comes from replicated state flags.
			if ( g.IsClient )
			{
				Bolt.PropertyCallbackSimple callback = OnProxyMotionTypeChanged;
				state.AddCallback( "Fall", callback );
				state.AddCallback( "Fly", callback );
				state.AddCallback( "Swim", callback );
				state.AddCallback( "Hover", callback );
			}
		}

		private void OnDestroy()
		{
			if ( CFrameInputCollector.Instance )
				CFrameInputCollector.Instance.RemoveInputQueue( _input );
		}

		private void UpdateProxyMotionType()
		{
			if ( _player != null )
			{
				MotionType oldMotionType = _player.Motion.Type;
				MotionType newMotionType = MotionType.WALK;
				// The order sets priority: falling wins over flying or hovering, which win over
				// swimming. With no flag set, the type is WALK.
				if ( state.Fall )
				{
					newMotionType = MotionType.FREE_FALL;
				}
				else if ( state.Hover || state.Fly )
				{
					newMotionType = MotionType.FLY;
				}
				else if ( state.Swim )
				{
					newMotionType = MotionType.SWIM;
				}

				_player.Motion.Type = newMotionType;

				if ( newMotionType != oldMotionType )
				{
					_player.Callbacks.OnMotionTypeChange( oldMotionType, newMotionType );
				}
			}
		}

		private void SimulateLocalPlayer()
		{
			FrameInput input = CFrameInputCollector.GetNextInput(_input, ref _lastFrameProcessed);
			if ( input == null )
				return;



			bProcessLocalActorPlayerControlHack = false;
			// A forced interrupt skips normal input processing and fires CmdInterrupt only on the
			// input's first frame.
			if ( !input.bForceInterrupt )
			{
				bProcessLocalActorPlayerControlHack = g.InputFocus.Current.ProcessInput(input);
			}
			else if ( input.FirstTime )
			{
				CmdInterrupt.Fire();
			}

			//find current local input command
			IControlCommand inputCommand = _currentLocalCommand;
			_currentLocalCommand = null;

			// With no explicit command, a motion-only command is still sent each frame. When
			// movement is handled externally, an empty command is queued instead.
			if ( inputCommand == null )
			{
				if ( _player.IsMovementHandledExternally() )
				{
					entity.QueueInput(EmptyPlayerCommand.Create());
					return;
				}

				inputCommand = new CmdOnlyMotion();
			}

			// Only sequenced commands use up an id and are tracked by local state. The others get
			// a default id.
			if( inputCommand.IsSequenced )
			{
				inputCommand.Id = _nextId;
				_nextId = ControlCommandId.GetNextId( _nextId );
				g.LocalState.EnqueueSequencedCommand( inputCommand );
			}
			else
			{
				inputCommand.Id = new ControlCommandId();
			}

			// This value is replaced on the next line; only the returned instructions are used.
			MovementInstructions instructions = new MovementInstructions();

			instructions = g.ActorControl.ProcessInputIntoMovementInstructions( input, bProcessLocalActorPlayerControlHack );

			instructions.WaveSimulationTime = input.WaveSimTime;

			if ( _player.IsMovementHandledExternally() )
				instructions.Flags |= MovementFlag.SKIP_MOVE;

			inputCommand.MovementInput = instructions;

			SubmitCommand(inputCommand);
		}

		private void SubmitCommand( IControlCommand inputCommand )
		{
			inputCommand.FrameOfIssue = Time.frameCount;
			inputCommand.Issuer = _player;
			IPlayerCommandInput input = PlayerCommand.Create();
			input.Token = inputCommand;
			entity.QueueInput(input);
		}

		public override void SimulateController()
		{
			if ( _player == null || !g.IsGameReady )
				return;

			// distribute command local input for just-executing local player
			if ( _player.IsLocal )
				SimulateLocalPlayer();
			else if ( Player.IsMovementHandledExternally() )
			{
				entity.QueueInput(EmptyPlayerCommand.Create());
			}
			else
			{
				CmdOnlyMotion inputCommand = new CmdOnlyMotion();
				inputCommand.MovementInput.CameraPitch_eulerX = _player.AimPitch_X;
				inputCommand.MovementInput.CameraYaw_eulerY = _player.AimYaw_Y;
				SubmitCommand( inputCommand );
			}

			// tick local prediction action on player, not every frame
			if ( _player.ExecutingAction != null  && _player.ExecutingAction.Mode == ActionExecutionMode.LocalPrediction )
				CmdActBase.TickAction( _player.ExecutingAction );
		}

		public override void SimulateOwner()
		{
			// only tick session action on master
			if ( Player != null  && Player.ExecutingAction != null && Player.ExecutingAction.Mode == ActionExecutionMode.Master )
				CmdActBase.TickAction( Player.ExecutingAction );
		}

		public void FixedUpdate()
		{
			// only tick proxy/replay action on proxy/master
			if ( Player != null  && Player.ExecutingAction != null  && Player.ExecutingAction.Mode == ActionExecutionMode.Proxy )
				CmdActBase.TickAction( Player.ExecutingAction );
		}

		public override void ExecuteCommand( Bolt.Command command, bool resetState )
		{
			// Runs only while the player is bound to this Bolt entity. A stale controller left
			// after a rebind must not move the player.
			if ( _player != null && UnityObjectExtensions.ReferenceEquals( _player.BoltScript, _boltEntity ) )
			{
				PlayerCommand playerCommand = command as PlayerCommand;
				if ( playerCommand != null )
					ExecutePlayerCommand( playerCommand, resetState );
				else
					_player._LoadDataFromTransform();
			}
		}

		private static string PreciseVec3( Vector3 vec3 ) { return string.Format( "({0:0.00} {1:0.00} {2:0.00})", vec3.x, vec3.y, vec3.z ); }

		public static void SetAimVectorFromInput( ref MovementInstructions instructions, Player player, IPlayerState state )
		{
			if ( !instructions[ MovementFlag.MOVE_RELATIVE_TO_FIXED_FRAME ] )
			{
				player.AimPitch_X = instructions.CameraPitch_eulerX;
				player.AimYaw_Y = instructions.CameraYaw_eulerY;
				player.AimModeFps = (instructions.Flags & MovementFlag.IS_FPS_CAMERA) != 0;

				if ( state != null )
				{
					state.AimPitchX = instructions.CameraPitch_eulerX;
					state.AimYawY = instructions.CameraYaw_eulerY;
				}
			}
		}

		/// <summary>
		/// This checks whether a player is (assumed to not have) fallen out of the simulated world.
		/// </summary>
		public static bool IsValidPosition( Entity entity, Vector3 initialPosition, bool checkColliderBelow )
		{
			Vector3 newPosition = entity.Position;

			VectorI3 block = TerrainInformation.Instance.GetBlockFromWorldPosition(newPosition);

			// The chunk we are asking the engine about may not be built. At the same time, we do not want one player to be able to
			// affect the position of unloaded chunks because we would otherwise add a possible amplification effect (the fewer
			// loaded chunk, the more reqeusts).
			if ( !g.World.Engine.IsBlockBuilt(block) && VectorUtil.FlatDistanceSqr(newPosition, initialPosition) < 400f )
				return false;

			return true;
		}

		public void ExecutePlayerCommand( PlayerCommand command, bool resetState )
		{
			IControlCommand inputCommand = (IControlCommand)command.Input.Token;

			// Bolt resets state before replaying a command. The stored result is restored instead
			// of simulating again, unless the command skipped movement.
			if( resetState && !inputCommand.MovementInput[ MovementFlag.SKIP_MOVE ] )
			{
				ApplyCommandResult( Player, command.Result, command );
				return;
			}

			// Filled before simulating so the result holds the pre-move state. It is used as the
			// fallback when the position check fails below.
			FillCommandResult( command.Result, Player );

			Vector3 initialPosition = Player.Position;

			// simulation of standard player motor operating on player
			if ( CGameModeManager.Instance.HasPlayerControlMovement() )
			{
				try
				{
					if ( _player.HasInputOverridden() )
					{
						InputOverriddenMotion.ParseInput( _player, inputCommand.MovementInput, inputCommand.MovementInput.TimeDelta, command.IsFirstExecution );

						_player._LoadDataFromTransform();
					}
					else if ( !inputCommand.MovementInput[ MovementFlag.SKIP_MOVE ] )
					{
						PlayerMotor.Move( _player, inputCommand.MovementInput, inputCommand.MovementInput.TimeDelta, command.IsFirstExecution );
					}
				}
				catch ( Exception e )
				{
					Debug.LogError( "Exception in ExecutePlayerCommand.Move" );
					Debug.LogException( e );
				}
			}

			// simuation of warped effects in gameplay such as item use, interaction...
			if ( command.IsFirstExecution || inputCommand.ExecuteAlways )
			{
				SetAimVectorFromInput( ref inputCommand.MovementInput, Player, state );

				if ( inputCommand.IsSequenced )
				{
					//we handle local state thing if processing sequenced commands and local predicting
					if ( Player.IsLocal )
					{
						try
						{
							inputCommand.OnBeforeLocalProcessing();
						}
						catch ( Exception e ) { Debug.LogException( e ); }
					}

					try
					{
						// execute sequenced commands for all players
						if ( ylands.g.IsMaster )
						{
							if ( command.IsFirstExecution && !_player.IsLocal )
								Debug.LogFormat( "Execute: {0}{1}", inputCommand.GetType().Name, inputCommand.Id );

							inputCommand.IssuingConnection = _player.ControllingConnection;
							inputCommand.IsFirstExecution = command.IsFirstExecution;
							inputCommand.Issuer = Player;
							inputCommand.ExecuteMaster( Player );

							// On master, multiple commands may a call a method that interrupts local actor execution
							// indirectly via this API therefore causing us to retry again next frame. However, ignore
							// execution of following commands costs us nothing so early return is better to put an end to
							// the redundancy.
							if ( _player.GO.IsNull() ) return;
						}
						else
						{
							inputCommand.PredictClient( Player );
						}
					}
					catch ( Exception e ) { Debug.LogException( e ); }

					if ( Player.IsLocal )
					{
						try
						{
							inputCommand.OnAfterLocalProcessing();
						}
						catch ( Exception e ) { Debug.LogException( e ); }
					}
				}
			}

			// postprocess
			if ( ylands.g.IsMaster )
			{
				bool isValid;
				try
				{
					// Clamping and validation happen only on master. An exception counts as an
					// invalid position.
					ClampPlayerPosition( _player );

					isValid = IsValidPosition( _player, initialPosition, Player.Motion.Type != MotionType.ANIMATION_LOCKED );
				}
				catch ( Exception e )
				{
					Debug.LogError( "Exception in ExecutePlayerCommand.ClampPosition" );
					Debug.LogException( e );
					isValid = false;
				}

				// The result was filled before the move, so applying it rolls this command's
				// motion back.
				if ( !isValid )
				{
					// last resort - restore the player from the command result
					ApplyCommandResult( Player, command.Result, command );
					return;
				}
			}

			// distribute the result only for players that are allowed to have control
			FillCommandResult( command.Result, Player );
		}

		private static void FillCommandResult( IPlayerCommandResult result, Player player )
		{
			result.Position = player.Transform.position;
			result.Euler = new Vector3(0, player.Transform.eulerAngles.y, 0);
			result.Velocity = player.Motion.Velocity;
			result.SwimHeight = player.Motion.SwimHeight;
			result.ParentTransformId = player.GetParentTransformId();
			unchecked
			{
				// The motion type travels as one byte. unchecked keeps an out-of-range value from
				// throwing, and ApplyCommandResult casts it back through byte.
				result.MotionType = (int) (byte) player.Motion.Type;
			}
		}

		private static void ApplyCommandResult( Player player, IPlayerCommandResult result, /*deprecated*/PlayerCommand cmd )
		{
			//if sitting player is sitting, we dont change the position
			//note: not sure if we dont need to update transform for remote/proxy players?
			if ( !( player.TemporaryState is SittingPlayerState ) )
			{
				player.Transform.position = result.Position;
				player.Transform.eulerAngles = result.Euler;
				player.Motion.Velocity = result.Velocity;
			}
			player._SetParentTransformId( result.ParentTransformId );
			unchecked
			{
				player.Motion.Type = (MotionType) (byte) result.MotionType;
			}
			player.Motion.SwimHeight = result.SwimHeight;
			player._LoadDataFromTransform();
		}

		private void ClampPlayerPosition( Player player )
		{
			// Only a drop of more than 20 units below the aligned position triggers a 2-unit lift.
			// For example, aligned y 50 and player y 25 move the player to y 27.
			if ( _alignedPositon != null && _alignedPositon.Value.y - player.Position.y > 20 )
			{
				// Reposition the player upwards by a small amount without affecting the x and z components, so that
				// the appearance is barely affected.

				Vector3 position = player.Position;
				position.y += 2;
				player._SetGlobalPosition( position, true );
			}
		}

		private void Update()
		{
			if ( _player == null )
				return;
			if ( IsClientProxy )
			{
				// LoadDataFromTransform ensures that inapplicable changes of a proxy players will not quickly override the actual
				// movement of sight, limbs and vehicles
				_player._LoadDataFromTransform();
			}
		}

		public override void OnEvent( BoltGenericUnitScopedEvent evt )
		{
			if ( _player != null )
			{
				UnitScopedUnreliableEvent payload = (UnitScopedUnreliableEvent)evt.Payload;
				payload.Execute( _player );
			}
		}

		public bool IsLocal
		{
			get
			{
				return Player.IsLocal;
			}
		}
		public bool IsClientProxy
		{
			get
			{
				return ylands.g.IsClient && !Player.IsLocal;
			}
		}
	}
}
