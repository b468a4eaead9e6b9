/*
 * Shows an oxygen gauge while the local player is diving. SetupCallbacks starts following player
 * changes and each player's dive callback. While diving, a loop polls the suffocation state every
 * 0.1 s to set the fill and hide the images when full. GUI visibility changes toggle both images
 * directly.
 */
using UnityEngine;
using System.Collections;
using ylands.gui;

namespace ylands.gui
{

    public class YGUIOxygenIndicator : MonoBehaviour
    {

        public UnityEngine.UI.Image m_ImageFront;
        public UnityEngine.UI.Image m_ImageBack;

        private bool m_IsActive = false;
        /// <summary>
        /// The player whose dive callback is currently subscribed; OnDestroy removes it.
        /// </summary>
        private Player _player = null;

        private void Awake()
        {
            // Subscribed for the lifetime of the object; the matching unsubscribe is in OnDestroy.
            YGUICanvas.OnGUIVisibiliteChanged += HandleGUIVisChange;
        }

        private void OnDestroy()
        {
            YGUICanvas.OnGUIVisibiliteChanged -= HandleGUIVisChange;
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            if (_player != null)
            {
                _player.Callbacks.OnDiveModeActive -= OnDiveChange;
            }
        }

        public void SetupCallbacks()
        {
            // Removing before adding keeps repeated calls from subscribing twice.
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            LocalCallbacks.OnPlayerChange += OnPlayerChanged;
            if (g.Player != null)
            {
                // Passes the previously followed player as the old one, so its dive callback is
                // removed.
                OnPlayerChanged(_player, g.Player);
            }
            
        }

        private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
            {
                oldPlayer.Callbacks.OnDiveModeActive -= OnDiveChange;
            }

            _player = newPlayer;

            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnDiveModeActive += OnDiveChange;
                // Sets the starting state from the current motion: swimming with SwimHeight below
                // 0 counts as diving.
                OnDiveChange(newPlayer.Motion.Type == MotionType.SWIM &&
                             newPlayer.Motion.SwimHeight < 0f);
            }
        }

        private void OnDiveChange(bool diveActive)
        {
            // A notification that repeats the current state is ignored. Each real change stops the
            // old loop first, so at most one CheckLoop runs.
            if (diveActive == m_IsActive)
            {
                return;
            }

            StopAllCoroutines();

            if (diveActive)
            {
                // Activation comes first because Unity cannot start a coroutine on an inactive
                // object.
                gameObject.SetActive(true);
                StartCoroutine(CheckLoop());
            }
            else
            {
                gameObject.SetActive(false);
            }

            m_IsActive = diveActive;
        }

        private void HandleGUIVisChange(bool guiVisible)
        {
            if (m_ImageFront && m_ImageBack)
            {
                m_ImageFront.enabled = guiVisible;
                m_ImageBack.enabled = guiVisible;
            }
        }

        private IEnumerator CheckLoop()
        {
            while (true)
            {
                var oxygenVal = _player.GetStateValue(YUnitState.SUFFOCATION);

                // The images show only while the GUI is visible and oxygen is below its maximum.
                // Example: Current 30 of Max 60 gives 0.5, a half-filled gauge. 60 of 60 gives 1
                // and hides both images.
                HandleGUIVisChange(g.YCanvasGUI.IsVisible && oxygenVal.Current / oxygenVal.Max < 1f);
                
                m_ImageFront.fillAmount = oxygenVal.Current / oxygenVal.Max;
                yield return YieldersUtil.WaitForSeconds(0.1f);
            }
        }
    }
}
