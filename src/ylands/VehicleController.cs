using UnityEngine;
using System.Collections.Generic;
using ylands.mp;

namespace ylands
{
	//=============================================================================
	public class VehicleController : Bolt.EntityEventListener<IVehicleState>
	{
		//===============================================================================================
		//###<< Variables Declaration >>###

		protected Vehicle	_vehicle;
		Queue<FrameInput>	_input = new Queue<FrameInput>();

		int					_lastFrameProcessed;
		bool				_inputQueueInstalled;

		public Vehicle Vehicle {
			get { return _vehicle; }
		}


		//###<< Methods >>###	

		//===============================================================================================
		public override void Attached()
		{
			CharacterController characterController = this.GetComponent<CharacterController>();
			characterController.center = new UnityEngine.Vector3(0, characterController.center.y, 0);

			state.SetTransforms(
				state.Transform,
				this.transform
			);

			state.SetAnimator(this.GetComponent<Animator>());
			
			// The attach token is expected to be a SpawnPayloadToken. If the entity has not
			// arrived yet, initialization waits for the arrival callback.
			Bolt.IProtocolToken token = entity.attachToken;
			var unitIdToken = (SpawnPayloadToken)token;
			
			var id = unitIdToken.EntityId;
			var unit = g.World.GetEntity(id) as Unit;
			
			if (unit != null)
			{
				InitializeWithData(unit);
			}
			else
			{
				// Add callback
				ClientAwaitEntityArrival.AddUnitCallback(id, InitializeWithData);
			}
		}

		void InitializeWithData(Unit unit)
		{
			// Assign gameobject to the unit:
			if(g.IsClient)
			{
				// On clients the unit takes the game object Bolt already spawned instead of
				// creating its own.
				unit.GOFactory = new MockEntityGameObjectFactory(this.entity.gameObject);
				unit.UAssignGO();
			}
			
			_vehicle = (Vehicle)unit;

			// This code should work both for client & server.
		}

		//===============================================================================================
		public override void Detached()
		{
			if(g.IsClient)
			{
				if(_vehicle != null)
				{
					_vehicle.URemoveGO();
				}
				else
				{
					// The entity never arrived, so the pending arrival callback is dropped to keep
					// it from firing after detach.
					ClientAwaitEntityArrival.RemoveUnitCallback(
						((SpawnPayloadToken)entity.attachToken).EntityId,
						InitializeWithData);
				}
			}
		}
		
		//===============================================================================================
		public override void ControlGained()
		{
		}
		//===============================================================================================
		public override void ControlLost()
		{
			InstallInputQueue(false);	
		}

		//===============================================================================================
		void InstallInputQueue(bool install)
		{
			// Installing or removing twice in a row does nothing, so the queue is registered with
			// the collector at most once.
			if (install == this._inputQueueInstalled) {
				return;
			}
			if (install) {
				CSingleton<CFrameInputCollector>.Instance.AddInputQueue(_input);
			}
			else {
				CSingleton<CFrameInputCollector>.Instance.RemoveInputQueue(_input);
			}
			this._inputQueueInstalled = install;
		}

		//===============================================================================================
		public override void SimulateController()
		{
			if(g.IsGameReady == false || this._vehicle == null)
			{
				return;
			}

			// Only the local driver feeds real input. Everyone else sends a motion command that
			// carries only the driver's aim, or nothing when there is no driver.
			if (_vehicle.ControllingPlayer != null && _vehicle.ControllingPlayer.IsLocal)
			{
				InstallInputQueue(true);
				SimulateLocalController();
			}
			else
			{
				var input = new CmdOnlyMotion();
				if (_vehicle.ControllingPlayer != null)
				{
					input.MovementInput.CameraPitch_eulerX =
						_vehicle.ControllingPlayer.AimPitch_X;
					input.MovementInput.CameraYaw_eulerY =
						_vehicle.ControllingPlayer.AimYaw_Y;
				}
				
				this.SubmitCommand(input);
			}
		}

		//===============================================================================================
		private void SimulateLocalController()
		{
			FrameInput input = CFrameInputCollector.GetNextInput(_input, ref _lastFrameProcessed);

			if (input == null) {
				return;
			}

			var data = new CmdOnlyMotion();
			var instructions = default(MovementInstructions);

			if (_vehicle.VehicleControls == null)
				_vehicle.Script.UpdateVehicleControls();

			instructions = g.ActorControl
				.ProcessInputIntoMovementInstructions(input,
					                                 PlayerController.bProcessLocalActorPlayerControlHack);

			instructions.WaveSimulationTime = input.WaveSimTime;
			
			data.MovementInput = instructions;
			this.SubmitCommand(data);
		}

		//===============================================================================================
		void SubmitCommand(IControlCommand inputCommand)
		{
			inputCommand.FrameOfIssue = Time.frameCount;
			if (this._vehicle.ControllingPlayer != null)
			{
				inputCommand.Issuer = _vehicle.ControllingPlayer;
			}
			
			var cmdData = VehicleCommand.Create();
			cmdData.Token = (Bolt.IProtocolToken)inputCommand;
			entity.QueueInput(cmdData);
		}

		//===============================================================================================
		public override void ExecuteCommand(Bolt.Command cmd, bool resetState)
		{
			var cmdData = cmd as VehicleCommand;

			// A reset applies the authoritative result to the vehicle and returns without
			// simulating.
			if (resetState) {
				// ResetState - apply the result:
				ApplyCommandResult(_vehicle, cmdData.Result);
				return;
			}

			// No resetState - executing a simulated command received from server:
			FillCommandResult(cmdData.Result, _vehicle, _vehicle);

			var data = ((Bolt.INetworkCommandData) cmdData.Input).Token as CmdOnlyMotion;
			
			if (cmdData.IsFirstExecution)
			{
				// Player aiming:
				if (_vehicle.ControllingPlayer != null)
				{
					Player player = _vehicle.ControllingPlayer;
					IPlayerState state = player.BoltScript
						? player.BoltScript.GetState<IPlayerState>()
						: null;
					// The aim is taken from the input only on the first execution, so resimulated
					// commands do not apply it again.
					PlayerController.SetAimVectorFromInput(ref data.MovementInput, _vehicle.ControllingPlayer, state);
				}
			}

			if (g.IsMaster) {
				try {
					// On the master, a position that fails validation is not accepted. The result
					// filled above is written back to the vehicle and the command stops there. An
					// exception here is logged and the command goes on.
					if (!PlayerController.IsValidPosition(_vehicle, cmdData.Result.Position, true))
					{
						// Error from console, invalid position. We need to apply command result
						// from entity with invalid position:
						ApplyCommandResult(_vehicle, cmdData.Result);
						return;
					}
				} catch (System.Exception e) {
					Debug.LogError("Exception in ExecutePlayerCommand.ClampPosition");
					Debug.LogException(e);
				}
			}

			// Fill in the result:
			FillCommandResult(cmdData.Result, _vehicle, _vehicle);
		}

		protected static void FillCommandResult(IVehicleCommandResult result, Vehicle vehicle, Entity entity)
		{
			result.Position = vehicle.Transform.position;
			result.Velocity = vehicle.Script.Motion.Velocity;
			result.SwimHeight = vehicle.Script.Motion.SwimHeight;

			var euler = entity.Transform.eulerAngles;
			result.Euler = new Vector3(0, euler.y, 0);
		}

		protected static void ApplyCommandResult(Vehicle vehicle, IVehicleCommandResult result)
		{
			Transform t = vehicle.Transform;
			t.position = result.Position;
			t.eulerAngles = result.Euler;
			vehicle.Script.Motion.Velocity = result.Velocity;
			vehicle.Script.Motion.SwimHeight = result.SwimHeight;
			// After the transform is set, the data fields are synced from it. The driver is then
			// resynced too, because it is parented under the vehicle.
			vehicle._LoadDataFromTransform();

			// this is pretty shitty but it's the right way to do it
			// - first, we set the transform to where it should be
			// - then we sync from the transform to data fields
			// - then the car script updates the local GO position in LateUpdate to whatever
			//   the physics say is necessary
			// - our LateUpdate takes the the data position and applies it (going back to where the CC wants to see it)
			// - in this frame, in the sim, we don't try to move anymore because didn't use the mover this time
			if (vehicle.ControllingPlayer != null
				&& vehicle.ControllingPlayer.Transform
			) {
				// load the correct position
				vehicle.ControllingPlayer._LoadDataFromTransform();
			}
		}


		// Applies the position from the data fields that were overriden in car script.
		// See LoadDataFromTransform.
		void LateUpdate() {
			// Resetting the local offset every frame keeps the driver fixed to the anchor whatever
			// the controller moved.
			if (_vehicle != null
				&& _vehicle.ControllingPlayer != null
				&& _vehicle.ControllingPlayer.Transform
			) {
				// undo the CC correction
				_vehicle.ControllingPlayer.Transform.localPosition = UnityEngine.Vector3.zero;
				_vehicle.ControllingPlayer.Transform.localEulerAngles = UnityEngine.Vector3.zero;
			}
		}

		void UpdateVehicleAnimator() {
			_vehicle.Script.SynchronizeAnimation();
		}
	}
}
