// Stand-in for the engine (UnityEngine.EventSystems.EventSystem): keeps the selected object and sends select/deselect; knows the object under the pointer and sends pointer enter/exit when it changes.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => m_CurrentSelected;
        public bool alreadySelecting => m_SelectionGuard;

        void OnEnable()
        {
            if (current == null)
                current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }

        // No pointer device is attached: the object under the pointer (what the input module's raycast of the canvases
        // would find) is set by whoever drives the input, as Input.SetKey sets the keys; none by default. As the input
        // module, a change sends pointer exit to the old object and its parents that do not hold the new one, then enter.
        GameObject m_PointerOver;
        public GameObject pointerOverObject
        {
            get { return m_PointerOver; }
            set
            {
                var data = new PointerEventData(this);
                Transform from = m_PointerOver != null ? m_PointerOver.transform : null, to = value != null ? value.transform : null;
                for (Transform t = from; t != null && (to == null || !to.IsChildOf(t)); t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                m_PointerOver = value;
                for (Transform t = to; t != null && (from == null || !from.IsChildOf(t)); t = t.parent)
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
            }
        }
        public bool IsPointerOverGameObject() { return pointerOverObject != null && pointerOverObject.activeInHierarchy; }
        public bool IsPointerOverGameObject(int pointerId) { return IsPointerOverGameObject(); }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard || selected == m_CurrentSelected)
                return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }
    }
}
