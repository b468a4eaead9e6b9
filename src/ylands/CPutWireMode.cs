using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// Wiring mode of the energy linker: the first click picks the port the player aims at, the
    /// second click on another port asks the master to connect the two; the secondary button
    /// cancels a started wire, or severs the wire of the aimed port. While a wire is started the
    /// aimed port is checked the way the master will check it, plus the line of sight and the
    /// ports' angle, and the result is shown as a hint.
    /// </summary>
    public class CPutWireMode : CSystemComponentBase<CPutWireMode>, InputSink
    {
        public enum State
        {
            NoClick,
            OneClick
        }

        public enum EnergyStreamState
        {
            ValidTarget,
            InvalidTarget,
            BlockedTarget,
            TooFarTarget,
            HighAngleTarget,
            LoopInNetwork,
            DifferentStorages
        }

        public bool IsActive { get; private set; }
        public State CurrentState { get; private set; }
        public EnergyStreamState CurrentStreamError { get; private set; }

        /// <summary>
        /// The port the player aims at.
        /// </summary>
        public EnergyNetworkPort FocusedPort { get; private set; }

        /// <summary>
        /// Of the ports sharing the aimed socket, the one a click would use.
        /// </summary>
        public EnergyNetworkPort AliasedConnectPort { get; private set; }

        public bool CanSeverConnection
        {
            get { return FindConnectedAlias(FocusedPort) != null; }
        }

        Item _linker;
        EnergyNetworkPort _firstPort;
        readonly List<EnergyNetworkPort> _aliases = new List<EnergyNetworkPort>();

        /// <summary>
        /// The editor's linker tool passes no item and feeds the input itself.
        /// </summary>
        public void Enable(Item linker)
        {
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
                g.InputFocus.PushSink(this);

            _linker = linker;
            IsActive = true;
            ResetWire();
        }

        public void Disable()
        {
            g.InputFocus.PopSink(this);
            IsActive = false;
            _linker = null;
            ResetWire();
        }

        /// <summary>
        /// Primary click: starts a wire on the aimed port or finishes it there.
        /// </summary>
        public void ActionAdd()
        {
            if (AliasedConnectPort == null)
                return;

            if (CurrentState == State.NoClick)
            {
                if (AliasedConnectPort.IsConnected)
                    return;
                _firstPort = AliasedConnectPort;
                CurrentState = State.OneClick;
            }
            else if (CurrentStreamError == EnergyStreamState.ValidTarget)
            {
                CmdEnergyConnectPorts.Fire(_firstPort, AliasedConnectPort);
                ResetWire();
            }
            LocalCallbacks.OnEnergyPortSelectionChanged.Invoke();
        }

        /// <summary>
        /// Secondary click: drops a started wire, or severs the aimed port's wire. Returns whether
        /// the click was used.
        /// </summary>
        public bool ActionRemove()
        {
            if (CurrentState == State.OneClick)
            {
                ResetWire();
                LocalCallbacks.OnEnergyPortSelectionChanged.Invoke();
                return true;
            }

            var connected = FindConnectedAlias(FocusedPort);
            if (connected == null)
                return false;

            CmdEnergySeverConnection.Fire(connected);
            LocalCallbacks.OnEnergyPortSelectionChanged.Invoke();
            return true;
        }

        void ResetWire()
        {
            CurrentState = State.NoClick;
            CurrentStreamError = EnergyStreamState.InvalidTarget;
            _firstPort = null;
        }

        void Update()
        {
            if (!IsActive || g.Player == null)
                return;

            // The mode ends when the linker is put away or breaks.
            if (_linker != null && (_linker.IsBroken || g.Player.ActiveItem != _linker))
            {
                Disable();
                return;
            }

            // The wire is given up when its first node is gone.
            if (_firstPort != null && _firstPort.Node.Entity.World == null)
                ResetWire();

            FocusedPort = FindAimedPort();
            AliasedConnectPort = SelectAlias(FocusedPort);
            CurrentStreamError = CurrentState == State.OneClick && AliasedConnectPort != null
                ? CheckStream(_firstPort, AliasedConnectPort)
                : EnergyStreamState.InvalidTarget;
        }

        /// <summary>
        /// The port nearest to the point hit by the view ray (the mouse ray in the editor).
        /// </summary>
        EnergyNetworkPort FindAimedPort()
        {
            var camera = Camera.main;
            if (camera == null)
                return null;

            Ray ray = CGameModeManager.Instance.HasPlayerCharacterForm()
                ? camera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f))
                : camera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, CmdEnergyConnectPorts.STREAM_LENGTH))
                return null;

            var script = hit.collider.GetComponentInParent<CEntityScript>();
            if (script == null || script.Entity == null)
                return null;

            var node = script.Entity.GetModule<EnergyNetworkNode>();
            if (node == null)
                return null;

            EnergyNetworkPort nearest = null;
            float nearestSqr = float.MaxValue;
            foreach (var port in node.Ports)
            {
                if (port.Transform == null)
                    continue;
                float sqr = (port.Transform.position - hit.point).sqrMagnitude;
                if (sqr < nearestSqr)
                {
                    nearest = port;
                    nearestSqr = sqr;
                }
            }
            return nearest;
        }

        /// <summary>
        /// Starting a wire takes a free alias; finishing takes one the first port can connect to.
        /// </summary>
        EnergyNetworkPort SelectAlias(EnergyNetworkPort port)
        {
            if (port == null)
                return null;

            _aliases.Clear();
            port.CollectAliasedPorts(_aliases);
            foreach (var alias in _aliases)
            {
                if (CurrentState == State.NoClick && !alias.IsConnected)
                    return alias;
                if (CurrentState == State.OneClick && CmdEnergyConnectPorts.CanConnect(_firstPort, alias) == CmdEnergyConnectPorts.RC.OK)
                    return alias;
            }
            return port;
        }

        EnergyNetworkPort FindConnectedAlias(EnergyNetworkPort port)
        {
            if (port == null)
                return null;

            _aliases.Clear();
            port.CollectAliasedPorts(_aliases);
            foreach (var alias in _aliases)
            {
                if (alias.IsConnected)
                    return alias;
            }
            return null;
        }

        static EnergyStreamState CheckStream(EnergyNetworkPort from, EnergyNetworkPort to)
        {
            switch (CmdEnergyConnectPorts.CanConnect(from, to))
            {
                case CmdEnergyConnectPorts.RC.OK:
                    break;
                case CmdEnergyConnectPorts.RC.PORTS_TOO_FAR:
                    return EnergyStreamState.TooFarTarget;
                case CmdEnergyConnectPorts.RC.CREATES_CYCLE:
                    return EnergyStreamState.LoopInNetwork;
                case CmdEnergyConnectPorts.RC.DIFFERENT_STORAGES:
                    return EnergyStreamState.DifferentStorages;
                default:
                    return EnergyStreamState.InvalidTarget;
            }

            Vector3 a = from.Transform.position;
            Vector3 b = to.Transform.position;
            if (!WithinAngle(from, b - a) || !WithinAngle(to, a - b))
                return EnergyStreamState.HighAngleTarget;

            // Anything but the two nodes themselves between the ports blocks the wire.
            RaycastHit hit;
            if (Physics.Linecast(a, b, out hit) && !BelongsTo(hit.collider, from) && !BelongsTo(hit.collider, to))
                return EnergyStreamState.BlockedTarget;

            return EnergyStreamState.ValidTarget;
        }

        /// <summary>
        /// A constrained port takes wires within half its angle of the way it faces.
        /// </summary>
        static bool WithinAngle(EnergyNetworkPort port, Vector3 direction)
        {
            if (port.Constraint == PortAngleConstraint.ANGLE_NO_CONSTRAINT)
                return true;
            return Vector3.Angle(port.Transform.forward, direction) <= (int)port.Constraint * 0.5f;
        }

        static bool BelongsTo(Collider collider, EnergyNetworkPort port)
        {
            var script = collider.GetComponentInParent<CEntityScript>();
            return script != null && script.Entity == port.Node.Entity;
        }

        #region InputSink
        public bool ProcessInput(FrameInput input)
        {
            CControls.Instance.ActiveController.PutWireMode(input);
            return true;
        }

        public bool HasCursor
        {
            get { return CGameModeManager.Instance.IsCursorForced(); }
        }

        public void OnFocusChange(InputSinkFocusChange change)
        {
        }
        #endregion
    }
}
