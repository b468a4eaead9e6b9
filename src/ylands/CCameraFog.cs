/*
 * Static helper that ends fog 5 units short of the active camera's far plane and starts it 20 to
 * 350 units earlier, depending on quality; a far plane of 1000 at 0.5 gives an end of 995 and a
 * start of 810.
 */
using UnityEngine;

namespace ylands
{
    public class CCameraFog : MonoBehaviour
    {
        private const float FOG_THICKNESS_MIN = 20f;
        private const float FOG_THICKNESS_MAX = 350f;

        public static void RefreshFog()
        {
            if (CSingleton<CCameraManager>.Instance == null || CSingleton<CCameraManager>.Instance.activeCamera == null)
            {
                return;
            }

            RenderSettings.fogEndDistance = CSingleton<CCameraManager>.Instance.activeCameraComp.farClipPlane - 5;
            RenderSettings.fogStartDistance = RenderSettings.fogEndDistance - (Mathf.Lerp(FOG_THICKNESS_MIN, FOG_THICKNESS_MAX, GfxQualityConfig.Current.RelativeFarPlaneDistance));
        }
    }
}
