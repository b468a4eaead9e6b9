/*
 * Every frame resets this object's RectTransform to fixed values: anchored position (l, r), size
 * delta (t, b) and a top-centre pivot.
 */
using UnityEngine;

public class ScrollbarHandleBugFix : MonoBehaviour
{
    private RectTransform rt;

    public float l = 0.0f;
    public float r = 10f;
    public float t = 20f;
    public float b = 20f;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
    }
    private void Update()
    {
        rt.anchoredPosition = new Vector2(l, r);
        rt.sizeDelta = new Vector2(t, b);
        rt.pivot = new Vector2(0.5f, 1f);
    }
}
