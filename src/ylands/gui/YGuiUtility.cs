using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GFX.VolumetricFog;
using Base.Assets;

namespace ylands.gui
{
  /// <summary>
  /// Utility class which contains various functers used to manipulate Gameobjects. Used in various places in the GUI.
  /// </summary>
  public static class YGuiUtility
  {
    /// <summary>
    /// Cached on first read so the layer name is looked up only once.
    /// </summary>
    private static int? _uiLayer;
    public static int GuiLayer
    {
      get
      {
        if (!_uiLayer.HasValue)
          _uiLayer = LayerMask.NameToLayer("UI");
        return _uiLayer.Value;
      }
    }

    /// <summary>
    /// Built lazily by the first SubstituteGuiShader call and reused afterwards.
    /// </summary>
    static MaterialAdjustment _adjustments;

    /// <summary>
    /// Removes components from the gameobject which wont be used in GUI rendering. Substitudes shaders to Gui shaders.
    /// </summary>
    /// <param name="go">Gameobject to operate upon.</param>
    public static void SanitizeGuiGo(GameObject go)
    {
      // Remove joints, colliders, rigidbodies, lights, sounds and other scene-only components
      DestroyAllComponentsInChildren<Joint>(go);
      DestroyAllComponentsInChildren<Collider>(go);
      DestroyAllComponentsInChildren<Rigidbody>(go);
      DestroyAllComponentsInChildren<CBillboardMe>(go);
      DestroyAllComponentsInChildren<MirrorReflection>(go);
      DestroyAllComponentsInChildren<AudioSource>(go);
      DestroyAllComponentsInChildren<VolumetricFogLight>(go);
      DestroyAllComponentsInChildren<CLightIntensityModifier>(go);
      DestroyAllComponentsInChildren<Light>(go);
      // Remove any networking components
      DestroyAllComponentsInChildren<BoltEntity>(go);
      // Remove IK components
      DestroyAllComponentsInChildren<RootMotion.FinalIK.Grounder>(go);
      DestroyAllComponentsInChildren<RootMotion.SolverManager>(go);
      // Remove other potentialy problematic components
      DestroyAllComponentsInChildren<BoatController>(go);

      // Remove LODGroup and the objects of all lower LOD renderers that differ from the main one
      LODGroup lodGroup = go.GetComponentInChildren<LODGroup>();
      if (lodGroup)
      {
        LOD[] lods = lodGroup.GetLODs();
        if (lods.Length > 0)
        {
          // Null when the first LOD has no renderer, so every lower LOD renderer then differs from
          // it and is destroyed.
          Renderer mainRenderer = lods[0].renderers.Length > 0 ? lods[0].renderers[0] : null;
          for (int i = 1; i < lods.Length; i++)
          {
            if (lods[i].renderers.Length > 0)
            {
              Renderer lodRenderer = lods[i].renderers[0];
              // A lower LOD can share the main renderer, and destroying its object would remove
              // the mesh the GUI is meant to show.
              if (lodRenderer != mainRenderer && lodRenderer)
              {
                UnityEngine.Object.DestroyImmediate(lodRenderer.gameObject);
              }
            }
          }
        }
        // Destroyed after its renderers, so the preview keeps only the LOD 0 mesh and never
        // switches away from it.
        UnityEngine.Object.DestroyImmediate(lodGroup);
      }

      // Perform custom sanitizations
      List<YGuiSlotGoSanitizer> sanitizerList = StaticListInstance<YGuiSlotGoSanitizer>.ClearAndGet();
      // Inactive children are included so hidden parts are sanitized before they can be switched
      // on in the GUI.
      go.GetComponentsInChildren(true, sanitizerList);
      for (int i = 0; i < sanitizerList.Count; i++)
      {
        sanitizerList[i].SanitizeSelf();
      }
      // The list is shared per type, so it is cleared to drop its references to the components.
      sanitizerList.Clear();

      // Change shaders to Gui shaders
      List<Renderer> rendererList = StaticListInstance<Renderer>.ClearAndGet();
      go.GetComponentsInChildren(true, rendererList);
      for (int i = 0; i < rendererList.Count; i++)
      {
        // Particle renderers keep their own shaders and only move to the UI layer.
        if (!(rendererList[i] is ParticleSystemRenderer))
        {
          // Reading materials makes per-renderer copies, so the shared scene materials are left
          // unchanged.
          Material[] materials = rendererList[i].materials;
          for (int j = 0; j < materials.Length; j++)
          {
            SubstituteGuiShader(materials[j]);
          }
        }
        // Put everything on the UI layer
        rendererList[i].gameObject.layer = GuiLayer;
      }
      rendererList.Clear();
    }


    /// <summary>
    /// Destroys all components of type T in go and its children.
    /// </summary>
    /// <typeparam name="T">Component type.</typeparam>
    /// <param name="go">Gameobject to operate upon.</param>
    public static void DestroyAllComponentsInChildren<T>(GameObject go) where T : Component
    {
      // Uses a list shared per component type, so this must not be called again for the same T
      // while the list is in use.
      List<T> componentList = StaticListInstance<T>.ClearAndGet();
      go.GetComponentsInChildren(true, componentList);
      for (int i = 0; i < componentList.Count; i++)
      {
        // Immediate destruction is needed because later steps in SanitizeGuiGo search the same
        // hierarchy and would still find components pending a deferred Destroy.
        UnityEngine.Object.DestroyImmediate(componentList[i]);
      }
      componentList.Clear();
    }




    /// <summary>
    /// Subsitutes the game shader material with a corresponding gui shader with the same appearance.
    /// </summary>
    /// <param name="material">Gameobject shader material.</param>
    public static bool SubstituteGuiShader(Material material)
    {
      // A destroyed Unity material also fails this test, so the exception covers both null and
      // destroyed materials.
      if (!material)
      {
        throw new NullReferenceException("Trying to substitue Gui shader on invalid material");
      }

      if (_adjustments == null)
      {
        _adjustments = new MaterialAdjustment();
        Action<Material> adjustment = delegate(Material mat)
        {
          // Unlit shaders skip scene lighting, so brightness is raised to 1.25 on all of them
          // except Ice.
          mat.SetFloat("_Brightness", 1.25f);
        };
        _adjustments.ReplaceShader("Ylands/Character", "Ylands/CharacterUnlit", adjustment);
        _adjustments.ReplaceShader("QuantumTheory/VertexColors/IBL/Diffuse", "QuantumTheory/VertexColors/IBL/DiffuseUnlit", adjustment);
        _adjustments.ReplaceShader("Ylands/CharacterTransparent", "Ylands/CharacterUnlit", adjustment);
        _adjustments.ReplaceShader("QuantumTheory/VertexColors/IBL/DiffuseWithAlpha", "QuantumTheory/VertexColors/IBL/DiffuseUnlit", adjustment);
        _adjustments.ReplaceShader("Ylands/MirrorReflection", "QuantumTheory/VertexColors/IBL/DiffuseUnlit", adjustment);
        _adjustments.ReplaceShader("QuantumTheory/VertexColors/IBL/Diffuse-Vegetation", "QuantumTheory/VertexColors/IBL/DiffuseUnlit", adjustment);
        _adjustments.ReplaceShader("QuantumTheory/VertexColors/IBL/Diffuse-Vegetation-NonInteractive", "QuantumTheory/VertexColors/IBL/DiffuseUnlit", adjustment);
        _adjustments.ReplaceShader("Ylands/GameLogic/OpaqueGizmo", "Ylands/CharacterUnlit", adjustment);
        // Same shader on both sides, so only the brightness adjustment is applied.
        _adjustments.ReplaceShader("Ylands/GameLogic/TransparentGizmo", "Ylands/GameLogic/TransparentGizmo", adjustment);
        _adjustments.ReplaceShader("Ylands/GameLogic/Sprite", "Sprites/Default", adjustment);
        // The cubemap is loaded once here and captured by the Ice adjustment for every later
        // material.
        var icePatchTexture = AssetManager.Instance.Load<Texture>("Textures/Cubemap_Town");
        _adjustments.ReplaceShader("Ylands/Ice", "Ylands/IceUnlit", delegate(Material mat)
        {
          mat.SetTexture("_ReflectionCubeMap", icePatchTexture);
        });
      }

      return _adjustments.Adjust(material);
    }

    /// <summary>
    /// Checks if the proffered texture is a yland preview based on its pixel data. YLand preview contains an archive
    /// of cell data hidden within a transparent strip across image's pixels. The texture must be heightmap compressed
    /// to have that strip of pixels filled with zero alpha.
    /// </summary>
    /// <param name="texture">A texture to chceck.</param>
    /// <returns>True if it's an YLand preview.</returns>
    public static bool IsImageYlandPreview(Texture2D texture)
    {
      // Only the bottom-left pixel is tested, so any texture with zero alpha there counts as a
      // preview.
      return (texture.GetPixel(0, 0).a == 0);
    }

    /// <summary>
    /// Sets gui navigation for a directional key.
    /// </summary>
    /// <param name="fromObj">Navigating from this object.</param>
    /// <param name="targetObj">Navigating to this object object.</param>
    /// <param name="direction">Direction/key to affect navigation in.</param>
    /// <param name="makeExplicit">Sets the navigation mode to Explicit.</param>
    public static void SetNavigation(GameObject fromObj, GameObject targetObj, Vector2 direction, bool makeExplicit = true)
    {
      // Navigation is a struct, so the copy is edited and then assigned back.
      Navigation fromObjNav = fromObj.GetComponent<Selectable>().navigation;
      if (makeExplicit)
        fromObjNav.mode = Navigation.Mode.Explicit;

      // Only exact unit axes count; a diagonal or zero direction returns without writing anything
      // back, so even makeExplicit has no effect.
      if (direction.x == 1)
      {
        fromObjNav.selectOnRight = targetObj.GetComponent<Selectable>();
      }
      else if (direction.x == -1)
      {
        fromObjNav.selectOnLeft = targetObj.GetComponent<Selectable>();
      }
      else if (direction.y == 1)
      {
        fromObjNav.selectOnUp = targetObj.GetComponent<Selectable>();
      }
      else if (direction.y == -1)
      {
        fromObjNav.selectOnDown = targetObj.GetComponent<Selectable>();
      }
      else return;
      fromObj.GetComponent<Selectable>().navigation = fromObjNav;
    }

    /// <summary>
    /// Sets gui navigation for all directional keys.
    /// </summary>
    /// <param name="fromObj">Navigating from this object.</param>
    /// <param name="objLeft">Navigation to this object when going left.</param>
    /// <param name="objRight">Navigation to this object when going right.</param>
    /// <param name="objUp">Navigation to this object when going up.</param>
    /// <param name="objDown">Navigation to this object when going down.</param>
    public static void SetNavigation(GameObject fromObj, GameObject objLeft, GameObject objRight, GameObject objUp, GameObject objDown)
    {
      Navigation fromObjNav = fromObj.GetComponent<Selectable>().navigation;
      fromObjNav.mode = Navigation.Mode.Explicit;
      // A null target clears that direction, leaving no path out that way.
      fromObjNav.selectOnRight = objRight != null ? objRight.GetComponent<Selectable>() : null;
      fromObjNav.selectOnLeft = objLeft != null ? objLeft.GetComponent<Selectable>() : null;
      fromObjNav.selectOnUp = objUp != null ? objUp.GetComponent<Selectable>() : null;
      fromObjNav.selectOnDown = objDown != null ? objDown.GetComponent<Selectable>() : null;
      fromObj.GetComponent<Selectable>().navigation = fromObjNav;
    }

    /// <summary>
    /// Allows GUI to be OPTIONALLY upscaled for larger resolutions capping it at maxSize <b>times</b> the normal scale
    /// </summary>
    /// <param name="guiParentTr">Root transform of the gui.</param>
    /// <param name="maxSize">Maximum upscale.</param>
    public static void UpscaleGUIForLargerResolutions(Transform guiParentTr, float maxSize = 1.5f)
    {
      float scaleFactor = 1.0f;
      // Width-based only: at 2560 wide the factor is 1.333, at 3840 it is 2.0 and is capped to the
      // default maxSize of 1.5.
      if (Screen.width > 1920)
        scaleFactor = (Screen.width / 1920.0f);

      // Change only if the factor has changed
      if (guiParentTr.localScale.x != scaleFactor)
      {
        // Cap the size to maxSize and scale overall to the resolution
        if (scaleFactor > maxSize)
          scaleFactor = maxSize;

        guiParentTr.localScale = Vector3.one * scaleFactor;
      }
    }

    /// <summary>
    /// Closes any opened unity UI.Dropdown menu.
    /// </summary>
    public static void CloseAnyOpenDropdowns()
    {
      // Inactive dropdowns are not returned, and the activeInHierarchy check further skips those
      // under inactive parents.
      Dropdown[] dropDowns = UnityEngine.Object.FindObjectsOfType(typeof(Dropdown)) as Dropdown[];
      foreach (Dropdown d in dropDowns)
      {
        if (d.gameObject.activeInHierarchy)
        {
          d.Hide();
          YGUIMenuItemSelector selector = d.gameObject.GetComponent<YGUIMenuItemSelector>();
          if (selector != null)
          {
            selector.HideSelectionObj();
          }
        }
      }
    }

    public static CGUIPanel GetParentPanel(GameObject go)
    {
      // Starts at go itself, so a panel on go is returned before any ancestor's.
      for (Transform t = go.transform; t != null; t = t.parent)
      {
        CGUIPanel panel = t.GetComponent<CGUIPanel>();
        if (panel != null)
        {
          return panel;
        }
      }
      return null;
    }



    /// <summary>
    /// Sets the provided button's colors
    /// </summary>
    /// <param name="buttonGO">Button's gameobject where the button component can be found.</param>
    /// <param name="normalColor">Color of the button when normal (no state).</param>
    /// <param name="highlightedColor">Color of the button when highlighted (hovered).</param>
    /// <param name="pressedColor">Color of the button when pressed.</param>
    /// <param name="disabledColor">Color of the button when disabled.</param>
    public static void SetButtonColors(GameObject buttonGO, Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor)
    {
      Button button = buttonGO.GetComponent<Button>();
      // The Button overload already ignores null; this check covers objects without a Button.
      if (button)
      {
        SetButtonColors(button, normalColor, highlightedColor, pressedColor, disabledColor);
      }
    }

    /// <summary>
    /// Sets the provided button's colors
    /// </summary>
    /// <param name="button">Button component.</param>
    /// <param name="normalColor">Color of the button when normal (no state).</param>
    /// <param name="highlightedColor">Color of the button when highlighted (hovered).</param>
    /// <param name="pressedColor">Color of the button when pressed.</param>
    /// <param name="disabledColor">Color of the button when disabled.</param>
    public static void SetButtonColors(Button button, Color normalColor, Color highlightedColor, Color pressedColor, Color disabledColor)
    {
      if (button == null)
        return;

      // ColorBlock is a struct and only takes effect when assigned back to colors.
      ColorBlock cb = button.colors;
      cb.normalColor = normalColor;
      cb.highlightedColor = highlightedColor;
      cb.pressedColor = pressedColor;
      cb.disabledColor = disabledColor;
      button.colors = cb;
    }
  }
}
