using UnityEngine;

namespace ylands.gui
{
    /// <summary>
    /// Base of the components a slot model carries to strip parts that the GUI does not show.
    /// YGuiUtility.SanitizeGuiGo calls SanitizeSelf on each one found in the model.
    /// </summary>
    public abstract class YGuiSlotGoSanitizer : MonoBehaviour
    {
        public abstract void SanitizeSelf();
    }
}
