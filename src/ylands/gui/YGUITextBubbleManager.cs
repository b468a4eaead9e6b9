/*
 * Keeps a growing pool of text bubbles created from m_BubblePrefab under m_ParentCanvasTr, and
 * tracks which are showing. ShowBubble picks a bubble through GetBubbleToUse. Bubbles report
 * through OnBubbleActivated and OnBubbleDeactivated, which keep m_ActiveBubbles current. With two
 * or more active bubbles, a loop reorders them every 0.25 s so nearer ones draw on top. Opening a
 * panel, or toggling the character panel, hides the active bubbles; closing brings them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ylands.gui;

using UnityEngine;

namespace ylands.gui
{
    public class YGUITextBubbleManager : CSingleton<YGUITextBubbleManager>
    {
        public GameObject m_BubblePrefab;

        /// <summary>
        /// Invoked by the bubbles themselves. Awake attaches the handlers that keep m_ActiveBubbles
        /// current.
        /// </summary>
        public Action<YGUITextBubble> OnBubbleActivated;
        public Action<YGUITextBubble> OnBubbleDeactivated;

        /// <summary>
        /// Every bubble ever created. Bubbles are reused and never removed.
        /// </summary>
        List<YGUITextBubble> m_BubblesPool = new List<YGUITextBubble>();

        /// <summary>
        /// Holds no duplicates, which _SetBubblesOrder relies on since Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        List<YGUITextBubble> m_ActiveBubbles = new List<YGUITextBubble>();

        public Transform m_ParentCanvasTr;
        void Awake()
        {
            base.SingletonInit (this, true, true);

            // Fewer than two active bubbles make the loop return at once. HandleBubbleDeactivated
            // may stop it and HandleBubbleActivated starts it again.
            StartCoroutine(SetBubblesOrder());

            OnBubbleActivated += HandleBubbleActivated;
            OnBubbleDeactivated += HandleBubbleDeactivated;

            YGUICanvas.OnCharPanelToggled += HandleOverlayingPanelToggled;
            YGUIPanelManager.OnFirstPanelOpened += HandleGUIPanelsOpen;
            YGUIPanelManager.OnAllPanelsClosed += HandleGUIPanelsClosed;

            enabled = false;
        }

        void OnDestroy()
        {
            OnBubbleActivated -= HandleBubbleActivated;
            OnBubbleDeactivated -= HandleBubbleDeactivated;

            YGUICanvas.OnCharPanelToggled -= HandleOverlayingPanelToggled;
            YGUIPanelManager.OnFirstPanelOpened -= HandleGUIPanelsOpen;
            YGUIPanelManager.OnAllPanelsClosed -= HandleGUIPanelsClosed;

            SingletonDestroy();
        }

        public void ShowBubble(string text, Vector3 pos, bool sound)
        {
            GetBubbleToUse(null).Show(text, pos, sound);
        }

        public void ShowBubble(string text, Entity entity, bool sound)
        {
            GetBubbleToUse(entity).Show(text, entity, sound);

        }

        IEnumerator SetBubblesOrder()
        {
            while(true)
            {
                _SetBubblesOrder();
                yield return YieldersUtil.WaitForSeconds(0.25f);
            }
        }
        void _SetBubblesOrder()
        {
            if(m_ActiveBubbles.Count == 0)
            {
                return;
            }

            Dictionary<YGUITextBubble, float> dict = new Dictionary<YGUITextBubble, float>();
            foreach(YGUITextBubble bubb in m_ActiveBubbles)
            {
                dict.Add(bubb, bubb.CurrSqrDist);
            }

            // Using LINQ to sort by dictionary VALUE (distance to camera). Bubbles nearer to camera will be ordered to be show topmost (last order)
            var sortedDict = from entry in dict orderby entry.Value select entry;

            // Ascending distance: each SetAsFirstSibling pushes the bubble to the front of the
            // sibling order, so the farthest ends first.
            foreach(KeyValuePair<YGUITextBubble, float> kvp in sortedDict)
            {
                kvp.Key.transform.SetAsFirstSibling();
            }
        }

        public YGUITextBubble GetBubbleToUse(Entity linkedEnt)
        {
            foreach(YGUITextBubble bubble in m_BubblesPool)
            {
                // A bubble already linked to the same entity is reused first,
                // so one entity never stacks two bubbles.
                if((linkedEnt != null) && (bubble.LinkedToEnt == linkedEnt))
                {
                    // The match may still be showing. Show then restarts its cycle with the new
                    // text.
                    return bubble;
                }
            }

            foreach(YGUITextBubble bubble in m_BubblesPool)
            {
                // Otherwise a free bubble is reused.
                if(!bubble.IsActive)
                {
                    return bubble;
                }
            }

            // With no free bubble the pool grows. The false argument keeps the prefab's local
            // layout under the canvas.
            GameObject go = Instantiate(m_BubblePrefab);
            go.transform.SetParent(m_ParentCanvasTr, false);
            YGUITextBubble newBubble = go.GetComponent<YGUITextBubble>();
            m_BubblesPool.Add(newBubble);

            return newBubble;
        }

        void HandleBubbleActivated(YGUITextBubble bubble)
        {
            if(!m_ActiveBubbles.Contains(bubble))
            {
                m_ActiveBubbles.Add(bubble);
            }

            // Ordering only matters once bubbles can overlap.
            if(m_ActiveBubbles.Count > 1)
            {
                StartCoroutine(SetBubblesOrder());
            }
        }

        void HandleBubbleDeactivated(YGUITextBubble bubble)
        {
            if(m_ActiveBubbles.Contains(bubble))
            {
                m_ActiveBubbles.Remove(bubble);
            }

            if(m_ActiveBubbles.Count < 2)
            {
                // This stops every coroutine on the manager, including the ordering loop started
                // in Awake.
                StopAllCoroutines();
            }
        }

        public List<YGUITextBubble> ActiveBubbles { get { return m_ActiveBubbles; } }

        /// <summary>
        /// Hide or Show all 'floating bubbles' if a panel is open or closed.
        /// </summary>
        void HandleGUIPanelsOpen()
        {
            HandleOverlayingPanelToggled(true);
        }
        void HandleGUIPanelsClosed()
        {
            HandleOverlayingPanelToggled(false);
        }
        void HandleOverlayingPanelToggled(bool enabled)
        {
            TempHide(enabled);
        }
        void TempHide(bool hide)
        {
            foreach (YGUITextBubble bubble in m_ActiveBubbles)
            {
                if (hide)
                {
                    bubble.TempHide();
                }
                else
                {
                    bubble.ShowTempHidden();
                }
            }
            // Bubbles that were not active when hiding started lose any leftover hidden flag, so
            // they show normally when reused.
            foreach (YGUITextBubble bubble in m_BubblesPool)
            {
                if (!hide)
                {
                    bubble.RemoveTempHidenFlag();
                }
            }
        }
    }
}
