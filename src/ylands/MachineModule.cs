/*
 * Manages player control of machines. A player asks to let go by queuing
 * CmdReleaseMachineControls. The master answers with WuReleaseControlMachine, which applies at
 * once and is dispatched to clients; WuStartControlMachine does the reverse and binds a player to
 * a machine. The link is held both ways, in Machine.ControllingPlayer and Player.UsedMachine, and
 * the two updates set and clear it together. For the local player the updates also switch the
 * camera and toggle MachineOperatingMode, a singleton input sink that sends input, primary-button
 * calls and hints to the current machine. Machine keeps its X and Y rotation in two entity
 * properties that MachineFacet reserves.
 */
using System.Collections.Generic;
using UdpKit;
using UnityEngine;
using UnityEngine.UI;

namespace ylands {
  using gui;
  using persistence;

  public class CmdReleaseMachineControls : ControlCommandBase<CmdReleaseMachineControls> {
    public sealed class Response : EmptyResponseBase<Response, CmdReleaseMachineControls> {}

    public Yuid Machine;

    public static void Fire(Machine machine) {
      IControlCommand.EnqueueLocal(new CmdReleaseMachineControls {
        Machine = machine.Entity.Uid,
      });
    }

    /// <summary>
    /// On the master, a missing entity or a missing Machine module is ignored. The finally block
    /// always sends the Response, even after an exception.
    /// </summary>
    public override void ExecuteMaster(Player player) {
      try {
        var entity = g.World.GetEntity(Machine);
        if (entity != null) {
          var machine = entity.GetModule<Machine>();
          if (machine != null) {
            WuReleaseControlMachine.Fire(machine);
          }
        }
      } catch (System.Exception e) {
        Debug.LogError(IControlCommand.ComposeExecutionErrorReport(this, e));
      } finally {
        Response.Fire(this);
      }
    }

    /// <summary>
    /// Read and Write must mirror each other: base data first, then the machine id as a uint.
    /// </summary>
    public override void Read(UdpPacket d) {
      base.Read(d);
      Machine = new Yuid(d.ReadUInt());
    }

    public override void Write(UdpPacket s) {
      base.Write(s);
      s.WriteUInt(Machine.Value);
    }
  }

  public abstract class Machine : PermanentModuleBase {

    /// <summary>
    /// Offsets into the module's property block: ROTATION_X is slot 0, ROTATION_Y is slot 1, and
    /// _COUNT reserves 2 slots.
    /// </summary>
    public enum Properties {
      _BEGIN = 0,

      ROTATION_X = 0,
      ROTATION_Y = _BEGIN+1,

      _END = 2,
      _COUNT = _END - _BEGIN
    }
    
    public bool FpsMode { get; set; }
    /// <summary>
    /// Assigned in OnGoAttached. The same delegate instance is added to the controller's
    /// OnDisconnect in WuStartControlMachine.Apply and removed in WuReleaseControlMachine.Apply.
    /// </summary>
    public System.Action<Player> OnDisconnectAction;
    public System.Action<bool> OnAliveStateChangedDelegate;

    public MachineFacet Facet { get; set; }

    public float XAngle {
      get { return GetProperty((int)Properties.ROTATION_X); }
      private set { SetProperty((int)Properties.ROTATION_X, value); }
    }

    public float YAngle {
      get { return GetProperty((int)Properties.ROTATION_Y); }
      private set { SetProperty((int)Properties.ROTATION_Y, value); }
    }

    public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
      // Reserves _COUNT property slots starting at the given offset, which is advanced past them.
      _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, (int)Properties._COUNT);
    }
    
    #region Runtime Params

    public bool IsControlled {
      get { return ControllingPlayer != null; }
    }
    
    public float CurrentXRotationModifier {
      set;
      get;
    }

    public float CurrentYRotationModifier {
      set;
      get;
    }
    
    public Player ControllingPlayer {
      set;
      get;
    }

    #endregion Runtime Params
    
    #region Method
    /// <summary>
    /// The argument is ignored. The call goes through the local operating mode, so it releases
    /// whichever machine the local player operates, which may not be this one.
    /// </summary>
    public void OnPlayerDeath(bool dummy) {
      g.MachineOperatingMode.ReturnControlsToPlayer();
    }

    public override void OnGoAttached() {
      base.OnGoAttached();
      OnDisconnectAction = OnDisconnect;
    }

    public void OnDisconnect(Player player) {
      // Only the disconnect of the current controller releases the machine.
      if (player == ControllingPlayer) {
        ReturnControlsToPlayer();
      }
    }

    /// <summary>
    /// Queues a request only; ControllingPlayer is cleared later, when the master's release update
    /// is applied.
    /// </summary>
    public void ReturnControlsToPlayer() {
      if (IsControlled) {
        CmdReleaseMachineControls.Fire(this);
      }
    }

    public void SetRotation(float rotationX, float rotationY) {
      XAngle = rotationX;
      YAngle = rotationY;
      // Both angles are flushed together after they are set.
      Entity.FlushPropertyChanges(Entity);
    }

    public override void OnRemovedFromWorld() {
      // Returns controls when the local operating mode is still active even though the local
      // player's UsedMachine is already cleared.
      if (g.MachineOperatingMode.IsActive && g.Player.UsedMachine == null) {
        g.MachineOperatingMode.ReturnControlsToPlayer();
      }
    }

    public override bool HandleEvent(string evt, object data) {
      // On death, disintegration or kill of a controlled machine, only the master fires the
      // release update, while every peer runs ClearOnDestroy. The event is still passed to the
      // base class.
      if (evt == "_int.died"
          || evt == "_int.disintegrate"
          || evt == "_int.kill") {
        if (IsControlled) {
          if (g.IsMaster) {
            WuReleaseControlMachine.Fire(this);
          }
          ClearOnDestroy();
        }
      }
      return base.HandleEvent(evt, data);
    }

    public virtual void ClearOnDestroy() {

    }
    
    #region Simulation
    public abstract bool HasPrimaryAction();
    public abstract bool ShowProgressBar { get; }
    public abstract bool ShowReticle { get; }
    public abstract Transform GetControlledPivotXTransform();
    public abstract Transform GetControlledPivotYTransform();
    public abstract Transform GetCameraPositionTransform(bool forceThirdPerson = false);
    public abstract bool CanReleaseControls();
    public abstract void HandleInput(MovementInstructions instructions, float dt, bool firstTime);
    public abstract bool CanControlMachineNow(Player player);
    public abstract bool PrimaryActionHold();

    public virtual void PrimaryButtonStart() {}
    public virtual void PrimaryButtonEnd() {}
    public virtual void PrimaryButtonTap() {}
    public virtual string GetPrimaryActionHint() { return string.Empty; }
    public virtual string GetSecondaryActionHint() { return string.Empty; }
    public virtual void OnStartOperatingCheck() {}
    public virtual string GetCantControlWarning() { return string.Empty; }
    public virtual List<Entity> DontHideEntitiesList() { return new List<Entity>(); }
    public virtual void Reload() {}

    #endregion Simulation
    #endregion Method
  }

  public abstract class MachineFacet : EntityPrototypeFacet {
    /// <summary>
    /// Matches Machine.Properties._COUNT so that instances reserve the slots the rotation
    /// properties use.
    /// </summary>
    public override int ReservedPropertyCount { get { return (int)Machine.Properties._COUNT; }}
    public bool ShowCrosshair = false;
    public bool CanBeXRotated = false;
    public bool CanBeYRotated = false;
    public float xRotationLimit;
    public float yRotationLimit;
  }

  /// <summary>
  /// Local-only mode for the machine the local player operates. Most calls fall back to a neutral
  /// default when no machine is set, but the crosshair and progress-bar properties require one.
  /// </summary>
  public class MachineOperatingMode : CSingleton<MachineOperatingMode>, IOrderlyInitialized, InputSink {
    public bool IsActive { get; set; }
    public bool IsCrosshairEnabled { get { return _machine.Facet.ShowCrosshair; } }
    public bool ShowProgressBar { get { return _machine.ShowProgressBar; } }

    Machine _machine = null;
    Text _guiDisplay = null;
    bool _forceFPS = false;

    /// <summary>
    /// The input sink is pushed only when the game mode has a player character form.
    /// ToggleFPSMode(true) then sets the first-person flag from the previous camera unless FPS is
    /// forced.
    /// </summary>
    public void Enable(Machine machine) {
      g.Placer.Disable(false, false);
      if(CGameModeManager.Instance.HasPlayerCharacterForm())
        g.InputFocus.PushSink(this);

      IsActive = true;
      _machine = machine;
      ToggleFPSMode(true);
      YGUIIneractionHintManager.Instance.ForceRefresh();
    }

    public void Disable() {
      // The sink is popped and the machine cleared unconditionally, even if Enable never pushed
      // the sink.
      g.InputFocus.PopSink(this);

      IsActive  = false;
      _machine     = null;
      YGUIIneractionHintManager.Instance.ForceRefresh();
    }


    public void ReturnControlsToPlayer() {
        if(_machine != null)
            _machine.ReturnControlsToPlayer();
    }

    public bool IsReadyToLeave() {
        if(_machine != null)
            return _machine.CanReleaseControls();
        return true;
    }

    public void MachinePrimaryButtonTap() {
        if(_machine != null)
            _machine.PrimaryButtonTap();
    }

    public void MachinePrimaryButtonStart() {
        if(_machine != null)
            _machine.PrimaryButtonStart();
    }

    public void MachinePrimaryButtonEnd() {
        if(_machine != null)
            _machine.PrimaryButtonEnd();
    }

    public bool MachineHasPrimaryAction() {
        if(_machine != null) {
            return _machine.HasPrimaryAction();
        }
        return false;
    }

    public bool PrimaryActionHold()
    {
        if (_machine != null)
        {
            return _machine.PrimaryActionHold();
        }
        return false;
    }

    public string GetMachinePrimaryActionHint() {
        if(_machine != null) {
            return _machine.GetPrimaryActionHint();
        }
        return string.Empty;
    }

    public string GetMachineSecondaryActionHint() {
        if(_machine != null) {
            return _machine.GetSecondaryActionHint();
        }
        return string.Empty;
    }

    public void Reload() {
        if(_machine != null) {
            _machine.Reload();
        }
    }

    void InitGUIDisplay() {
      if(!_guiDisplay) {
        // Looks up the shared progress text by object name once and caches it.
        _guiDisplay = GameObject.Find("GenericProgressInfoText").GetComponent<Text>();
      }
    }

    public bool ForceFPS {
      get { return _forceFPS; }
      // Forcing FPS with a machine set shows the localized warning, if the display is hidden, and
      // turns on the machine's FPS mode. Unforcing hides the display only when it still shows that
      // warning, so other messages stay visible.
      set {
        _forceFPS = value;
        if(!_guiDisplay) {
          InitGUIDisplay();
        }

        if(_machine != null && value) {
          if(!_guiDisplay.enabled) {
            _guiDisplay.enabled = true;
            _guiDisplay.text = LanguageManager.Instance.GetTextValue("machines.generalwarning.fpsmodeforced");
          }
          _machine.FpsMode = _forceFPS;
        } else if(!value && _guiDisplay.text == LanguageManager.Instance.GetTextValue("machines.generalwarning.fpsmodeforced")) {
          _guiDisplay.enabled = false;
        }
      }
    }

    /// <summary>
    /// Three cases: forced FPS always sets true; forcecheck copies whether the previous camera was
    /// FPS; otherwise the current flag is flipped.
    /// </summary>
    public void ToggleFPSMode(bool forcecheck = false) {
        if(_machine != null) {
            if(ForceFPS) {
              _machine.FpsMode = true;
            }else if(forcecheck) {
              _machine.FpsMode = g.CameraMgr.PreviousCamera.GetCameraType() == CCameraManager.ECameraType.FPS;
            }else
              _machine.FpsMode = !_machine.FpsMode;
        }
    }

    #region interface InputSink
    /// <summary>
    /// Always returns true, so input is consumed here and handed to the active controller's machine
    /// handling.
    /// </summary>
    public bool ProcessInput(FrameInput input) {
      CControls.Instance.ActiveController.MachineOperatingMode(input);
      return true;
    }

    public bool HasCursor {
      get { return CGameModeManager.Instance.IsCursorForced(); }
    }
    #endregion

    public void OnFocusChange(InputSinkFocusChange change) {}

    #region interface IOrderlyInitialized
    public void OIAwake() {
      SingletonInit(this);
    }

    public void OIDestroy() {
      SingletonDestroy();
    }
    #endregion
  }
  
  public class WuReleaseControlMachine : EntityScopedWorldUpdateBase {
    public Yuid ControlledMachine;

    /// <summary>
    /// Dispatches the update to others and applies it locally right away.
    /// </summary>
    public static void Fire(Machine machine) {
      WorldUpdate.Dispatch(new WuReleaseControlMachine {
        ControlledMachine = machine.Entity.Uid,
      });
      Apply(machine);
    }
    
    protected override void DoSerialize(ylands.persistence.BinarySerializer s)
    {
        base.DoSerialize(s);
        s.Write(ControlledMachine);
    }

    protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
    {
        base.DoDeserialize(d);
        ControlledMachine = new Yuid(d.ReadUInt());
    }

    /// <summary>
    /// Clients apply the release only if the machine entity and its Machine module still exist.
    /// </summary>
    public override bool UpdateClientState(ClientGameState state) {
      var entity = g.World.GetEntity(ControlledMachine);
      if (entity != null) {
        var machine = entity.GetModule<Machine>();
        if(machine != null)
          Apply(machine);
      }
      return base.UpdateClientState(state);
    }
    
    public static void Apply(Machine machine) {
      // Does nothing when no one controls the machine, so applying twice is harmless.
      if (machine.ControllingPlayer == null) {
        return;
      }

      machine.ControllingPlayer.Motion.Type = MotionType.FREE_FALL;
      machine.ControllingPlayer.UsedMachine = null;
      // Only the local player's camera, GUI, equipment and operating mode are restored; remote
      // peers only reset the motion type and the links.
      if (machine.ControllingPlayer.IsLocal) {
        g.CameraMgr.ActivateCameraType(g.CameraMgr.PreviousCamera.GetCameraType(),
                                       machine.ControllingPlayer.Transform);
        YGUICanvas.Instance.EnableMachineOperationMode(false);
        machine.ControllingPlayer.HoldingWeapon();
        machine.ControllingPlayer.HoldingTool();
        g.MachineOperatingMode.Disable();
      }
      // The handler is removed and ControllingPlayer cleared last, because every earlier line
      // reads ControllingPlayer.
      machine.ControllingPlayer.OnDisconnect -= machine.OnDisconnectAction;
      machine.ControllingPlayer = null;
    }
  }

  public class WuStartControlMachine : EntityScopedWorldUpdateBase {
    public Yuid ControlledMachine;
    public Yuid MachineOwner;
    
    public static void Fire(Machine machine, Player newMaster) {
      WorldUpdate.Dispatch(new WuStartControlMachine {
        MachineOwner = newMaster.Uid,
        ControlledMachine = machine.Entity.Uid
      });
      Apply(machine, newMaster);
    }
    
    /// <summary>
    /// The machine id is written before the owner id; DoDeserialize reads them in the same order.
    /// </summary>
    protected override void DoSerialize(ylands.persistence.BinarySerializer s)
    {
        base.DoSerialize(s);
        s.Write(ControlledMachine);
        s.Write(MachineOwner);
    }

    protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
    {
        base.DoDeserialize(d);
        ControlledMachine = new Yuid(d.ReadUInt());
        MachineOwner = new Yuid(d.ReadUInt());
    }

    public override bool UpdateClientState(ClientGameState state) {
      // The start is applied only when both the player and the machine entity resolve.
      var player = g.World.GetEntity(MachineOwner) as Player;
      var entity = g.World.GetEntity(ControlledMachine);
      if (entity != null && player != null) {
        var machine = entity.GetModule<Machine>();
        if(machine != null)
          Apply(machine, player);
      }
      return base.UpdateClientState(state);
    }
    
    static void Apply(Machine machine, Player player) {
      // For the local player the rotation camera gets its machine and pivot transforms before it
      // is activated at the machine's camera position.
      if (player.IsLocal) {
        g.CameraMgr.RotationCam.ControlledMachine = machine;
        g.CameraMgr.RotationCam.XTransformToRotate = machine.GetControlledPivotXTransform();
        g.CameraMgr.RotationCam.YTransformToRotate = machine.GetControlledPivotYTransform();
        g.CameraMgr.ActivateCameraType(CCameraManager.ECameraType.Rotation,
                                       machine.GetCameraPositionTransform(), alignWithTrackedTransform: true);
        g.MachineOperatingMode.Enable(machine);

        YGUICanvas.Instance.EnableMachineOperationMode(true);
      }
      // Runs on every peer: links player and machine both ways, subscribes the disconnect handler,
      // refreshes held equipment, then runs the machine's start check.
      player.Motion.Type = MotionType.OPERATING_MACHINE;
      player.UsedMachine = machine;
      machine.ControllingPlayer = player;
      player.OnDisconnect += machine.OnDisconnectAction;
      player.HoldingWeapon();
      player.HoldingTool();
      machine.OnStartOperatingCheck();
    }
  }
}
