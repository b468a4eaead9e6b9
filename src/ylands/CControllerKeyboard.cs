/*
 * Drives the player from keyboard and mouse. PollState polls every binding, reads mouse deltas
 * scaled by MouseSensitivity into the secondary axis, and builds the primary axis from the
 * movement bindings. It returns true on any binding, mouse, movement or scroll-wheel activity.
 * GetMovementFlags reads FrameInput to produce movement flags and hands off to HorseControls while
 * mounted or to the used vehicle; both share a DiscreteControlsKeyboard. DoCameraMotion rotates
 * the active camera from the mouse deltas and, when the free camera is active, flies it with the
 * movement keys.
 */
using UnityEngine;
using ylands.gui;

namespace ylands
{
    public class CControllerKeyboard : CController
    {

        /// <summary>
        /// Set to Input.mousePosition on every PollState; DoCameraMotion skips mouse rotation while
        /// it is exactly Vector3.zero.
        /// </summary>
        private Vector3 m_LastMousePos = Vector3.zero;
        private bool m_EditorFreeMouseEnabled;
        /// <summary>
        /// Sensitivity-scaled mouse deltas from the last PollState.
        /// </summary>
        private float m_MouseX, m_MouseY;

        private float MouseSensitivity
        {
            // Zero maps to 1x, a positive value v gives v + 1 (2 gives 3x), and a negative value v
            // gives 3 / (3 - v) (-3 gives 0.5x).
            get { return CvarMouseSensitivity.Value == 0 ? 1.0f : CvarMouseSensitivity.Value > 0 ? CvarMouseSensitivity.Value + 1.0f : 3.0f / (3.0f - CvarMouseSensitivity.Value); }
        }

        public CControllerKeyboard()
        {
        }

        /// <summary>
        /// Mouse wheel axis from the last poll; a nonzero value counts as activity.
        /// </summary>
        public float ScrollWheel { get; private set; }


        private HorseControls _horseControls;
        /// <summary>
        /// Passed to _horseControls in Awake, so mounted input uses the same keyboard mapping.
        /// </summary>
        private DiscreteControlsKeyboard _discreteControls;

        public override BindingsBase BindingSet
        {
            get { return KeyboardBindings.Instance; }
        }

        /// <summary>
        /// This reads Bindings[].State, so it must run after PollState has polled the bindings. It
        /// resets the primary axis and both magnitudes; PollState sets the secondary vector itself.
        /// </summary>
        private bool PollVirtualAxesAndJump()
        {
            bool bAnyChanges = false;

            m_PrimaryAxisValues = Vector3.zero;
            primaryAxisMagnitude = 0.0f;
            secondaryAxisMagnitude = 0.0f;

            //Keyboard & Mouse input like for a STRAFE controller. Input goes along each axis in the range 1 to -1 per axis.
            float vertAxis = 0.0f;
            float horizAxis = 0.0f;
            m_ForceMoveTowardsCam = false;
            // MOVE_FORWARD wins over MOVE_FORWARD_TOWARDS_CAMERA when both are held; only the
            // second one sets m_ForceMoveTowardsCam.
            if (Bindings[(int)ActionTrigger.MOVE_FORWARD].State)
            {
                vertAxis = 1.0f;
            }
            else if (Bindings[(int)ActionTrigger.MOVE_FORWARD_TOWARDS_CAMERA].State)
            {
                vertAxis = 1.0f;
                m_ForceMoveTowardsCam = true;
            }

            //Override buttons
            if (!m_ForceMoveTowardsCam)
            {
                // Strafing is skipped while moving towards the camera; otherwise it also forces
                // vertAxis to 1, and right wins over left. Holding only MOVE_RIGHT gives (-0.5, 1,
                // 0).
                if (Bindings[(int)ActionTrigger.MOVE_RIGHT].State)
                {
                    horizAxis = -0.5f;
                    vertAxis = 1.0f;
                }
                else if (Bindings[(int)ActionTrigger.MOVE_LEFT].State)
                {
                    horizAxis = 0.5f;
                    vertAxis = 1.0f;
                }
            }
            primaryAxisValues = new Vector3(horizAxis, vertAxis, 0);
            // The magnitude is vertAxis alone, not the vector length: (-0.5, 1, 0) yields 1.
            // Holding nothing, or only MOVE_BACK, yields 0.
            primaryAxisMagnitude = vertAxis;


            if (horizAxis != 0.0f || vertAxis != 0.0f)
            {
                bAnyChanges = true;
            }

            ScrollWheel = Input.GetAxis("Mouse ScrollWheel");
            if (ScrollWheel != 0.0f)
                bAnyChanges = true;

            return bAnyChanges;
        }

        public override bool PollState()
        {
            m_LastMousePos = Input.mousePosition;

            bool bStateChange = false;

            int activeModifiers = KeybindKeyModifier.GetActiveModifierMask();
            for (int i = 0; i < Bindings.Length; i++)
            {
                // Bindings are polled before PollVirtualAxesAndJump because it reads their State.
                bStateChange |= Bindings[i].Primary.Poll(activeModifiers);
                bStateChange |= Bindings[i].Secondary.Poll(activeModifiers);
            }

            m_MouseX = Input.GetAxis("Mouse X") * MouseSensitivity;
            m_MouseY = Input.GetAxis("Mouse Y") * MouseSensitivity;

            // The vector is rebuilt on every poll, so with no mouse movement x and y are 0 while z
            // stays 1 and DoCameraMotion rotates by zero.
            secondaryAxisValues = new Vector3(m_MouseX, m_MouseY, 1); //1 == continuous change in pos

            // The poll call sits left of ||, so it runs every time and keeps the axis values fresh
            // even when nothing else changed.
            bStateChange |= PollVirtualAxesAndJump() || m_MouseX != 0.0f || m_MouseY != 0.0f;

            return bStateChange;
        }

        void Awake()
        {
            m_StickyForwardAngle = 2.0f;
            _discreteControls = new DiscreteControlsKeyboard();
            _horseControls = new HorseControls(_discreteControls);
        }

        /// <summary>
        /// With bMove false, only autorun forward (when no GUI panel is open) or the used vehicle's
        /// GUI flags are reported; the mount, vehicle control and movement keys are not read.
        /// </summary>
        public override MovementFlag GetMovementFlags(FrameInput input, bool bMove)
        {
            // The keyboard InitFrame does nothing, because its queries read FrameInput directly.
            _discreteControls.InitFrame(input);
            MovementFlag move = MovementFlag.NONE;

            if (!bMove)
            {
                if (Autorun && (ylands.gui.g.PanelManager.Current == null))
                {
                    move |= MovementFlag.FORWARD;
                    return move;
                }

                if (g.Player.UsedVehicle != null)
                {
                    move |= g.Player.UsedVehicle.VehicleControls.InputToMovementFlagsWithGUI();
                    return move;
                }

                return MovementFlag.NONE;
            }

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

            if (input.GetState(ActionTrigger.MOVE_LEFT))
            {
                move |= MovementFlag.LEFT;
            }

            if (input.GetState(ActionTrigger.MOVE_RIGHT))
            {
                move |= MovementFlag.RIGHT;
            }




            if (input.GetState(ActionTrigger.MOVE_FORWARD) || Autorun )
            {
                move |= MovementFlag.FORWARD;
            }

            // Back is ignored while autorunning, so autorun plus back still gives only FORWARD.
            if (input.GetState(ActionTrigger.MOVE_BACK) && !this.Autorun)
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

            // Jump and fly toggle fire only when input.FirstTime is set, unlike the gamepad path.
            if ((input.FirstTime) && (input.EvtDoubleTap(ActionTrigger.JUMP)))
            {
                move |= MovementFlag.FLY_TOGGLE;
            }

            if (input.FirstTime && input.EvtDown(ActionTrigger.JUMP))
            {
                move |= MovementFlag.JUMP;
            }

            return move;
        }

        public override void DoCameraMotion(FrameInput input)
        {
            if (m_LastMousePos != Vector3.zero)
            {
                if (input.SecondaryAxisValues.z == 1.0f) //continuous change of mouse pos, not just mouse/leftstick "click/action" on/off
                {
                    if (!CGameModeManager.Instance.IsCameraMovementBlocked())
                    {
                        // Mouse x is doubled relative to y before scaling: a delta of (1, 1) at
                        // FixedDeltaFactor 1 rotates by (2, 1).
                        Vector3 result = input.FixedDeltaFactor * new Vector2(input.SecondaryAxisValues.x * 2, input.SecondaryAxisValues.y);

                        // Rotation is skipped when FloatUtil.IsSpecialNumber flags result.x, yet
                        // m_RotationInputActive is still set below.
                        if (!FloatUtil.IsSpecialNumber(result.x))
                        {
                            g.CameraMgr.activeCamera.Rotate(result, true, false);
                        }
                    }

                    // Set whenever the mouse input is continuous, including when camera movement
                    // is blocked.
                    m_RotationInputActive = true;
                }
            }



            // Free-camera flight runs after the rotation, so it moves along the camera's newly
            // rotated axes.
            if (g.CameraMgr.activeCamera == g.CameraMgr.FreeCam)
                DoFreeCameraMotion(input);
        }



        private void DoFreeCameraMotion(FrameInput input)
        {
            // Right and forward come from the camera transform, while up and down use world Y.
            Transform t = g.CameraMgr.activeCamera.m_Transform;
            Vector3 axis = Vector3.zero;
            Vector3 right = t.right, fw = t.forward;

            if (input.GetState(ActionTrigger.MOVE_LEFT))
            {
                axis -= right;
            }

            if (input.GetState(ActionTrigger.MOVE_RIGHT))
            {
                axis += right;
            }

            if (input.GetState(ActionTrigger.MOVE_FORWARD))
            {
                axis += fw;
            }

            if (input.GetState(ActionTrigger.MOVE_BACK))
            {
                axis -= fw;
            }


            // Vertical moves are ignored while EDITOR_USE_PLAY_CONTROL is held.
            if (input.GetState(ActionTrigger.EDITOR_MOVE_DOWN) && !input.GetState(ActionTrigger.EDITOR_USE_PLAY_CONTROL))
            {
                axis += new Vector3(0, -1, 0);
            }

            if (input.GetState(ActionTrigger.EDITOR_MOVE_UP) && !input.GetState(ActionTrigger.EDITOR_USE_PLAY_CONTROL))
            {
                axis += new Vector3(0, 1, 0);
            }

            // axis is not normalized, so forward plus right at speed 5 with SpeedHackMod 1 covers
            // about 7.07 units per second, against 5 for one key; opposite keys cancel.
            float speedMod = (input.GetState(ActionTrigger.EDITOR_SPEED_UP_CAMERA_MOVEMENT) ? 50 : 5);
            axis *= speedMod * g.Player.SpeedHackMod;

            t.position += axis * input.TimeDelta;

            // Any keyboard movement, or an ABSTRACT_CLOSE press, calls StopMovement on the free
            // camera.
            if (axis.sqrMagnitude > 0 || input.EvtDown(ActionTrigger.ABSTRACT_CLOSE))
            {
                g.CameraMgr.FreeCam.StopMovement();
            }
        }


        private void CheckDebugKeys()
        {
            // Toggles m_EditorFreeMouseEnabled once per M key press.
            if (UnityEngine.Input.GetKeyDown(KeyCode.M))
            {
                m_EditorFreeMouseEnabled = !m_EditorFreeMouseEnabled;
            }
        }
    }
}
