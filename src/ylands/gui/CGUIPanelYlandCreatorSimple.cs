/*
 * Runs the simple yland creation panel. Its controls write into the static stored values on
 * CGUIPanelYlandCreator. GenerateMap builds YlandSettings from those values and starts a
 * background CMapGenerator. AwaitMapGenerationCoro then polls the generator, writes the result and
 * a map texture into the settings, caches them and calls the onDone callback. Setup has to run
 * before the buttons are used, because Continue, Cancel and Advanced invoke its callbacks
 * directly. Changing location or size drops the cached generation, so the next Continue
 * regenerates. While a generation coroutine runs, those three buttons do nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityEngine.UI;
using LitJson;
using ylands.gui;

namespace ylands.gui
{
  public class CGUIPanelYlandCreatorSimple : CGUIPanel
  {
    public CStarterScene		m_SceneManager;

    public UnityEngine.UI.Dropdown m_LocationDropDown;
    public UnityEngine.UI.Slider m_SliderSize;
    public UnityEngine.UI.Text m_SizeText;
    public UnityEngine.UI.InputField m_InputName;

    public UnityEngine.UI.Text m_GeneratingText;
    public UnityEngine.GameObject m_GeneratingOverlay;

    public UnityEngine.GameObject m_Pin;
    public UnityEngine.UI.Text m_WarningText;

    /// <summary>
    /// Set to true when the panel opens; nothing in this class sets it back.
    /// </summary>
    public static Boolean SimplePanelActive = false;

    /// <summary>
    /// Non-null only while AwaitMapGenerationCoro is running; IsGeneratingMap reads it to block the
    /// buttons.
    /// </summary>
    Coroutine _mapGenerationCoro = null;

    public bool IsGeneratingMap { get { return _mapGenerationCoro != null; } }

    System.Action<CGUIPanelYlandCreatorSimple> _onDone;
    System.Action<CGUIPanelYlandCreatorSimple> _onCancel;
    System.Action<CGUIPanelYlandCreatorSimple> _onAdvanced;
    ScenarioSettings _scenario;

    /// <summary>
    /// Cached settings from the last generation; this panel destroys their mTexture2D when clearing
    /// or closing.
    /// </summary>
    YlandSettings _lastGeneratedSettings = null;
    MapGenerationResult _lastResult = null;





    /// <summary>
    /// SetPresetLocationType moves the preview and pin to the stored biome area and clears any
    /// cached generation before a fresh random name and the default date are stored.
    /// </summary>
    public override void LoadDefaultValues()
    {
      CGUIPanelYlandCreator.EnsureInitStoredValues();

      SetPresetLocationType(StoredBiomeArea);

      CGUIPanelYlandCreator.m_StoredYlandName.Value = YlandNameGenerator.GetRandomName();
      CGUIPanelYlandCreator.m_StoredYlandDate.Value = CGUIPanelYlandCreator.DEFAULT_DATETIME;

      m_Pin.transform.localScale = new Vector3( 0.05f, 0.05f, 0.05f );
    }


    void OnDestroy()
    {
    }

    /// <summary>
    /// The texture is destroyed explicitly because a Unity texture is not freed just by dropping
    /// references to it.
    /// </summary>
    void ClearGenerationResult()
    {
      if ( _lastGeneratedSettings != null && _lastGeneratedSettings.mTexture2D )
      {
        UnityEngine.Object.Destroy( _lastGeneratedSettings.mTexture2D );
      }
      _lastResult = null;
      _lastGeneratedSettings = null;
    }

    /// <summary>
    /// With clear set, the caller takes the settings and this panel forgets them without destroying
    /// their texture, so later clears or closes leave that texture alone.
    /// </summary>
    public YlandSettings GetLastGeneratedSettings( bool clear )
    {
      YlandSettings settings = _lastGeneratedSettings;
      if ( clear )
      {
        _lastGeneratedSettings = null;
      }
      return settings;
    }

    public MapGenerationResult LastResult { get { return _lastResult; } }

    /// <summary>
    /// Lets a caller supply a result. Settings that have no texture yet get the result written in
    /// and a texture built, as the coroutine does; settings that already have a texture are cached
    /// as given.
    /// </summary>
    public void SetGenerationResult( YlandSettings settings, MapGenerationResult result )
    {
      if ( settings != null && settings.mTexture2D == null )
      {
        CMapGenerator.StoreResultToSettings( result, settings );
        settings.mTexture2D = CMapGenerator.CreateMapTexture( result );
        settings.mScreenshot = settings.mTexture2D;
      }

      _lastGeneratedSettings = settings;
      _lastResult = result;
    }



    #region Ylands GUI Panel

    protected override bool FirstTimeInit()
    {
      // Defaults are loaded only when the base initialisation reports success.
      bool valid = base.FirstTimeInit();
      if ( !valid )
      {
        return false;
      }

      LoadDefaultValues();

      return true;
    }


    public void Setup( ScenarioSettings scenario, System.Action<CGUIPanelYlandCreatorSimple> onDone, System.Action<CGUIPanelYlandCreatorSimple> onAdvanced, System.Action<CGUIPanelYlandCreatorSimple> onCancel )
    {
      CGUIPanelYlandCreator.EnsureInitStoredValues();
      // Each Setup stores a fresh random seed, so every creation session starts from a new seed.
      CGUIPanelYlandCreator.m_StoredSeed.Value = CTools.GenerateRandomSeed();

      _scenario = scenario;
      _onDone = onDone;
      _onCancel = onCancel;
      _onAdvanced = onAdvanced;
    }





    /// <summary>
    /// On open, the dropdown is filled first because it may reset an unknown stored biome ID to 1
    /// before the pin reads the stored location. On close, the cached texture is destroyed and the
    /// cached settings are forgotten, while _lastResult is kept.
    /// </summary>
    protected override void OnOpenOrClose( Boolean open )
    {
      base.OnOpenOrClose( open );

      if ( open )
      {
        CGUIPanelYlandCreatorSimple.SimplePanelActive = true;
        FirstTimeInit();

        SetDropDownValues();
        RefreshSizeText();
        RestoreDefaultValues();
        RefreshGlobePin();

        m_WarningText.enabled = false;  // empty ylands name

      }
      else
      {
        if ( _lastGeneratedSettings != null && _lastGeneratedSettings.mTexture2D )
        {
          UnityEngine.Object.Destroy( _lastGeneratedSettings.mTexture2D );
          _lastGeneratedSettings = null;
        }
      }
    }






    void RestoreDefaultValues()
    {
      m_SliderSize.value = CGUIPanelYlandCreator.m_StoredSize.Value;
      m_InputName.text = CGUIPanelYlandCreator.m_StoredYlandName.Value;
    }


    void SetValuesFromModifiedYland()
    {
    }


    public void GenerateMap()
    {
      // The name field is copied first, because the user may not have finished editing it through
      // OnYlandNameEditDone.
      CGUIPanelYlandCreator.m_StoredYlandName.Value = m_InputName.text;

      var settings = CGUIPanelYlandCreator.CreateSettingsFromStoredValues( _scenario );


      CMapGenerator generator = CMapGenerator.GenerateMapInBackground( settings );



      _mapGenerationCoro = StartCoroutine( AwaitMapGenerationCoro( settings, generator ) );
    }

    /// <summary>
    /// Polls every 0.2 s and updates the progress text only while the generator is unfinished.
    /// Afterwards the overlay is hidden, the result and texture go into the settings, and the
    /// texture also serves as the screenshot. The coroutine field is cleared before onDone, so the
    /// callback sees IsGeneratingMap as false.
    /// </summary>
    IEnumerator AwaitMapGenerationCoro( YlandSettings settings, CMapGenerator generator )
    {
      CSingleton<UiLoadingOverlay>.Instance.ActivateLoadingSignOverlayOnly();

      var progressBase = LocalizeExt.LocalizeBase( "progress.generatingMapData", false ) + "\n";

      while ( true )
      {
        // The wait comes before the check, so even an already finished generator costs one 0.2 s
        // wait.
        yield return YieldersUtil.WaitForSeconds( 0.2f );

        if ( generator.IsDone )
        {
          break;
        }

        CSingleton<UiLoadingOverlay>.Instance.SetBottomProgressText( progressBase + generator.GetProgressString() );
      }

      CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;


      MapGenerationResult result = generator.GetResult();

      CMapGenerator.StoreResultToSettings( result, settings );

      settings.mTexture2D = CMapGenerator.CreateMapTexture( result );
      settings.mScreenshot = settings.mTexture2D;


      _lastGeneratedSettings = settings;
      _lastResult = result;
      _mapGenerationCoro = null;

      CSingleton<UiLoadingOverlay>.Instance.IsOverlayActive = false;

      _onDone( this );
    }


    void RandomizeName()
    {
      m_InputName.text = YlandNameGenerator.GetRandomName();

      // The cached settings get the new name too, so a Continue that reuses the existing
      // generation carries it.
      if ( _lastGeneratedSettings != null )
      {
        _lastGeneratedSettings.mName = m_InputName.text;
      }
    }


    void RefreshSizeText()
    {
      // The cast truncates toward zero; for example, a slider value of 12.7 is shown as 12.
      m_SizeText.text = ((Int32) m_SliderSize.value).ToString();
    }


    public static string LocalizeLocationType( BiomeArea biome )
    {
      return biome.NameTr;
    }


    /// <summary>
    /// Null when no biome area exists for the stored ID.
    /// </summary>
    BiomeArea StoredBiomeArea { get { return g.DB.GetBiomeArea( new AssetID( CGUIPanelYlandCreator.m_StoredBiomeAreaID ) ); } }


    /// <summary>
    /// Builds one option per database biome area, with the localized name as label and the area as
    /// payload. The options are sorted by label, then the option whose payload is the stored area
    /// is selected.
    /// </summary>
    void SetDropDownValues()
    {
      var storedBiomeArea = CGUIPanelYlandCreator.m_StoredBiomeAreaID;
      if ( g.DB.GetBiomeArea( new AssetID( storedBiomeArea ) ) == null )
      {
        storedBiomeArea.Value = 1;
      }


      m_LocationDropDown.options.Clear();

      foreach ( var biomeArea in g.DB.BiomeAreas )
      {
        string locLabel = LocalizeLocationType( biomeArea );
        var option = DropdownUtility.CreateOption( locLabel, biomeArea );
        option.text = locLabel;
        m_LocationDropDown.options.Add( option );
      }

      m_LocationDropDown.options.SortBy( x => x.text );


      BiomeArea location = StoredBiomeArea;
      m_LocationDropDown.value = DropdownUtility.FindOptionByPayload<BiomeArea>( m_LocationDropDown, x => x == location );
      DropdownUtility.MatchCaptionTextToSelection( m_LocationDropDown );
    }

    public void OnDropDownValueChanged()
    {
      Int32 selectedValue = m_LocationDropDown.value;
      // The payload of the chosen option is the BiomeArea object stored when the options were
      // built.
      var conds = DropdownUtility.GetPayload<BiomeArea>( m_LocationDropDown.options[selectedValue] );


      SetPresetLocationType( conds );
      RefreshGlobePin();

      YGUICanvas.OnGUIElementClicked();

      ClearGenerationResult();
    }


    public void OnAdvancedSelected()
    {
      if ( IsGeneratingMap )
      {
        return;
      }

      _onAdvanced( this );
    }

    /// <summary>
    /// The slider writes the stored size directly and drops the cached generation, since it no
    /// longer matches.
    /// </summary>
    public void OnSizeSlideChange()
    {
      CGUIPanelYlandCreator.m_StoredSize.Value = m_SliderSize.value;
      RefreshSizeText();

      YGUICanvas.OnGUISliderDragged();

      ClearGenerationResult();
    }


    public void OnSelectLocation()
    {
      m_SceneManager.EnableGlobePanel( true );
      YGUICanvas.OnGUIElementClicked();
    }


    public void OnCreateRandomName()
    {
      RandomizeName();
    }

    public void OnCancel()
    {
      if ( IsGeneratingMap )
      {
        return;
      }


      _onCancel( this );
    }

    /// <summary>
    /// Blocked while generating. A blank or whitespace-only name shows the warning and stops.
    /// Otherwise control hints are unregistered, and either a new map is generated or, when a
    /// cached generation exists, onDone fires at once.
    /// </summary>
    public void OnContinue()
    {
      if ( IsGeneratingMap )
      {
        return;
      }

      // empty ylands name
      if ( StringUtil.IsNullOrWhitespaces( m_InputName.text ) )
      {
        m_WarningText.enabled = true;
        // Alpha jumps to 1 instantly, then fades to 0 over 4 s, so each failed attempt restarts
        // the fade from fully visible.
        m_WarningText.CrossFadeAlpha( 1f, 0f, true );
        m_WarningText.CrossFadeAlpha( 0f, 4f, true );
        return;
      }


      CSingleton<YGUIGeneralControlHint>.Instance.UnRegisterAllControls();


      if ( _lastGeneratedSettings == null )
      {
        GenerateMap();
      }
      else
      {
        _onDone( this );
      }
    }




    void RefreshGlobePin()
    {
      m_Pin.transform.localPosition = CGUIPanelGlobe.LngAndLatToVector( (Single) CGUIPanelYlandCreator.m_StoredLat, (Single) CGUIPanelYlandCreator.m_StoredLong );
    }


    public void OnYlandNameEditDone()
    {
      CGUIPanelYlandCreator.m_StoredYlandName.Value = m_InputName.text;
    }



    /// <summary>
    /// Ignores null. Shows preset yland index ID minus 1, so biome ID 1 selects preset 0. It then
    /// stores the area's default coordinates and ID and drops the cached generation.
    /// </summary>
    void SetPresetLocationType( BiomeArea biomeArea )
    {
      if ( biomeArea == null )
      {
        return;
      }


      // presets land
      m_SceneManager.ShowYland( biomeArea.ID.m_Id- 1 );


      CGUIPanelYlandCreator.m_StoredLat.Value = biomeArea.DefaultLatitude;
      CGUIPanelYlandCreator.m_StoredLong.Value = biomeArea.DefaultLongitude;


      CGUIPanelYlandCreator.m_StoredBiomeAreaID.Value = (Int32) biomeArea.ID;

      ClearGenerationResult();
    }

    #endregion // Ylands GUI Panel
  }
}
