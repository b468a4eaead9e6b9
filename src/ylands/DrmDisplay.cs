/*
 * Runs the trial countdown panel and the exit dialogs for a trial session, driven by events and
 * timers from DrmWatcher. Once the game is ready, a trial session with a panel in the scene
 * installs HandleDrmEvent as the watcher's handler and starts a loop that polls the watcher once
 * per second. The loop feeds the remaining time to the panel and opens it when displayed time runs
 * out or the trial has expired. A server-unreachable or duplicate-login event blocks input, shows
 * a message box, and exits the scene when it is confirmed.
 */
using System;
using System.Collections;
using UnityEngine;
using ylands.gui;

namespace ylands
{

    class DrmDisplay : CSystemComponentBase<DrmDisplay>
    {
        /// <summary>
        /// Found once when the game is ready; every later step reads it without a null check, so
        /// nothing else runs when it is missing.
        /// </summary>
        YGUIPanelTrial _panel;

        Coroutine TrialPanelCheckCoro = null;
        const float trialTotalSeconds = 5400f;
        const float trialFirstChunkSeconds = 3600f;
        const float trialSecondChunkSeconds = 1800f;
        bool _quitting;
        
        protected override void Initialize()
        {
            g.OnGameReady += HandleOnGameReady;
        }

        protected override void Teardown()
        {
            if (DrmWatcher.Instance.EventHandler != null)
            {
                DrmWatcher.Instance.EventHandler -= HandleDrmEvent;
            }
        }

        void HandleOnGameReady()
        {
            _panel = FindObjectOfType<YGUIPanelTrial>();

            // Assignment rather than +=, so this replaces any handler already installed on the
            // watcher.
            if (DrmWatcher.Instance.IsTrial && _panel != null)
            {
                DrmWatcher.Instance.EventHandler = HandleDrmEvent;
                TrialPanelCheckCoro = StartCoroutine(TrialPanelDisplayCheckLoop());
            }
        }

        public void KillTrialPanelCheckCoro()
        {
            if (TrialPanelCheckCoro != null)
            {
                StopCoroutine(TrialPanelCheckCoro);
            }

            TrialPanelCheckCoro = null;
        }

        void HandleDrmEvent(DrmWatcher.Event evt)
        {
            // Set by the first fatal event, so a later event cannot stack a second message box or
            // a second exit.
            if (_quitting)
            {
                return;
            }
            
            if (evt == DrmWatcher.Event.ServerUnreachable)
            {
                _quitting = true;
                // Pushes a sink that does nothing with input and reports a cursor, so the game
                // cannot be played while the message box waits for OK.
                g.InputFocus.PushSink(new DummyInputSink());
                _panel.m_MessageBox.Show(
                    "gui.trial.serverUnreachable".LocalizeBase(),
                    "gui.trial.exitDueToServerUnreachable".LocalizeBase(),
                    "gui.msgBox.ok".LocalizeBase(),
                    () =>
                    {
                        _panel.m_CountdownText.text = string.Empty;
                        CScene.Instance.ExitAsync(false, false);
                    }
                );
            }
            else if (evt == DrmWatcher.Event.DuplicateAccountUse)
            {
                _quitting = true;
                g.InputFocus.PushSink(new DummyInputSink());
                _panel.m_MessageBox.Show(
                    "gui.trial.asynchronousLogin".LocalizeBase(),
                    "gui.trial.someoneElseIsUsingThisAccount".LocalizeBase(),
                    "gui.msgBox.ok".LocalizeBase(),
                    () =>
                    {
                        _panel.m_CountdownText.text = string.Empty;
                        CScene.Instance.ExitAsync(false, false);
                    }
                );
            }
        }

        IEnumerator TrialPanelDisplayCheckLoop()
        {
            // Polls once per second until cleanup begins; the panel reads the watcher's state and
            // is never told about changes directly.
            while (g.IsCleaningUp == false)
            {
                if (DrmWatcher.Instance.IsTimerRunning)
                {
                    var trialTime = DrmWatcher.Instance.RemainingTrialSeconds;
                    // Unless the extended-time cvar is set, 1800 s is held back from the displayed
                    // time: 2000 s left on the server shows 200 s, and 1500 s shows −300, clamped
                    // to 0, which opens the panel.
                    if( CvarTrialTimeExtended.Value == false)
                        trialTime -= trialSecondChunkSeconds;
                    trialTime = Mathf.Max(trialTime, 0f);
                    // The IsActive and bQuitHack checks stop the panel from being reopened on
                    // every tick once it is shown or quitting has begun.
                    if (trialTime <= 0f &&  _panel.IsActive == false && _panel.bQuitHack == false)
                    {
                        ShowPanel();
                    }

                    var secondsTillShouldDisconnect = DrmWatcher.Instance.SecondsTillShouldDisconnect;
                    _panel.UpdateText(trialTime, secondsTillShouldDisconnect);
                }
                else if (DrmWatcher.Instance.IsTrialExpired && _panel.IsActive == false && _panel.bQuitHack == false)
                {
                    ShowPanel();
                }

                yield return YieldersUtil.WaitForSeconds(1f);
            }
        }

        void ShowPanel()
        {
            // The HUD is made visible first so the panel is not shown inside a hidden canvas.
            if (gui.g.YCanvasGUI.IsVisible == false)
            {
                gui.g.YCanvasGUI.SetVisibility(YGUICanvas.EHUDState.HUDVisible);
            }

            _panel.Show();
        }

        class DummyInputSink : InputSink
        {
            public bool ProcessInput(FrameInput input)
            {
                return false;
            }
            public bool HasCursor { get { return true; } }
            public void OnFocusChange(InputSinkFocusChange change) { }
        }

    }

}
