/*
 * Applies height-based fog as an opaque image effect on its camera. Each frame it rebuilds the
 * view frustum's four corner rays in world space and derives fog values from the camera height and
 * the scene fog color. It publishes those values as global shader values, then draws a full-screen
 * quad whose vertex z carries a corner index so the shader can pick the matching ray. The
 * VOLUMETRIC_FOG keyword follows the component's enabled state.
 */
using UnityEngine;

namespace ylands
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class VolumetricFog : MonoBehaviour
    {
        public float GroundHeight = 500f;
        [Range(0.001f, 0.5f)] public float HeightFalloff = 0.06f;
        [Range(0.00001f, 0.1f)] public float Density;
        [Range(0f, 1f)] public float MaxFogIntensity = 0.7f;
        [Range(0f, 1f)] public float MaxDistantFogIntensity = 0.7f;
        [Range(0f, 1f)] public float FogColorSaturation = 1.0f;
        public bool VisualizeFogFactor;

        private Material fogMaterial;

        private int frustumCornersWSParamId;
        private int cameraWSParamId;
        private int volumetricFogParametersParamId;
        private int volumetricFogParameters2ParamId;
        private int volumetricFogColorParamId;
        private int mainTexParamId;

        private float CAMERA_NEAR = 0.5f;
        private float CAMERA_FAR = 50.0f;
        private float CAMERA_FOV = 60.0f;
        private float CAMERA_ASPECT_RATIO = 1.333333f;

        public void Start()
        {
            frustumCornersWSParamId = Shader.PropertyToID("_FrustumCornersWS");
            cameraWSParamId = Shader.PropertyToID("_CameraWS");
            volumetricFogParametersParamId = Shader.PropertyToID("_VolumetricFogParameters");
            volumetricFogParameters2ParamId = Shader.PropertyToID("_VolumetricFogParameters2");
            volumetricFogColorParamId = Shader.PropertyToID("_VolumetricFogColor");
            mainTexParamId = Shader.PropertyToID("_MainTex");

            fogMaterial = new Material(Shader.Find("Ylands/VolumetricFog"));
            // HideAndDontSave keeps this runtime material out of the scene, so OnDestroy has to
            // destroy it explicitly.
            fogMaterial.hideFlags = HideFlags.HideAndDontSave;

            GroundHeight = -0.3f;
        }

        public void OnDisable()
        {
            Shader.DisableKeyword("VOLUMETRIC_FOG");
        }

        public void OnDestroy()
        {
            if (fogMaterial != null)
                DestroyImmediate(fogMaterial);
        }

        public void OnEnable()
        {
            Shader.EnableKeyword("VOLUMETRIC_FOG");
        }

        [ImageEffectOpaque]
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Camera values are read fresh each frame, so the field initial values only act as
            // defaults.
            CAMERA_NEAR = GetComponent<Camera>().nearClipPlane;
            CAMERA_FAR = GetComponent<Camera>().farClipPlane;
            CAMERA_FOV = GetComponent<Camera>().fieldOfView;
            CAMERA_ASPECT_RATIO = GetComponent<Camera>().aspect;

            Matrix4x4 frustumCorners = Matrix4x4.identity;

            float fovWHalf = CAMERA_FOV * 0.5f;

            // These are the near-plane half extents. With near 0.5 and FOV 60, tan(30°) ≈ 0.577
            // gives toTop ≈ 0.289 and, at aspect 1.333, toRight ≈ 0.385.
            Vector3 toRight = GetComponent<Camera>().transform.right * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * CAMERA_ASPECT_RATIO;
            Vector3 toTop = GetComponent<Camera>().transform.up * CAMERA_NEAR * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

            Vector3 topLeft = (GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight + toTop);
            // Every corner is stretched to the far plane along its own direction, using the near
            // corner length times far/near. The four corners have equal length, so topLeft's
            // length serves for all: 0.694 * 50 / 0.5 ≈ 69.4.
            float camScale = topLeft.magnitude * CAMERA_FAR / CAMERA_NEAR;

            topLeft.Normalize();
            topLeft *= camScale;

            Vector3 topRight = (GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight + toTop);
            topRight.Normalize();
            topRight *= camScale;

            Vector3 bottomRight = (GetComponent<Camera>().transform.forward * CAMERA_NEAR + toRight - toTop);
            bottomRight.Normalize();
            bottomRight *= camScale;

            Vector3 bottomLeft = (GetComponent<Camera>().transform.forward * CAMERA_NEAR - toRight - toTop);
            bottomLeft.Normalize();
            bottomLeft *= camScale;

            // The row order topLeft, topRight, bottomRight, bottomLeft matches z indices 0..3 on
            // the quad vertices in CustomGraphicsBlit.
            frustumCorners.SetRow(0, topLeft);
            frustumCorners.SetRow(1, topRight);
            frustumCorners.SetRow(2, bottomRight);
            frustumCorners.SetRow(3, bottomLeft);

            Vector3 camPos = GetComponent<Camera>().transform.position;
            float heightAboveGround = camPos.y - GroundHeight;
            // FH = exp(-falloff * height). With falloff 0.06 at 10 units above GroundHeight,
            // exp(-0.6) ≈ 0.55; below GroundHeight it exceeds 1.
            float FH = Mathf.Exp(-HeightFalloff * heightAboveGround);

            Color fogColor = RenderSettings.fogColor;

            // The fog color is scaled by the current sun light intensity when the time manager
            // exists.
            if (CSingleton<CGameTimeManager>.Instance != null)
                fogColor *= CSingleton<CGameTimeManager>.Instance.SunLightIntensity;

            // normalization relative to most luminance color 
            float avgColor = (fogColor.r + fogColor.g + fogColor.b) / 3;
            avgColor = Mathf.Max(fogColor.r, Mathf.Max(fogColor.g, fogColor.b));
            // FogColorSaturation blends each channel from the brightest channel (at 0) to its own
            // value (at 1). For example, (0.2, 0.4, 0.8) at 0.5 gives (0.5, 0.6, 0.8).
            fogColor.r = Mathf.Lerp(avgColor, fogColor.r, FogColorSaturation);
            fogColor.g = Mathf.Lerp(avgColor, fogColor.g, FogColorSaturation);
            fogColor.b = Mathf.Lerp(avgColor, fogColor.b, FogColorSaturation);

            float allowMultipleFogEffects = 0;
            // From one unit below GroundHeight upward the shader receives 1; deeper than that it
            // receives 1000.
            if (camPos.y > (GroundHeight - 1.0f))
                allowMultipleFogEffects = 1.0f;
            else
                allowMultipleFogEffects = 1000.0f;

            fogMaterial.SetMatrix(frustumCornersWSParamId, frustumCorners);
            fogMaterial.SetVector(cameraWSParamId, camPos);

            // Intensity limits are sent as 1 - max, so a max of 0.7 arrives as 0.3.
            Shader.SetGlobalVector(volumetricFogParametersParamId, new Vector4(Density, HeightFalloff, FH, 1.0f - MaxFogIntensity));
            Shader.SetGlobalVector(volumetricFogParameters2ParamId, new Vector4(1.0f - MaxDistantFogIntensity, allowMultipleFogEffects, GroundHeight, 0));
            Shader.SetGlobalColor(volumetricFogColorParamId, fogColor);

            CustomGraphicsBlit(source, destination, fogMaterial);                                                   // CUSTOM BLIT (DRAWS ORTHO QUAD WITH CORNER INDICES)
        }

        void CustomGraphicsBlit(RenderTexture source, RenderTexture dest, Material fxMaterial)
        {
            // Draws with GL instead of Graphics.Blit so that each vertex can carry its own z value
            // as a corner index.
            RenderTexture.active = dest;

            fxMaterial.SetTexture(mainTexParamId, source);

            // LoadOrtho maps 0..1 to the full viewport, and PushMatrix/PopMatrix restore the
            // previous matrices afterwards.
            GL.PushMatrix();
            GL.LoadOrtho();

            // Pass 1 shows the fog factor in place of the fogged image.
            if( VisualizeFogFactor )
                fxMaterial.SetPass(1);
            else
                fxMaterial.SetPass(0);

            GL.Begin(GL.QUADS);
            GL.MultiTexCoord2(0, 0.0f, 0.0f);
            GL.Vertex3(0.0f, 0.0f, 3.0f);                                   // BL
            GL.MultiTexCoord2(0, 1.0f, 0.0f);
            GL.Vertex3(1.0f, 0.0f, 2.0f);                                   // BR
            GL.MultiTexCoord2(0, 1.0f, 1.0f);
            GL.Vertex3(1.0f, 1.0f, 1.0f);                                   // TR
            GL.MultiTexCoord2(0, 0.0f, 1.0f);
            GL.Vertex3(0.0f, 1.0f, 0.0f);                                   // TL
            GL.End();

            GL.PopMatrix();
        }
    }
}
