/*
 * Both indicators show only outside VR mode and while ImGuiR.IsCapture() returns true.
 */
using UdpKit;
using UnityEngine;

namespace ylands
{
    public static partial class EnergyUtility
    {
        public static bool ShouldShowPortMarker
        {
            get
            {
                return !UnityFx.IsInVrMode() && ImGuiR.IsCapture();
            }
        }
        public static bool ShouldShowPowerIndicator
        {
            get
            {
                return !UnityFx.IsInVrMode() && ImGuiR.IsCapture();
            }
        }
    }
}
