// Stand-in for the engine (UnityEngine.UI.ScrollRect): keeps its content and velocity.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [System.Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Nothing applies this velocity here: content is not moved and it never decays.
        /// </summary>
        public Vector2 velocity { get; set; }

        public void StopMovement() { velocity = Vector2.zero; }
    }
}
