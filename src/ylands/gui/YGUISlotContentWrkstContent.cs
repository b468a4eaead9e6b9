/*
 * A workstation output slot content that holds either a pending job, shown by its recipe's product
 * item, or a finished stash item that can be claimed. RemoveContent clears both, so at most one is
 * set, and IsEmpty is true only when neither is. UpdateCDTime writes the job's remaining time into
 * the parent slot's count text. Clicking a stash item fires a claim command for the character
 * panel's active workstation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
    public class YGUISlotContentWrkstContent : YGUISlotContent
    {
        private PendingWorkstationJob _job;
        private Item _stashElement;

        public void SetContent(PendingWorkstationJob job)
        {
            RemoveContent();

            if (job == null)
            {
                return;
            }

            _job = job;
            // A job needs a recipe whose item product is set, since that item is what the slot
            // shows.
            AssignStandardItem(_job.Recipe.ItemProduct.Item);

            ToggleDragIfPossible(true);
        }

        public void SetContent(Item product)
        {
            RemoveContent();

            if (product == null)
            {
                return;
            }

            _stashElement = product;

            m_ParentSlot.CountText = string.Empty;

            AssignStandardItem(product.Prototype);

            ToggleDragIfPossible(true);
        }

        public override void RemoveContent()
        {
            _job = null;
            _stashElement = null;
            base.RemoveContent();

            ToggleDragIfPossible(false);
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            ContentHoveredOver = this;

            if (_job != null || _stashElement != null)
            {
                g.Tooltip.Show(this.ContentHintName, m_ParentSlot.TooltipPos);
                CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
            }
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            ContentHoveredOver = null;
            g.Tooltip.Hide();
        }

        /// <summary>
        /// The base OnExecute is not called, so only the stash claim below reacts; pending jobs and
        /// empty slots ignore input.
        /// </summary>
        protected override void OnExecute(int controlId)
        {
            if(_stashElement != null)
            {
                if (controlId == OnClickIndexEventIndicator)
                {
                    CmdWorkstationClaimStashItem.Fire(g.CharPanel.ActiveWorkstation, _stashElement);
                }
            }
        }

        /// <summary>
        /// Leading fields appear only when needed: 3725 s gives "01:02:05", 65 s gives "01:05" and
        /// 42 s gives "42s". With no job, the count text is cleared.
        /// </summary>
        public void UpdateCDTime(float realTimeSecs)
        {
            string str = string.Empty;
            if (_job != null)
            {
                System.TimeSpan time = System.TimeSpan.FromSeconds(realTimeSecs);

                if (time.Hours > 0)
                    str += time.Hours.ToString("D2") + ":";

                if (time.Minutes > 0 || time.Hours > 0)
                    str += time.Minutes.ToString("D2") + ":";

                str += time.Seconds.ToString("D2");

                if(time.Minutes == 0 && time.Hours == 0)
                {
                    str += "s";
                }
            }
            m_ParentSlot.CountText = str;
        }

        public override string ContentHintName
        {
            get
            {
                if (_job != null)
                {
                    return _job.Recipe.NameTr;
                }
                else if (_stashElement != null)
                {
                    return _stashElement.NameTr;
                }

                return string.Empty;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return (_stashElement == null && _job == null);
            }
        }

        /// <summary>
        /// Returns only the stash item; a pending job yields null.
        /// </summary>
        public Item NonPendingContent
        {
            get { return _stashElement; }
        }
    }
}
