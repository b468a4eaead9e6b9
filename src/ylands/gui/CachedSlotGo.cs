using UnityEngine;

namespace ylands.gui
{
    /// <summary>
    /// A sanitized slot model held by YGuiSlotGoCache, with the key it was built from.
    /// </summary>
    public class CachedSlotGo
    {
        public SlotGoKey Key;
        public GameObject Go;

        public CachedSlotGo(SlotGoKey key, GameObject go)
        {
            Key = key;
            Go = go;
        }
    }
}
