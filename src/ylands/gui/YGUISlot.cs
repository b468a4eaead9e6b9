/*
 * A UI grid cell that finds its count, size, favorite, overlay and highlight child widgets by name
 * in Awake, then is bound to a parent grid and its content component through Init. Clicking it
 * asks the parent grid to make it the selected slot when the grid allows selection. OnSelect and
 * OnDeselect toggle the selection object and pass the change on to the content. Its properties let
 * content components write the corner texts and toggle the overlay and highlight, each doing
 * nothing when the matching child was not found. Awake must run before these properties are used,
 * since it fills the child references.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ylands.gui
{


    public class YGUISlot : MonoBehaviour, IDropHandler, IPointerClickHandler
    {
        /// <summary>
        /// Shown while the slot is selected, or while something is dragged over an unselected slot.
        /// When null, drag-over feedback darkens the slot's own Image instead.
        /// </summary>
        public GameObject m_SelectionGo;

        private Image m_Overlay;
        private Image m_Highlight;
        /// <summary>
        /// Overlay color captured in Awake; OverlayEnabled puts it back each time the overlay is
        /// toggled.
        /// </summary>
        private Color m_BaseOverlayColor;

        public int m_GridIdx = 0;

        private YGUISlotGrid m_ParentGrid;
        private YGUISlotContent m_Content;

        private bool m_IsSelected;

        private Text m_CountText;
        private Text m_SizeText;
        private Image m_FavoriteIndicator;

        public bool m_DragContent = true;
        public bool m_ChangeContent = true;
        [HideInInspector]
        public bool m_DragContentInit = true;

        /// <summary>
        /// Magenta marks that no Image was found on the slot; ToggleDragOverEffect skips the color
        /// tint while the field still holds it.
        /// </summary>
        private Color m_DefaultSlotBcgColor = Color.magenta;

        private void Awake()
        {
            m_DragContentInit = true;
            // Dragging starts disabled, whatever value was serialized.
            m_DragContent = false;
            foreach (Transform child in transform)
            {
                // Children are matched by a substring of their name, and each check is
                // independent, so one child whose name holds several keys fills several
                // references.
                if (child.name.Contains("Cout") || child.name.Contains("Count"))
                {
                    m_CountText = child.GetComponent<Text>();
                    m_CountText.enabled = false;
                    // Going through the setter keeps the label hidden, because the text is empty.
                    CountText = string.Empty;
                }
                if (child.name.Contains("Size"))
                {
                    m_SizeText = child.GetComponent<Text>();
                    m_SizeText.enabled = false;
                    SizeText = string.Empty;
                }
                if (child.name.Contains("Favorite Sign"))
                {
                    m_FavoriteIndicator = child.GetComponent<Image>();
                }
                if (child.name.Contains("Overlay"))
                {
                    m_Overlay = child.GetComponent<Image>();
                    m_BaseOverlayColor = m_Overlay.color;
                }
                if (child.name.Contains("Highlight"))
                {
                    m_Highlight = child.GetComponent<Image>();
                }

                // Once an overlay is found, it is hidden and given a CanvasGroup that does not
                // block raycasts, so pointer events pass through it to the slot.
                if (m_Overlay != null)
                {
                    m_Overlay.enabled = false;
                    CanvasGroup canvas = m_Overlay.GetComponent<CanvasGroup>();
                    if (!canvas)
                    {
                        canvas = m_Overlay.gameObject.AddComponent<CanvasGroup>();
                    }

                    canvas.blocksRaycasts = false;

                }

                // The slot's own background color is kept for the drag-over tint.
                Image img = GetComponent<Image>();
                if (img)
                {
                    m_DefaultSlotBcgColor = img.color;
                }
            }
        }

        /// <summary>
        /// Called with this slot's position in the grid. The content is looked up now, and only the
        /// selection visual is reset; m_IsSelected and the content are left untouched.
        /// </summary>
        public void Init(YGUISlotGrid parentGrid, int gridIdx)
        {
            GridIdx = gridIdx;
            ParentGrid = parentGrid;
            m_Content = GetContent();
            Deselect();
        }

        // only checks first level of children
        private YGUISlotContent GetContent()
        {
            YGUISlotContent contentScript = null;
            foreach (Transform child in transform)
            {
                if ((contentScript = child.GetComponent<YGUISlotContent>()))
                {
                    return contentScript;
                }
            }
            // Reached only when no direct child has a content component. The slot and its parent
            // are logged, and callers get null.
            Debug.Log("no content for " + gameObject + "/" + gameObject.transform.parent);
            return null;
        }

        private void ToggleSelectedVisual(bool enable)
        {

            if (!m_SelectionGo) return;
            m_SelectionGo.SetActive(enable);
        }

        /// <summary>
        /// Unlike OnDeselect, this only hides the selection object: the content is not notified and
        /// IsSelected keeps its value.
        /// </summary>
        public void Deselect()
        {
            ToggleSelectedVisual(false);
        }

        /// <summary>
        /// Needs a content component, since the result of Content is used directly.
        /// </summary>
        public virtual void OnSelect()
        {
            ToggleSelectedVisual(true);
            Content.OnSlotSelect();
            m_IsSelected = true;
        }

        public virtual void OnDeselect()
        {
            ToggleSelectedVisual(false);
            Content.OnSlotDeselect();
            m_IsSelected = false;
        }

        public void OnDrop(PointerEventData eventData)
        {

        }

        /// <summary>
        /// Only requests selection from the parent grid, so the click has no effect when the grid
        /// disallows selection. Needs ParentGrid set by Init.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (ParentGrid.SlotsAreSelectable)
            {
                ParentGrid.SelectedSlot = this;
            }
        }

        #region PROPERTIES
        public int GridIdx
        {
            get { return this.m_GridIdx; }
            set { m_GridIdx = value;  }
        }

        /// <summary>
        /// The grid position shifted by the parent grid's current scroll base; for example, GridIdx
        /// 3 with a base of 10 gives 13.
        /// </summary>
        public int ScrolledGridIndex
        {
            get { return this.m_GridIdx + m_ParentGrid._currentScrollIndexBase; }
        }

        public YGUISlotGrid ParentGrid
        {
            get { return m_ParentGrid; }
            set { m_ParentGrid = value; }
        }

        /// <summary>
        /// The content child is looked up again on each read while it is null, so one added after
        /// Init is still found.
        /// </summary>
        public YGUISlotContent Content
        {
            get
            {
                if(m_Content == null)
                {
                    m_Content = GetContent();
                }
                return m_Content; 
            }
        }

        public GameObject SelectionObject
        {
            get { return m_SelectionGo; }
        }

        public Vector3 TooltipPos
        {
            get { return this.transform.position; }
        }

        public bool ContentDraggable
        {
            get { return m_DragContent; }
            set { m_DragContent = value;  }
        }

        /// <summary>
        /// True when content changes are disallowed; the setter stores the inverse, so setting
        /// true disallows changes.
        /// </summary>
        public bool ContentImmutable
        {
            get { return !m_ChangeContent; }
            set { m_ChangeContent = !value; }
        }

        public bool IsSelected
        {
            get { return m_IsSelected; }
        }

        public bool IsVisible
        {
            get { return this.gameObject.activeInHierarchy; }
        }

        public Image FavoriteIndicator
        {
            get { return m_FavoriteIndicator; }
            set { m_FavoriteIndicator = value; }
        }

        /// <summary>
        /// Setting the flag also restores the color captured in Awake, discarding any color set
        /// through OverlayColor. Without an overlay child, the getter returns false and the setter
        /// does nothing.
        /// </summary>
        public bool OverlayEnabled
        {
            get { return (m_Overlay == null) ? false : m_Overlay.enabled; }
            set
            {
                if (m_Overlay != null)
                {
                    m_Overlay.enabled = value;
                    m_Overlay.color = m_BaseOverlayColor;
                }
            }
        }

        public bool HighlightEnabled
        {
            get { return (m_Highlight == null) ? false : m_Highlight.enabled; }
            set
            {
                if (m_Highlight != null)
                {
                    m_Highlight.enabled = value;
                }
            }
        }

        /// <summary>
        /// With a selection object, drag-over shows it only on unselected slots, so leaving a drag
        /// never hides a real selection. Otherwise the slot's Image is darkened by 0.01 per
        /// channel, for example 0.50 grey to 0.49, with alpha set to 1 by the three-argument Color
        /// constructor, and the base color is restored on disable.
        /// </summary>
        public void ToggleDragOverEffect(bool enable)
        {
            if (m_SelectionGo != null)
            {
                if(!m_IsSelected)
                {
                    m_SelectionGo.SetActive(enable);
                }
            }
            else if(m_DefaultSlotBcgColor != Color.magenta)
            {
                float multiplier = -0.01f;
                Color dragOverColor = new Color(m_DefaultSlotBcgColor.r + multiplier,
                                                m_DefaultSlotBcgColor.g + multiplier,
                                                m_DefaultSlotBcgColor.b + multiplier);
                Color dragColor = enable ? dragOverColor : m_DefaultSlotBcgColor;
                GetComponent<Image>().color = dragColor;
            }
        }

        /// <summary>
        /// Has no null guard, unlike OverlayEnabled, so it needs an overlay child; the color lasts
        /// until OverlayEnabled is set again.
        /// </summary>
        public Color OverlayColor
        {
            set { m_Overlay.color = value; }
        }


        /// <summary>
        /// Gets or sets text in the bottom right corner.
        /// Can be used for count or size .
        /// Do not blindly override it (count/size)
        /// </summary>
        public string CountText
        {
            get {
                return (m_CountText) ? m_CountText.text : string.Empty;
            }
            set
            {
                // Null or empty text hides the label, so "3" shows it and string.Empty hides it.
                // Without a count child, the value is dropped and the getter returns empty.
                if(m_CountText)
                {
                    m_CountText.text = value;
                    m_CountText.enabled = !String.IsNullOrEmpty(m_CountText.text);
                }
            }
        }

        public Image Overlay
        {
            get { return m_Overlay;  }
        }

        public string SizeText
        {
            get
            {
                return (m_SizeText) ? m_SizeText.text : string.Empty;
            }
            set
            {
                // Same show-when-non-empty rule as CountText, applied to the size child.
                if (m_SizeText)
                {
                    m_SizeText.text = value;
                    m_SizeText.enabled = !String.IsNullOrEmpty(m_SizeText.text);
                }
            }
        }

        #endregion

    }
}
