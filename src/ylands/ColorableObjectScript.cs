/*
 * Applies a palette color to the material of a configured renderer through CActorColorizer, and
 * logs an error when no target renderer is set.
 */
using System;
using UnityEngine;

namespace ylands
{
  public class ColorableObjectScript : MonoBehaviour
  {
    public Renderer Target;

    public void ApplyColor(ETextureColors color)
    {
      if ((bool) (UnityEngine.Object) this.Target)
        ColorableObjectScript.ApplyColor(this.Target.material, color);
      else
        Debug.LogErrorFormat("Target renderer not set on Colorable Object '{0}'", (object) this.name);
    }

    public static void ApplyColor(Material material, ETextureColors color)
    {
      CActorColorizer.ApplyGeneralColor(material, color);
    }
  }
}
