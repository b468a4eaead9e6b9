/*
 * Adds volumetric fog to this camera by handing the per-camera work to a shared fog manager.
 * Before culling, it refreshes the manager's light bounds and a culling group tied to this camera.
 * After opaque geometry renders, the manager draws fog into the image using that group. Without a
 * manager, frames pass through unchanged.
 */
using UnityEngine;
namespace GFX.VolumetricFog
{
    [RequireComponent (typeof(Camera))]
    public class VolumetricFogRenderer : MonoBehaviour
    {
        CullingGroup _cullingGroup;


        void OnDestroy () {
            if ( _cullingGroup != null ) {
                _cullingGroup.Dispose();
            }
        }


        public void OnPreCull () {
            if ( VolumetricFogManager.Instance == null ) {
                return;
            }
            // The group is built once, on the first frame a manager exists. OnDestroy disposes it.
            if ( _cullingGroup == null ) {
                // Culling not initiliazed yet
                _cullingGroup = new CullingGroup();
                _cullingGroup.targetCamera = GetComponent<Camera>();
                _cullingGroup.SetDistanceReferencePoint(transform);
                VolumetricFogManager.Instance.InitCullingGroup(_cullingGroup);
            }
            VolumetricFogManager.Instance.UpdateLightBoundingVolumes();
            VolumetricFogManager.Instance.UpdateCullingGroup(_cullingGroup);
        }


        /// <summary>
        /// This attribute runs the effect after opaque objects and before transparent ones.
        /// </summary>
        [ImageEffectOpaque]
        void OnRenderImage (RenderTexture source, RenderTexture destination) {

            if ( VolumetricFogManager.Instance == null ) {
                Graphics.Blit(source, destination); // blit without modification
                return;
            }
            VolumetricFogManager.Instance.RenderVolumetricFog(source, destination, _cullingGroup);
        }
    }

}
