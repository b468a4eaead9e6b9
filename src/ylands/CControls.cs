using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


namespace ylands
{
    public class CControls : CSingleton<CControls>
    {
        private class CvarControllerTypeSelection : CvarBase<int, CvarControllerTypeSelection>
        {
            static CvarControllerTypeSelection()
            {
                Setup("controls.controllerSelectionIdx", 0, true);
            }
        }

        public ControllerTypeSelection CurrentSelectionType
        {
            get
            {
                return (ControllerTypeSelection)CvarControllerTypeSelection.Value;
            }
            set
            {
                CvarControllerTypeSelection.Value = (int)value;

                if (value == ControllerTypeSelection.GAMEPAD && IsGamepadConnected)
                {
                    this.ActiveController = ControllerFromEnum(ControllerType.GAMEPAD);
                }
                else if (value == ControllerTypeSelection.KEYBOARD)
                {
                    this.ActiveController = ControllerFromEnum(ControllerType.KEYBOARD);
                }
            }
        }

        public bool IsGamepadConnected
        {
            get
            {
                return _gamepadConnected;
            }
        }

        bool _gamepadConnected;

        public bool DebugForceController = false;
        public ControllerType DebugForcedControllerType = ControllerType.KEYBOARD;

        static public System.Action OnControllerTypeChanged = () => { };

        CController[] m_Controllers = new CController[(int)ControllerType._COUNT];
        CController m_ActiveController;

        float m_LastControllerTypeChangeTime;


        [UnityEngine.OrderedRuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RuntimeInitialize()
        {
            GameObject obj = new GameObject("CControls");
            obj.AddComponent<CControls>();
            DontDestroyOnLoad(obj.gameObject);
        }

        void OnApplicationFocus(bool focused)
        {
            ClearAllTrackedKeyState();
        }

        void OnLevelWasLoaded()
        {
            OnControllerTypeChanged = () => { };

            ylands.gui.YGUIMenuItemSelector.ElementToBeSelected = null;
            ylands.gui.YGUIMenuItemSelector.FocusedObject = null;
            ClearAllTrackedKeyState();
        }

        void Awake()
        {
            if (SingletonInit(this, persistent: true))
            {
                var kbController = new GameObject("KeyboardController").AddComponent<CControllerKeyboard>();
                m_Controllers[(int)ControllerType.KEYBOARD] = kbController;
                kbController.transform.parent = transform;

                var gpController = new GameObject("GamepadController").AddComponent<CControllerGamepad>();
                m_Controllers[(int)ControllerType.GAMEPAD] = gpController;
                gpController.transform.parent = transform;

                SetInitControllerType();

                StartCoroutine(this.CheckJoystickPresentCoro());

            }
        }

        private IEnumerator CheckJoystickPresentCoro()
        {
            while (true)
            {
                //Check for gamepad every 300ms
                string[] joystickNames = Input.GetJoystickNames();

                _gamepadConnected = false;
                for (int i = 0; i < joystickNames.Length; i++)
                {
                    if (!string.IsNullOrEmpty(joystickNames[i].Trim()))
                    {
                        _gamepadConnected = true;
                        break;
                    }
                }

                //Gamepad unplugged: force keyboard
                if ((!_gamepadConnected) && (CurrentSelectionType == ControllerTypeSelection.GAMEPAD))
                {
                    CurrentSelectionType = ControllerTypeSelection.KEYBOARD;
                    CurrentSelectionType = ControllerTypeSelection.AUTO;
                }

                yield return YieldersUtil.WaitForSeconds(0.3f);
            }
        }




 


        public CController ActiveController
        {
            get { return m_ActiveController; }
            private set
            {
                if (value == m_ActiveController)
                {
                    return;
                }

                if (!CanChangeController(value))
                {
                    return;
                }

                m_ActiveController = value;

                for (ControllerType type = ControllerType.KEYBOARD; type < ControllerType._COUNT; ++type)
                {
                    if (type == ControllerType.GAMEPAD && !_gamepadConnected)
                    {
                        continue;
                    }

                    CController c = ControllerFromEnum(type);
                    if (c != value)
                    {
                        c.BindingSet.ClearTrackedState();
                    }
                }

                m_LastControllerTypeChangeTime = Time.realtimeSinceStartup;

                OnControllerTypeChanged();

                Cursor.visible = (ActiveControllerType != ControllerType.GAMEPAD);

                CDebug.Log("Active controller: " + value.GetType().Name);

               
            }
        }

        public static void ClearAllTrackedKeyState()
        {
            KeyboardBindings.Instance.ClearTrackedState();
            GamepadBindings.Instance.ClearTrackedState();
        }

        private bool CanChangeController(CController controller)
        {
            if (controller is CControllerGamepad && CurrentSelectionType == ControllerTypeSelection.KEYBOARD)
            {
                return false;
            }

            if (controller is CControllerKeyboard && CurrentSelectionType == ControllerTypeSelection.GAMEPAD)
            {
                return false;
            }

            return true;
        }

        public ControllerType ActiveControllerType
        {
            get
            {
                for (int i = 0; i < (int)ControllerType._COUNT; ++i)
                {
                    if (ActiveController == m_Controllers[i])
                    {
                        return (ControllerType)i;
                    }
                }

                return ControllerType.INVALID;
            }
        }

        public void MakeControllerActive(ControllerType type)
        {

#if UNITY_EDITOR || UNITY_STANDALONE

            if (Debug.isDebugBuild && DebugForceController)
                type = DebugForcedControllerType;

#endif
            ActiveController = ControllerFromEnum(type);
           
        }

        public CController PollControllers()
        {
#if UNITY_EDITOR || UNITY_STANDALONE

            if (Debug.isDebugBuild && DebugForceController)
            {
                m_ActiveController.PollState();
                return m_ActiveController;
            }

#endif

            //Slow, but called once per frame.
            for (ControllerType type = ControllerType.KEYBOARD; type < ControllerType._COUNT; ++type)
            {
                if (type == ControllerType.GAMEPAD && !_gamepadConnected)
                {
                    continue;
                }

                CController c = ControllerFromEnum(type);
                if (c.PollState())
                {
                    //Change Controller
                    ActiveController = c;
                    if (c == ActiveController)
                    {
                        break;
                    }
                }
            }

            return ActiveController;
        }

        CController ControllerFromEnum(ControllerType type)
        {
            return m_Controllers[(int)type];
        }

        void SetInitControllerType()
        {


#if UNITY_EDITOR || UNITY_STANDALONE

            if (Debug.isDebugBuild && DebugForceController)
                MakeControllerActive(DebugForcedControllerType);
            else
                MakeControllerActive(ControllerType.KEYBOARD);


#else

        	MakeControllerActive(ControllerType.GAMEPAD);

#endif
        }

        public float CurrentControllerActiveTime
        {
            get { return Time.realtimeSinceStartup - m_LastControllerTypeChangeTime; }
        }

        public static bool IsATPressed(ActionTrigger at)
        {
            if (CSingleton<CControls>.Instance == null)
            {
                return false;
            }
            CController controller = CSingleton<CControls>.Instance.ActiveController;
            BindingsBase bindings = controller.BindingSet;
            Keybind keybind = bindings.Get(at);
            return keybind.Primary.Key.GetDown() || keybind.Secondary.Key.GetDown();
        }

    }
}
