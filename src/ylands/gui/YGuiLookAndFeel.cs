using System;
using UnityEngine;

namespace ylands.gui
{
    /// <summary>
    /// Colours the slot grids lay over items, set on the canvas.
    /// </summary>
    [Serializable]
    public class YGuiLookAndFeel
    {
        public Color BrokenItemOverlay = new Color(0.8f, 0.1f, 0.1f, 0.35f);
        public Color DisabledItemOverlay = new Color(0.2f, 0.2f, 0.2f, 0.6f);
        public Color DisabledBrokenItemOverlay = new Color(0.45f, 0.1f, 0.1f, 0.6f);
    }
}
