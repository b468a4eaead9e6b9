// Stand-in for the engine (UnityEngine.RectTransform): a Transform placed by anchors, pivot and size within its parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        /// <summary>
        /// Only localPosition is stored in this stub, so changing anchors, pivot or the parent's
        /// size keeps localPosition and shifts anchoredPosition; the engine keeps anchoredPosition
        /// and moves the transform instead.
        /// </summary>
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        Vector2 ParentSize
        {
            get
            {
                var p = parent as RectTransform;
                return p != null ? p.rect.size : Vector2.zero;
            }
        }

        // Where the anchors put the pivot within the parent's rectangle, in the parent's space.
        Vector2 AnchorReference
        {
            get
            {
                var p = parent as RectTransform;
                if (p == null)
                    return Vector2.zero;
                Rect r = p.rect;
                return new Vector2(
                    r.xMin + r.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x),
                    r.yMin + r.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 a = AnchorReference;
                Vector3 l = localPosition;
                return new Vector3(l.x - a.x, l.y - a.y, l.z);
            }
            set
            {
                Vector2 a = AnchorReference;
                localPosition = new Vector3(value.x + a.x, value.y + a.y, value.z);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 p = anchoredPosition3D; return new Vector2(p.x, p.y); }
            set { anchoredPosition3D = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1f - pivot.x), offset.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            Vector2 d = sizeDelta;
            if (axis == Axis.Horizontal)
                d.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else
                d.y = size - ps.y * (anchorMax.y - anchorMin.y);
            sizeDelta = d;
        }

    }
}
