/*
 * Keeps one persistent controller, created before the first scene loads, that switches vegetation
 * movement on or off. ToggleDynamicVegetation changes the static flag and raises
 * OnDynamicVegetationToggled only when the value really changes. The controller then enables
 * animation on each registered interactive plant that is visible and flips the global NO_MOVEMENT
 * shader keyword.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace ylands
{
    public class VegetationAnimationController : MonoBehaviour
    {
        public HashSet<InteractiveVegetationAnimation> _interactive = new HashSet<InteractiveVegetationAnimation>();

        public static bool DynamicVegetationEnabled { get; private set; }

        public static void ToggleDynamicVegetation(bool enable)
        {
            if (enable != DynamicVegetationEnabled)
            {
                DynamicVegetationEnabled = enable;
                OnDynamicVegetationToggled();
            }
        }

        /// <summary>
        /// The empty default handler lets the event be invoked with no subscribers.
        /// </summary>
        public static event Action OnDynamicVegetationToggled = () => { };

        public static VegetationAnimationController Instance { get; private set; }

        [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void RuntimeInitialize()
        {
            GameObject go = new GameObject("VegetationAnimationController");
            Instance = go.AddComponent<VegetationAnimationController>();

            DontDestroyOnLoad(go);
            DontDestroyOnLoad(Instance);
        }

        void Awake()
        {
            OnDynamicVegetationToggled += OnVegetationSwayChange;
            // Runs once at startup so the keyword and the plants match the current flag.
            OnVegetationSwayChange();
        }

        void OnDestroy()
        {
            OnDynamicVegetationToggled -= OnVegetationSwayChange;
        }

        public static bool bEnabled
        {
            // Movement also stops while game time is paused; with no game state, only the flag
            // counts.
            get { return DynamicVegetationEnabled && (null == g.GameState || false == g.GameState.World.Time.PauseGameTime); }
        }

        public void OnVegetationSwayChange()
        {
            bool enabled = bEnabled;
            foreach (var i in _interactive)
            {
                i.EnableAnimation(enabled && i.visible);
            }

            if (enabled)
            {
                Shader.DisableKeyword("NO_MOVEMENT");
            }
            else
            {
                Shader.EnableKeyword("NO_MOVEMENT");
            }
        }
    }   
}
