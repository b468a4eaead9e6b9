/*
 * Drives a native ambient occlusion plugin and blends its result into the camera image. Initialize
 * is reference counted: the first call routes the plugin's log messages to Debug.Log and creates
 * the two materials, and later calls only increase the count. Render creates the output texture on
 * first use and recreates it on a size change. It then passes the plugin that texture, the AO
 * parameters and the camera matrices, queues the plugin's render event and blits the source
 * through the AO material. Destroy frees the materials and texture once the count returns to zero.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;

namespace ylands
{
    public class HBAOPlus
    {
        //HBAO+ (DirectX11 API)

        private const string HbaoPluginName = "HBAO_Plugin.x64";

        [DllImport(HbaoPluginName, CharSet = CharSet.Ansi)]
        static extern void LinkDebug([MarshalAs(UnmanagedType.FunctionPtr)]System.IntPtr debugCal);

        [DllImport(HbaoPluginName, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern int GetEventID();

        [DllImport(HbaoPluginName, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern void SetAoParameters(float Radius, float Bias, float PowerExponent,
                                                bool EnableBlur, int BlurRadiusMode, float BlurSharpness,
                                                int BlendMode);

        [DllImport(HbaoPluginName, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern void SetInputData(
                                        float MetersToViewSpaceUnits, float[] pProjectionMatrix, float[] pWorldToViewMatrix,
                                        float height, float width, float topLeftX, float topLeftY, 
                                        float minDepth, float maxDepth,
                                        bool useNormals);

        [DllImport(HbaoPluginName, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern void SetNormalsData(IntPtr pNormalsTexture);
                                
        [DllImport(HbaoPluginName, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        static extern void SetOutputData(
                                        IntPtr pOutputTexture);
                                
        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        delegate void DebugLog (string log);
        /// <summary>
        /// Kept in a static field so the delegate stays alive while native code holds the function
        /// pointer made from it.
        /// </summary>
        static readonly DebugLog debugLog = new DebugLog (DebugWrapper);
        static readonly System.IntPtr functionPointer = Marshal.GetFunctionPointerForDelegate (debugLog);

        /// <summary>
        /// Reused every frame; Unity's Matrix4x4 indexer walks column by column, so these arrays
        /// hold the matrices in column-major order.
        /// </summary>
        static float[] _projMatrixArray = new float[16];
        static float[] _viewMatrixArray = new float[16];

        /// <summary>
        /// Only the first Initialize sets up, and only the Destroy that brings the count back to
        /// zero frees resources.
        /// </summary>
        static int _referenceCount = 0;
        static Shader _fetchDepthShader;
        static Shader _hbaoShader; 
        static Material _fetchDepthMaterial;
        static Material _hbaoMaterial;
        static RenderTexture _hbaoTexture;
        static IntPtr _hbaoTextureNativePtr;

        static void DebugWrapper (string log)
        {
            Debug.Log (log);
        }

        public static void Initialize()
        {
            if (_referenceCount != 0)
            {
                _referenceCount++;
                return;
            }

            LinkDebug(functionPointer);

            _fetchDepthShader = Shader.Find("Hidden/HBAO+/FetchDepth");
            _hbaoShader = Shader.Find("Hidden/ylands/HBAO+");

            _fetchDepthMaterial = new Material(_fetchDepthShader);
            _fetchDepthMaterial.hideFlags = HideFlags.DontSave;

            _hbaoMaterial = new Material(_hbaoShader);
            _hbaoMaterial.hideFlags = HideFlags.DontSave;

            _referenceCount++;
        }

        public static void Destroy()
        {
            _referenceCount--;

            if (_referenceCount == 0)
            {
                if (_fetchDepthMaterial)
                    GameObject.DestroyImmediate (_fetchDepthMaterial);
                if (_hbaoMaterial )
                    GameObject.DestroyImmediate (_hbaoMaterial);

                if (_hbaoTexture != null)
                {
                    _hbaoTexture.Release();
                    GameObject.DestroyImmediate (_hbaoTexture);
                    // Nulled so the next Render creates a new texture.
                    _hbaoTexture = null;
                }
            }
        }

        /// <summary>
        /// Initialize must have run first, since the materials used here are created there.
        /// </summary>
        public static void Render (RenderTexture source, RenderTexture destination, Camera camera, AmbientOcclusion ao)
        {
            // The texture always matches the source size; the native pointer is fetched again each
            // time because the old one belongs to the released texture.
            if (_hbaoTexture == null)
            {
                _hbaoTexture = new RenderTexture(source.width, source.height, 0);
                _hbaoTexture.Create();
                _hbaoTextureNativePtr = _hbaoTexture.GetNativeTexturePtr();
            }
            if (_hbaoTexture.width != source.width || _hbaoTexture.height != source.height)
            {
                _hbaoTexture.Release();
                GameObject.DestroyImmediate (_hbaoTexture);
                _hbaoTexture = new RenderTexture(source.width, source.height, 0);
                _hbaoTexture.Create();
                _hbaoTextureNativePtr = _hbaoTexture.GetNativeTexturePtr();
            }

            // The output target and AO parameters go to the plugin before the input data; blend
            // mode is fixed at 0.
            SetOutputData(_hbaoTextureNativePtr);
            SetAoParameters(ao.HbaoRadius, ao.HbaoBias, ao.HbaoPowerExponent,
                            ao.HbaoEnableBlur, (int)ao.HbaoBlurRadius, ao.HbaoBlurSharpness,
                            0);

            // Converted into the convention of the graphics API in use; false means the result is
            // not for drawing into a render texture.
            var projMatrix = GL.GetGPUProjectionMatrix(camera.projectionMatrix, false);
            var viewMatrix = camera.cameraToWorldMatrix;
            for (int i = 0; i < 16; i++)
            {
                _projMatrixArray[i] = projMatrix[i];
                _viewMatrixArray[i] = viewMatrix[i];
            }
            // One meter per view-space unit, a viewport covering the whole screen from the
            // top-left corner, a depth range of 0 to 1 and normals off; height comes before width,
            // as the import declares.
            SetInputData(
                    1, _projMatrixArray, _viewMatrixArray,
                    Screen.height, Screen.width, 0.0f, 0.0f, 
                    0.0f, 1.0f, false);

            // Depth-fetch pass 1 is made active, then the plugin's render event is queued under
            // the ID the plugin reports; its output goes into the texture given to SetOutputData.
            _fetchDepthMaterial.SetPass (1);
            GL.IssuePluginEvent(GetEventID());
            // Shader pass 1 is used when RenderOnlyOcclusion is set, pass 0 otherwise; either pass
            // gets both the AO result and the source image.
            int pass = ao.RenderOnlyOcclusion ? 1 : 0;
            _hbaoMaterial.SetTexture("_AoResult", _hbaoTexture);
            _hbaoMaterial.SetTexture("_MainTex", source);
            Graphics.Blit (source, destination, _hbaoMaterial, pass);
        }
    }
}
