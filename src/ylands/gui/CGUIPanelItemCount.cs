/*
 * Lets the player choose how many of an item to use, and reports the choice through a callback.
 * Init answers at once with defaultCount when the stack holds a single item or the stack
 * confirmation binding is off. Otherwise Init shows the panel and sets up the slider, and the item
 * and callback are kept in fields until the closing call. OnDone then reports the rounded slider
 * value, while OnCancel and ForceClose report 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace ylands.gui
{
    public class CGUIPanelItemCount : CGUIPanel, InputSink
    {
        public Text m_TextCountMin;
        public Text m_TextCountMax;
        public Text m_TextCountCurr;

        public Slider m_Slider;

        System.Action<Item, int> OnCountChoosen;
        Item Item;
        CGUIPanel m_ParentPanel;

        public CGUIPanelItemCount() {
        }

        public void Init(int minCount, int maxCount, int setCount, Item item, System.Action<Item, int> onCountChoosen, bool returnToPrevPanel = true, int defaultCount = 1, bool withWarning = true)
        {
            // Example: maxCount 1 skips the slider even with confirmation on, and maxCount 5 with
            // confirmation off also skips it; both report defaultCount, which is 1 unless given.
            if (maxCount == 1 || !Keybindings.Get(ActionTrigger.STACK_CONFIRMATION).State)
            {
                if(withWarning && maxCount == 1)
                {
                    // The can't-be-stacked warning needs confirmation turned on and a warnings
                    // instance; otherwise the single item is taken without a message.
                    if (Keybindings.Get(ActionTrigger.STACK_CONFIRMATION).State && CSingleton<YGUIWarnings>.Instance != null)
                    {
                        CSingleton<YGUIWarnings>.Instance.ShowMessage(LanguageManager.Instance.GetTextValue("general.warning.itemCantBeStacked", false));
                    }
                }

                onCountChoosen(item, defaultCount);
                return;
            }

            this.Item = item;

            if (!this.IsActive)
            {
                g.PanelManager.ShowPanel(this);
            }

            this.OnCountChoosen = onCountChoosen;

            this.m_TextCountMin.text = minCount.ToString();
            this.m_TextCountMax.text = maxCount.ToString();
            this.m_TextCountCurr.text = setCount.ToString();

            this.m_Slider.minValue = minCount;
            this.m_Slider.maxValue = maxCount;
            this.m_Slider.value = setCount;
            // wholeNumbers keeps the slider value integral, so the int casts in RefreshText and
            // OnDone read the same count the player sees.
            this.m_Slider.wholeNumbers = true;

            RefreshText();
        }

        private void RefreshText() { this.m_TextCountCurr.text = ((int)m_Slider.value).ToString(); }

        public void OnValueChanged()
        {
            RefreshText();
        }

        public void OnDone()
        {
            this.OnCountChoosen(this.Item, (int)Mathf.Round(m_Slider.value));
            g.PanelManager.GoBackInPanelSuccession();
        }

        private void OnApplicationFocus(bool focusGained) {
        }
        public override void ForceClose() {
            // A forced close counts as a cancel, so the callback gets 0 for the stored item before
            // the base close runs.
            OnCountChoosen(this.Item, 0);
            base.ForceClose();
        }

        public void OnCancel()
        {
            g.PanelManager.GoBackInPanelSuccession();
            OnCountChoosen(this.Item, 0);
        }
        #region InputSink implementation

        bool InputSink.HasCursor
        {
            get { return true; }
        }

        public bool ProcessInput(FrameInput input) { return false; }

        public void OnFocusChange(InputSinkFocusChange change) { }

        #endregion
    }

}
