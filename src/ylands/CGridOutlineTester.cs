/*
 * Loads the valid-placement material on Start and builds cyan line outlines for this object's grid
 * item; Refresh destroys any earlier outline object before it creates a new one.
 */
using Base.Assets;
using UnityEngine;

namespace ylands
{
    public class CGridOutlineTester : MonoBehaviour
    {
        private GameObject m_Outlines;
        private Material m_ValidMaterial;

        void Start()
        {
            m_ValidMaterial = AssetManager.Instance.Load<Material>("Materials/PlacerPreviewValid");

            Refresh();
        }

        private void Refresh()
        {
            if (m_Outlines)
                Destroy(m_Outlines);

            m_Outlines = ItemUtils.CreateLineOutlinesForGridItem(gameObject, gameObject.transform, m_ValidMaterial, Color.cyan, 0.005f);
        }
    }
}
