/*
 * Applies the FXAA shader to the camera image with Graphics.Blit. The material is created in Start
 * with DontSave and destroyed in OnDestroy.
 */
using UnityEngine;

namespace ylands
{
    [RequireComponent( typeof ( Camera ) )]
    public class FXAA : MonoBehaviour
    {
        public enum DebugMode
        {
            Disabled = 0,
            Passthrough = 1,
            HoriznotalVertical = 2,
            PixelPair = 3,
            NegPos = 4,
            Offset = 5,
        };

        public DebugMode debugMode;
		
        Shader _aaShader;
        Material _aaMaterial;

        // Use this for initialization
        public void Start()
        {
            _aaShader = Shader.Find( "Hidden/Ylands/FXAA" );
            _aaMaterial = new Material( _aaShader );
            _aaMaterial.hideFlags = HideFlags.DontSave;
        }

        public void OnDestroy()
        {   
            if (_aaMaterial)
                DestroyImmediate(_aaMaterial);
        }

        public void OnRenderImage(RenderTexture source, RenderTexture destination)
        { 
            // The enum's integer value is used as the shader pass index, so the enum values must
            // stay in step with the shader's pass order.
            int debugIndex = (int)debugMode;

            _aaMaterial.SetTexture("_MainTex", source);
            

            Graphics.Blit(source, destination, _aaMaterial, debugIndex);
        }
    }
}
