/*
 * Puts the editor in wire-linking mode: the selection is cleared, input goes to the shared wire
 * putter, and the energy simulation is rerun after clicks so wire changes show up. The tool stays
 * active after confirm and records no history point. Cancelling is refused while a port is focused
 * or a wire click is in progress.
 */
using UnityEngine;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class EnergyLinkerTool : Tool
    {
        private InputSink _putWireSink;
        private EnergyNetworkFlowContext _networkContext;
        /// <summary>
        /// Countdown of extra simulation frames. It starts at 0, so the first frame runs one
        /// simulation and then the count drops to -1.
        /// </summary>
        private int _simulateEnergyNextNFrames = 0;

        public EnergyLinkerTool(GenesysEditor editor)
            : base(editor)
        {
            editor.SetSelection(null, false);
            _putWireSink = g.WirePutter;

            g.WirePutter.Enable(null);

            _networkContext = new EnergyNetworkFlowContext();
        }

        public override bool ProcessInput(FrameInput input)
        {
            bool result = _putWireSink.ProcessInput(input);

            // After a tap sets this to 2, the next three frames each simulate (2, 1, then 0 each
            // pass the test) before the count drops to -1 and stops.
            if (_simulateEnergyNextNFrames >= 0) {
                _simulateEnergyNextNFrames--;
                g.World._energySimulation.Simulate(_networkContext);
            }
            // The tap frame runs one simulation here, on top of any the countdown already ran this
            // frame.
            if (input.EvtTap(ActionTrigger.EDITOR_PRIMARY_ACTION) || input.EvtTap(ActionTrigger.EDITOR_SECONDARY_ACTION))
            {
                g.World._energySimulation.Simulate(_networkContext);
                _simulateEnergyNextNFrames = 2;
            }

            return result;
        }

        internal override void Cancel()
        {
            g.WirePutter.Disable();
        }

        /// <summary>
        /// False keeps the linker active after a confirm, so several wires can be placed in a row.
        /// </summary>
        protected override bool PopToolAfterConfirm()
        {
            return false;
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            return null;
        }

        internal override bool CanCancel()
        {
            return CPutWireMode.Instance.FocusedPort == null && CPutWireMode.Instance.CurrentState == CPutWireMode.State.NoClick;
        }

        protected override bool ConfirmImpl()
        {
            return true;
        }
    }
}
