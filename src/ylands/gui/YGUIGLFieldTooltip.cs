/*
 * Shows a tooltip while the pointer is over this object. The text is the description of the field
 * on the nearest ancestor YGUIGLPanelElement, or m_OverrideTextId when that description is empty.
 * Awake caches that field once.
 */
using UnityEngine;

namespace ylands.gui
{
  public class YGUIGLFieldTooltip : MonoBehaviour, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
  {
    public string m_OverrideTextId = null;

    YGUIGLPanelElement m_Element;
    ylands.scripts.IYFieldInfo m_Field;

    void Awake()
    {
      m_Element = GetParentElement();
      if (m_Element != null)
      {
        m_Field = m_Element.m_Field;
      }
    }

    YGUIGLPanelElement GetParentElement()
    {
      Transform parentTr = transform.parent;
      YGUIGLPanelElement element = null;
      // The search starts at the parent, so an element on this object itself is ignored, and the
      // result is null when no ancestor has one.
      while (parentTr != null && element == null)
      {
        element = parentTr.GetComponent<YGUIGLPanelElement>();
        parentTr = parentTr.parent;
      }
      return element;
    }

    #region IPointerEnterHandler implementation
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
      string tooltipText = m_OverrideTextId;
      // A non-empty field description takes precedence over the override id, and with neither set
      // nothing is shown.
      if (m_Field != null && !string.IsNullOrEmpty(m_Field.Description))
      {
        tooltipText = m_Field.Description;
      }

      if (!string.IsNullOrEmpty(tooltipText))
      {
        g.Tooltip.ShowID(tooltipText, Input.mousePosition);
      }
    }
    #endregion

    #region IPointerExitHandler implementation
    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
      // Hides even when entering showed nothing.
      g.Tooltip.Hide();
    }
    #endregion
  }
}
