/*
 * Drives terrain once per LateUpdate: it advances the processor's fade-in, then, unless rendering
 * is skipped, builds the active camera's frustum planes and passes them with the visible blocks to
 * the processor for drawing. Plane extraction goes through a delegate bound by reflection to a
 * non-public GeometryUtility method before the first scene loads.
 */
using System;
using System.Reflection;
using TerrainEngine;
using UnityEngine;
using UnityEngine.Rendering;
using ylands;

/// <summary>
/// Updates <see cref="TerrainProcessor"/>
/// </summary>
public sealed class TerrainProcessorUpdate : MonoBehaviour
{
    public TerrainProcessor Processor;
    public WorldVisibility Visibility;

    /// <summary>
    /// Allocated once and refilled every frame with the six frustum planes.
    /// </summary>
    private Plane[] _frustumPlanes = new Plane[6];

    private delegate void GeometryUtility_Internal_ExtractPlanesDelegate(Plane[] outPlanes, ref Matrix4x4 mat);

    private void LateUpdate()
    {
        Processor.UpdateTerrainFadeIn();
        
        RenderTerrain();
    }

    private void RenderTerrain()
    {
        // In the scenario editor, terrain is not rendered when no player character form is active
        // and the editor view hides terrain.
        if (g.IsScenarioEditorMode)
        {   // Editor mode and edit terrain
            if (CGameModeManager.Instance && !CGameModeManager.Instance.HasPlayerCharacterForm() &&
                g.Editor != null && !g.Editor.View.ShowTerrain)
            {   // in editor mode - fly cam
                return;
            }
        }

        var cameraMgr = CSingleton<CCameraManager>.Instance;
        if (!cameraMgr)
        {
            return;
        }

        var activeCamera = cameraMgr.activeCamera;
        if (!activeCamera)
        {
            return;
        }

        var cameraComp = activeCamera.cameraComp;
        // Projection times view gives the world-to-clip matrix from which the planes are
        // extracted.
        var frustumPlaneMatrix = cameraComp.projectionMatrix * cameraComp.worldToCameraMatrix;
        ExtractFrustumPlanes(_frustumPlanes, ref frustumPlaneMatrix);

        Processor.RenderTerrain(cameraComp, _frustumPlanes, Visibility.VisibilityArea.GetBlocks());
    }

    private static GeometryUtility_Internal_ExtractPlanesDelegate ExtractFrustumPlanes;

    [OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void RuntimeInitialize()
    {
        var extractFrustumPlanesMethod = typeof(GeometryUtility).GetMethod("INTERNAL_CALL_Internal_ExtractPlanes", BindingFlags.Static | BindingFlags.NonPublic);
        ExtractFrustumPlanes = (GeometryUtility_Internal_ExtractPlanesDelegate)Delegate.CreateDelegate(typeof(GeometryUtility_Internal_ExtractPlanesDelegate), extractFrustumPlanesMethod);
    }
}
