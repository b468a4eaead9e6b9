/*
 * Renders one hotbar entry inside a grid slot. OnContentChanged takes a HotbarSlotData and picks a
 * model key and an indicator by content type. It tints the selection image for broken items or
 * uncraftable recipes, then loads the model. Selecting or deselecting the slot scales the model
 * (1.5 or 1), resizes the selection image and shows the entry's name as a tooltip. Grid slot 0 has
 * no hotbar entry, so hotbar indices are the slot index minus one, and the last grid slot is
 * reported as the sticky slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// An universal content renderer for use in hotbar slots
    /// </summary>
    public class YGUISlotContentHotbarBase : YGUISlotContent
    {
        #region  Displayed content

        /// <summary>
        /// The hotbar content displayed in this slot
        /// </summary>
        protected HotbarSlotData _displayedContent;

        /// <summary>
        /// Grid slot 1 maps to hotbar index 0, so slot 0 yields -1.
        /// </summary>
        public int IndexInHotbar
        {
            get { return SlotIdx - 1; }
        }

        public HotbarSlotData HotbarData
        {
            get { return _displayedContent; }
        }

        private Image SelectionImage
        {
            get { return m_ParentSlot.SelectionObject.GetComponent<Image>(); }
        }


        #endregion

        /// <summary>
        /// Passing noanim, or having a drag just end, suppresses the move-in animation; an EMPTY
        /// entry instead triggers move-out unless a drag just ended. Each call first restores the
        /// selection tint and clears the catalog-shortcut and indicator state, so nothing carries
        /// over from the previous entry.
        /// </summary>
        public virtual void OnContentChanged(HotbarSlotData content, bool noanim = false)
        {
            _displayedContent = content;

            // model change animation
            if (ContentDraggedRecently || noanim)
            {
                CurrentModelChangeAnim = EModelChangeAnimation.None;
            }
            else
            {
                CurrentModelChangeAnim = EModelChangeAnimation.MoveIn;
            }

            IsCatalogShortcut = false;
            ContentImageIndicator = EContentImageIndicator.None;

            // reset the selection color to default
            Image selImg = SelectionImage;
            // Only the RGB channels are reset; alpha keeps whatever value the image already had.
            Color c = selImg.color;
            c.r = 1;
            c.g = 0.6431373f;
            c.b = 0.26666668f;
            selImg.color = c;

            SlotGoKey contentsKey = default(SlotGoKey);
            switch (content.Type)
            {
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.CUBE_VEHICLE:
                case HotbarSlotContentType.CUBE_ANIMAL:
                    contentsKey = SlotGoKey.FromEntityVariant(content.Entity, content.Variant);
                    IsCatalogShortcut = true;
                    break;

                case HotbarSlotContentType.ITEM:
                    // The cast expects the stored item to be an Item; items with InfiniteUse count
                    // as catalog shortcuts.
                    Item it = (Item) content.Item;
                    contentsKey = SlotGoKey.ForItem(it);
                    ContentImageIndicator = GetContentImageIndicator(it.Prototype);
                    IsCatalogShortcut = it.InfiniteUse;

                    if (it.IsBroken)
                    {
                        // With red left at 1 and green and blue zeroed, a broken item's selection
                        // becomes pure red.
                        c.g = c.b = 0;
                        selImg.color = c;
                    }
                    break;

                case HotbarSlotContentType.RECIPE:
                    int? craftCount = CSingleton<HotbarRecipeAvailability>.Instance.GetCraftCount(content.Recipe);
                    // Only a known count of zero tints the slot; a null count leaves the default
                    // tint.
                    if (craftCount.HasValue && craftCount == 0)
                    {
                        c.g = c.b = 0;
                        selImg.color = c;
                    }
                    // Only the prefab is set, taken from the product entity's first world prefab,
                    // so that list needs at least one element.
                    contentsKey.Prefab = content.Recipe.EntityProduct.WorldPrefabs[0];
                    ContentImageIndicator = EContentImageIndicator.Parts;
                    IsCatalogShortcut = false;
                    break;

                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    EntityPrototype prototype = content.Link.Prototype;
                    contentsKey = SlotGoKey.FromEntityVariant(prototype, content.Variant);
                    IsCatalogShortcut = true;
                    break;

                case HotbarSlotContentType.EMPTY:
                    if (ContentDraggedRecently == false)
                    {
                        CurrentModelChangeAnim = EModelChangeAnimation.MoveOut;
                    }

                    // RemoveContent also resets the displayed data and returns the model scale to
                    // 1.
                    RemoveContent();
                    break;

                default:
                    CDebug.UnhandledCase(content.Type);
                    break;
            }

            // fill with model
            if (contentsKey)
            {
                // This runs only when the key converts to true; the EMPTY and unhandled cases
                // leave the key at its default.
                AssignSanitizedContentGo(contentsKey);
            }

            // refresh the selection, make animations, and reshow tooltip
            if (m_ParentSlot.IsSelected)
            {
                // Re-running selection reapplies the 1.5 scale, the selection height and the
                // tooltip for the new content.
                OnSlotSelect();
            }
        }

        /// <summary>
        /// Will fire the OnContentChange() for the represented hotbar entry. Used when the hotbar is shown.
        /// </summary>
        public void FireContentChange()
        {
            // Reads the current entry from the player's hotbar at this slot's index, so the player
            // must exist when this is called.
            OnContentChanged(g.Player.GetHotbarSlot(IndexInHotbar));
        }

        /// <summary>
        /// Deallocs the current asset
        /// </summary>
        public override void RemoveContent()
        {
            // The reset happens before the base removal, so anything reading the displayed data
            // during it already sees empty content.
            _displayedContent = new HotbarSlotData();

            base.RemoveContent();

            // fit scale
            ScaleObjectModelTr(1);
        }

        /// <summary>
        /// Changes slot selection attributes (and possibly the object itself)
        /// </summary>
        protected override void RefreshSelection()
        {
            SetSelObjectSize();
        }

        /// <summary>
        /// Shows the slot context tooltip
        /// </summary>
        private void ShowTooltip()
        {
            // Types without a name, such as EMPTY, leave this empty, and then no tooltip is shown.
            string name = string.Empty;

            switch (_displayedContent.Type)
            {
                case HotbarSlotContentType.CUBE_ANIMAL:
                case HotbarSlotContentType.CUBE_ENTITY:
                case HotbarSlotContentType.RECIPE:
                case HotbarSlotContentType.CUBE_VEHICLE:
                    name = (_displayedContent.Data as IDataDefinition).GetNameTr();
                    break;
                case HotbarSlotContentType.ITEM:
                    name = _displayedContent.Item.NameTr;
                    break;
                case HotbarSlotContentType.CUBE_SPAWN_CHAIN_LINK:
                    name = _displayedContent.Link.Prototype.NameTr;
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(name))
            {
                // Places the tooltip 40 units above the content's local position, converted
                // through the parent slot's transform into world space.
                Vector3 cPos = m_ParentSlot.transform.TransformPoint(transform.localPosition + Vector3.up*40);
                CSingleton<YGUITooltip>.Instance.Show(name, cPos, 1.5f);
            }
        }

        /// <summary>
        /// Sets the relative scale of the contents
        /// </summary>
        /// <param name="scale"></param>
        protected void ScaleObjectModelTr(float scale)
        {
            // Applies a uniform scale to the pivot link transform; 1 is the normal size and
            // selection uses 1.5.
            _pivotLinkTransform.localScale = Vector3.one * scale;
        }

        #region  Control

        /// <summary>
        /// Execute event, activates the represented hotbar slot
        /// </summary>
        protected override void OnExecute(int controlId)
        {
            // Only control id -1 requests activation of this slot's hotbar index.
            if (controlId == -1)
            {
                g.YHotbar.RequestActivateHotbarSlotIndex(IndexInHotbar, true);
            }
        }

        #endregion

        /// <summary>
        /// Selection by an input device
        /// </summary>
        public override void OnSlotSelect()
        {
            // Without a player there is nothing to select, so base selection is skipped as well.
            if (ylands.g.Player == null)
            {
                return;
            }
            base.OnSlotSelect();

            // hide slot tooltip if any
            CSingleton<YGUITooltip>.Instance.Hide();

            // The tooltip hidden above is replaced by ShowTooltip only after the model is scaled
            // up and the selection resized.
            ScaleObjectModelTr(1.5f);
            SetSelObjectSize();
            ShowTooltip();
        }

        public bool IsStickySlot
        {
            get
            {
                // True only for the last slot of the parent grid, for example slot 9 in a grid of
                // 10.
                return SlotIdx == ParentSlotGrid.SlotsCount - 1;
            }
        }

        /// <summary>
        /// Deselection by an input device
        /// </summary>
        public override void OnSlotDeselect()
        {
            base.OnSlotDeselect();

            // unscale
            ScaleObjectModelTr(1);
        }

        /// <summary>
        /// Adjusts the size of the selection image
        /// </summary>
        protected void SetSelObjectSize()
        {
            RectTransform selRectTransform = m_ParentSlot.SelectionObject.GetComponent<RectTransform>();

            // Occupied slots, and slot 0 whatever it holds, get an 80-unit-high selection; empty
            // hotbar slots get 20. The width is kept.
            if (_displayedContent.Type != HotbarSlotContentType.EMPTY || SlotIdx == 0)
            {
                selRectTransform.sizeDelta = new Vector2(selRectTransform.sizeDelta.x, 80);
            }
            else
            {
                selRectTransform.sizeDelta = new Vector2(selRectTransform.sizeDelta.x, 20);
            }
        }

        public override bool IsEmpty
        {
            get { return this._displayedContent.IsEmpty; }
        }
    }
}
