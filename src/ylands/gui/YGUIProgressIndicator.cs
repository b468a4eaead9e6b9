/*
 * Shows a progress ring, as a singleton, for the local player's actions and for timed ranged or
 * throw preparations. It moves its subscriptions to each new player. Act start runs either a fill
 * loop driven by the action's progress or, for short auto-repeating actions, a spinning loop. End,
 * interruption, shooting and throw release hide the ring. Each new display stops running
 * coroutines first, so one loop drives the foreground image at a time.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class YGUIProgressIndicator : CSingleton<YGUIProgressIndicator>
    {
        public Image m_ForegroundImage;
        public Image m_BackgroundImage;
        /// <summary>
        /// True while the spinner runs, which makes ProgressEnd leave the ring up; Show(false)
        /// resets it.
        /// </summary>
        private bool _bIndeterminate;

        private void Awake()
        {
            // Subscribes only when SingletonInit returns true for this instance.
            if (SingletonInit(this))
            {
                LocalCallbacks.OnPlayerChange += OnPlayerChanged;
                // Hooks up the player that already exists at startup.
                OnPlayerChanged(null, g.Player);

                m_BackgroundImage.gameObject.SetActive(false);
            }
        }

        private void OnPlayerChanged(Player oldPlayer, Player newPlayer)
        {
            if (oldPlayer != null)
            {
                oldPlayer.Callbacks.OnActEnd -= ProgressEnd;
                oldPlayer.Callbacks.OnActStart -= ProgressStart;
                
                oldPlayer.Callbacks.OnActInterrupted -= Interrupt;
                
                oldPlayer.Callbacks.OnRangedPrepare -= GenericTimer;
                oldPlayer.Callbacks.OnRangedRelease -= HandleShooting;

                oldPlayer.Callbacks.OnThrowPrepare -= GenericTimer;
                oldPlayer.Callbacks.OnThrowRelease -= HandleThrowRelease;
            }

            if (newPlayer != null)
            {
                newPlayer.Callbacks.OnActEnd += ProgressEnd;
                newPlayer.Callbacks.OnActStart += ProgressStart;
                
                newPlayer.Callbacks.OnActInterrupted += Interrupt;
                
                newPlayer.Callbacks.OnRangedPrepare += GenericTimer;
                newPlayer.Callbacks.OnRangedRelease += HandleShooting;

                newPlayer.Callbacks.OnThrowPrepare += GenericTimer;
                newPlayer.Callbacks.OnThrowRelease += HandleThrowRelease;
            }
        }

        private void HandleThrowRelease()
        {
            Show(false);
        }

        private void GenericTimer(float duration)
        {
            StopAllCoroutines();

            // A zero or negative duration only stops running loops; the image keeps whatever
            // visibility it had.
            if (duration <= 0)
            {
                return;
            }

            Show(true);
            float start = Time.unscaledTime;
            // Progress is unscaled elapsed time over duration. Example: with a duration of 2 s,
            // 0.5 s in gives 0.25.
            Func<float> GetProgress = () => {return (Time.unscaledTime - start) / duration;};
            StartCoroutine(ProgressLoop(GetProgress, false));
        }

        private void ProgressStart(ActionExecution ae, float a)
        {
            YAction action = ae.Action.Prototype;

            if (action.IsInstant)
            {
                return;
            }

            // Auto-repeating actions of 0.5 s or less spin instead of filling. Only the first
            // iteration starts the spinner; later iterations return early and leave it running.
            if (action.AutoRepeat && action.DurationBase <= 0.5f)
            {
                // show indefinite progress
                if (ae.CurrentIteration == 0)
                {
                    StopAllCoroutines();
                    Show(true);
                    StartCoroutine(IndeterminateProgressLoop());
                }
                return;
            }

            StopAllCoroutines();
            Show(true);
            StartCoroutine(ProgressLoop(ae.GetProgress));
        }

        private void Interrupt(ActionExecution e, float a)
        {
            StopAllCoroutines();
            Show(false);
        }

        private void ProgressEnd(ActionExecution e, float a)
        {
            // While the spinner runs, the end of each repeat is ignored, so the ring stays up
            // between iterations. Interrupt or a release handler clears it.
            if (!_bIndeterminate)
            {
                Interrupt(e, a);
            }
        }


        private void HandleShooting(RangedWeaponModule rwm)
        {
            Show(false);
        }


        private void Show(bool show)
        {
            m_ForegroundImage.gameObject.SetActive(show);
            if (!show)
            {
                _bIndeterminate = false;
                // Resets the spinner's rotation so the next fill loop starts at zero rotation.
                m_ForegroundImage.transform.eulerAngles = Vector3.zero;
            }
        }

        private void SetProgress(float progress)
        {
            m_ForegroundImage.fillAmount = progress;
        }

        private void OnDestroy()
        {
            LocalCallbacks.OnPlayerChange -= OnPlayerChanged;
            // Unsubscribes from the current player by passing it as the old one.
            OnPlayerChanged(g.Player, null);
            SingletonDestroy();
        }

        private System.Collections.IEnumerator IndeterminateProgressLoop()
        {
            _bIndeterminate = true;

            // Scaled deltaTime drives the spin, so it halts while timeScale is 0.
            float degreesPerSecond = -400f;
            float degrees = 0f;
            m_ForegroundImage.CrossFadeAlpha(0.75f, 0.25f, true);
            m_ForegroundImage.gameObject.SetActive(true);

            while (true)
            {
                m_ForegroundImage.transform.eulerAngles = new Vector3(0f, 0f, degrees);
                degrees += Time.deltaTime * degreesPerSecond;

                yield return null;
            }
        }

        private System.Collections.IEnumerator ProgressLoop(Func<float> GetProgress, bool autohide = true)
        {
            m_ForegroundImage.gameObject.SetActive(true);
            // Snaps alpha to 0, then fades to 0.75 over 0.5 s, ignoring time scale.
            m_ForegroundImage.CrossFadeAlpha(0f, 0f, true);
            m_ForegroundImage.CrossFadeAlpha(0.75f, 0.5f, true);

            while (true)
            {
                float progress = GetProgress();
                SetProgress(progress);

                // The loop ends only when progress exceeds 1, so a value of exactly 1 keeps it
                // running, as does a source that never passes 1.
                if (progress > 1)
                {
                    break;
                }

                yield return null;
            }

            // wait for graphic raycast to update, so that moving the mouse while pressing left mouse button
            // does not interrupt the next action.
            yield return null;
            yield return null;

            // GenericTimer passes false, so the full ring stays until a throw or ranged release
            // handler hides it.
            if (autohide)
            {
                Show(false);
            }
        }

        private void SetCircleBackgroundAlpha(float alpha)
        {
            var col = m_BackgroundImage.color;
            col.a = alpha;
            m_BackgroundImage.color = col;
        }


    }
}
