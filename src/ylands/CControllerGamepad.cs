/*
 * Turns gamepad stick and button readings into controller state and per-frame movement flags.
 * PollState polls every binding, the Back button and both sticks, and stores the stick vectors in
 * the inherited axis fields. It returns true on any activity. GetMovementFlags later passes the
 * stored left-stick vector to a DiscreteControlsGamepad, which it shares with HorseControls, and
 * then routes to horse, vehicle or on-foot handling. DoCameraMotion turns the secondary-axis
 * vector in FrameInput into camera rotation.
 */
using System;
using System.Linq;

using UnityEngine;

using ylands.gui;

namespace ylands
{
    public class CControllerGamepad : CController
    {
        private GamepadInput.GamepadState m_GamePadState;
        private Vector2 m_LastDPadHorizAxisVal = Vector2.zero;
        private float m_LastRTriggerState;
        private float m_LastLTriggerState;

        private HorseControls _horseControls;
        /// <summary>
        /// Shared with _horseControls, which is built from it in Awake, so horse input reads the
        /// same per-frame stick state.
        /// </summary>
        private DiscreteControlsGamepad _discreteControls;


        public CControllerGamepad()
        {
        }

        /// <summary>
        /// Unity calls Awake when CControls adds this component, so both helpers exist before any
        /// poll; _discreteControls is created first because HorseControls takes it.
        /// </summary>
        void Awake()
        {
            m_StickyForwardAngle = 2.0f;
            _discreteControls = new DiscreteControlsGamepad();
            _horseControls = new HorseControls(_discreteControls);
        }

        


        public override BindingsBase BindingSet
        {
            get { return GamepadBindings.Instance; }
        }

        public override MovementFlag GetMovementFlags(FrameInput input, bool bMove)
        {
            // This must come before InitFrame, which derives its edges and break timer from these
            // values; they are the left-stick vector stored by the last CheckLStick.
            _discreteControls.PrimaryAxisValues = primaryAxisValues;
            _discreteControls.InitFrame(input);

            MovementFlag move = MovementFlag.NONE;


            if (g.Player.IsMounted())
            {
                _horseControls.Active = true;
                return _horseControls.InputToMovementFlags(input);
            }

            // Active is still true from the mounted frames, so autorun is switched off once, on
            // the first frame after dismounting.
            if (_horseControls.Active)
            {
                Autorun = false;
            }

            _horseControls.Active = false;
            
            if (g.Player.IsControllingVehicle && g.Player.UsedVehicle != null)
            {
                return g.Player.UsedVehicle.HandleMovement(input, _discreteControls);
            }

            // Any nonzero deflection counts, since this method applies no threshold: x = 0.01
            // already sets LEFT.
            if (primaryAxisValues.x < 0)
            {
                move |= MovementFlag.LEFT;
            }

            if (primaryAxisValues.x > 0)
            {
                move |= MovementFlag.RIGHT;
            }

            if ((primaryAxisValues.y > 0) || Autorun)
            {
                move |= MovementFlag.FORWARD;
            }

            if (primaryAxisValues.y < 0)
            {
                move |= MovementFlag.BACK;
            }


            if (input.GetState(ActionTrigger.FLYMODE_ELEVATION_INCREASE))
            {
                move |= MovementFlag.ASCEND;
            }

            if (input.GetState(ActionTrigger.FLYMODE_ELEVATION_DECREASE))
            {
                move |= MovementFlag.DESCEND;
            }

            if (input.EvtDoubleTap(ActionTrigger.JUMP))
            {
                move |= MovementFlag.FLY_TOGGLE;
            }

            if (input.EvtDown(ActionTrigger.JUMP))
            {
                move |= MovementFlag.JUMP;
            }

            // Adds FORWARD even with the stick centered when the MOVE_FORWARD binding is
            // double-tapped.
            if (input.EvtDoubleTap(ActionTrigger.MOVE_FORWARD))
            {
                move |= MovementFlag.FORWARD;
            }

            return move;
        }


        private bool CheckLStick()
        {
            // Reads the left stick of any pad and stores it with z = 0. Its length decides the
            // return value, so (0.6, 0.8) gives 1.0 and returns true.
            Vector2 xyRaw = GamepadInput.GamePad.GetAxis(GamepadInput.GamePad.Axis.LeftStick, GamepadInput.GamePad.Index.Any, false, true);
            Vector3 fTmpMove = new Vector3(xyRaw.x, xyRaw.y, 0.0f);
            primaryAxisValues = fTmpMove;

            primaryAxisMagnitude = primaryAxisValues.magnitude;
            return primaryAxisMagnitude != 0.0f;
        }

        private bool CheckRStick()
        {
            const bool bInvertCamX = false;
            const bool bInvertCamY = false;
            const bool bInvertB = false;
            var bInvertA = false;

            Vector2 xyRaw = GamepadInput.GamePad.GetAxis(GamepadInput.GamePad.Axis.RightStick, GamepadInput.GamePad.Index.Any, false, true);

            // With every inversion flag false, bInvertCamY == bInvertA holds, so y is negated
            // while the x factor stays 1: raw (0.3, 0.5) becomes (0.3, -0.5).
            Vector3 fTmpMove = new Vector3(xyRaw.x, xyRaw.y * (bInvertCamY == bInvertA ? -1.0f : 1.0f), 0.0f);
            fTmpMove.x *= (bInvertCamX == bInvertB ? 1.0f : -1.0f);
            secondaryAxisValues = fTmpMove;

            secondaryAxisMagnitude = secondaryAxisValues.magnitude;
            return secondaryAxisMagnitude != 0.0f;
        }

        public override void DoCameraMotion(FrameInput input)
        {
            // This is set on every call, even when camera movement is blocked.
            CCameraManager.Instance.activeCamera.actorRotCopiesCamera = true;

            if (!CGameModeManager.Instance.IsCameraMovementBlocked())
            {
                RotateCamera(input.FixedDeltaFactor * input.SecondaryAxisValues * 2.0f);
            }
        }

        private bool PollVirtualAxes()
        {
            m_PrimaryAxisValues = Vector3.zero;
            m_SecondaryAxisValues = Vector3.zero;
            primaryAxisMagnitude = 0.0f;
            secondaryAxisMagnitude = 0.0f;

            m_GamePadState = GamepadInput.GamePad.GetState(GamepadInput.GamePad.Index.Any, false);

            bool bAxisChange = false;
            // Uses |= rather than || so the right stick is still read and stored when the left
            // stick already moved.
            bAxisChange |= CheckLStick();
            bAxisChange |= CheckRStick();

            return bAxisChange;
        }


        public override bool PollState()
        {
            bool bStateChange = false;

            int activeModifiers = KeybindKeyModifier.GetActiveModifierMask();
            // Every binding is polled, since |= does not short-circuit; a true result from any of
            // them marks this controller as active for CControls.PollControllers.
            for (int i = 0; i < Bindings.Length; i++)
            {
                bStateChange |= Bindings[i].Primary.Poll(activeModifiers);
                bStateChange |= Bindings[i].Secondary.Poll(activeModifiers);
            }

            // A Back press on any pad also counts as activity.
            bStateChange |= GamepadInput.GamePad.GetButtonDown(GamepadInput.GamePad.Button.Back, GamepadInput.GamePad.Index.Any);

            bStateChange |= PollVirtualAxes();

            return bStateChange;
        }
    }
}
