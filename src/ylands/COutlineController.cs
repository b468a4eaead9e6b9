/*
 * Singleton that outlines one object at a time. It swaps each matching renderer's material for a
 * shared outline material and records the original so it can be restored. Only renderers whose
 * shared material uses the flat-shaded or vegetation shader are swapped; every other renderer is
 * left alone. EnableOutline clears any previous outline first, and DisableOutline puts the saved
 * materials back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
public class COutlineController : CSingleton<COutlineController>, IOrderlyInitialized
{
    /// <summary>
    /// Pairs a renderer with the material it had before outlining, so that material can be
    /// restored.
    /// </summary>
    private struct RendererInfo
    {
        public Renderer renderer;
        public Material material;

        public RendererInfo(Renderer r, Material m)
        {
            renderer = r;
            material = m;
        }
    };

    private Material outlineMaterial;
    private Material outlineVegetationMaterial;
    private Shader flatShadedShader;
    private Shader vegetationShader;
    private Shader outlineShader;
    private Shader outlineVegetationShader;

    private int outlineColorId;
    private int outlineThicknessId;

    private List<RendererInfo> rendererInfos = new List<RendererInfo>();
	
    void IOrderlyInitialized.OIAwake()
    {
        SingletonInit(this, true, true);
    }

    void IOrderlyInitialized.OIDestroy()
    {
        base.SingletonDestroy();
    }

    void Awake()
    {
        outlineThicknessId = Shader.PropertyToID("_OutlineThickness");
        outlineColorId = Shader.PropertyToID("_OutlineColor");

        flatShadedShader = Shader.Find("QuantumTheory/VertexColors/IBL/Diffuse");
        vegetationShader = Shader.Find("QuantumTheory/VertexColors/IBL/Diffuse-Vegetation");
        outlineShader = Shader.Find("QuantumTheory/VertexColors/IBL/Diffuse-Outline");
        outlineVegetationShader = Shader.Find("QuantumTheory/VertexColors/IBL/Diffuse-Vegetation-Outline");
      
        // Two shared materials are used for all outlined renderers, so thickness and colour apply
        // to every outlined object at once.
        outlineMaterial = new Material(outlineShader);
        outlineVegetationMaterial = new Material(outlineVegetationShader);
    }

    public void EnableOutline(GameObject gameObject, float outlineThickness, Color outlineColor)
    {
        // Restores any previous outline first, so only one object is outlined at a time.
        DisableOutline();
		
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            if (r != null)
            {
                // Only the first shared material is checked and replaced. Renderers with several
                // materials keep the others.
                if (r.sharedMaterial.shader == flatShadedShader)
                {
                    rendererInfos.Add(new RendererInfo(r, r.sharedMaterial));
                    r.sharedMaterial = outlineMaterial;
                }
                else if (r.sharedMaterial.shader == vegetationShader)
                {
                    rendererInfos.Add(new RendererInfo(r, r.sharedMaterial));
                    r.sharedMaterial = outlineVegetationMaterial;
                }
            }
        }

        outlineMaterial.SetFloat(outlineThicknessId, outlineThickness);
        outlineMaterial.SetColor(outlineColorId, outlineColor);
        outlineVegetationMaterial.SetFloat(outlineThicknessId, outlineThickness);
        outlineVegetationMaterial.SetColor(outlineColorId, outlineColor);
    }

    public void DisableOutline()
    {
        foreach(RendererInfo info in rendererInfos)
        {
            // Renderers destroyed since outlining compare equal to null under Unity's rules and
            // are skipped.
            if (info.renderer != null)
                info.renderer.sharedMaterial = info.material;
        }
        // The list is emptied so a repeated call does nothing.
        rendererInfos.Clear();
    }
}
}
