/*
 * Controls the trial-expiry panel. Show stops the trial timer, picks the first or second warning
 * depending on whether the trial was already extended, leaves the character panel, takes input
 * focus and starts an editor save when the editor GUI exists. The extend button sets a cvar,
 * restarts the timer and hides the panel. The exit and buy buttons hide it, then quit or leave the
 * scene, and buy also opens a URL first. UpdateText renders the countdown, and the highlight
 * methods swap On/Off object groups and background sprites.
 */
using UnityEngine;
using UnityEngine.UI;

using ylands.gui;


namespace ylands.gui
{


public class YGUIPanelTrial : MonoBehaviour, InputSink
{
  //MessageBox
  public UiOkMessageBox   m_MessageBox;
  public Text m_CountdownText;
  public GameObject m_Content;
  public GameObject m_Background;
  public Text m_PanelLabelText;
  public Text m_PanelContentText;
  public Sprite[] m_BuyBcg;
  public Sprite[] m_ExtendBcg;
  public Sprite[] m_ExitBcg;
  public Image m_BuyBcgImage;
  public Image m_ExtendBcgImage;
  public Image m_ExitBcgImage;
  public GameObject[] m_BuyOff;
  public GameObject[] m_BuyOn;
  public GameObject[] m_ExtendDisabled;
  public GameObject[] m_ExtendOff;
  public GameObject[] m_ExtendOn;
  public GameObject[] m_ExitOff;
  public GameObject[] m_ExitOn;

  private bool m_IsActive = false;

  private string m_TrialTimeText = null;
  private string m_DisconnectText = null;

  /// <summary>
  /// Extension is offered once: OnExtendPressed sets the cvar, which makes this false for later
  /// Shows.
  /// </summary>
  private bool m_CanExtend { get { return !CvarTrialTimeExtended.Value; } }


  /// <summary>
  /// Refreshes the cached strings on language change; Start only subscribes, so UpdateText also
  /// loads them lazily while they are empty.
  /// </summary>
  private void TranslateTexts()
  {
    m_TrialTimeText = ylands.g.LangManager.GetTextValue( "gui.trialTimeRemaining" );
    m_DisconnectText = ylands.g.LangManager.GetTextValue( "gui.trialTimeBeforeQuit" );
  }


  void Start()
  {
    ylands.g.LangManager.OnLanguageChanged += TranslateTexts;
  }



  public void Show()
  {
    DrmWatcher.Instance.StopTrialTimer();

    m_Content.SetActive( true );
    m_Background.SetActive( true );

    // Highlights are reset before the extend state is chosen, so the extend button ends either
    // reset or disabled.
    BuyHighlight( false );
    ExitHighlight( false );

    if ( m_CanExtend )
    {
      m_PanelLabelText.text = ylands.g.LangManager.GetTextValue( "trialPanel.firstWarningLabel" );
      m_PanelContentText.text = ylands.g.LangManager.GetTextValue( "trialPanel.firstWarningContent" );
      ExtendHighlight( false );
    }
    else
    {
      m_PanelLabelText.text = ylands.g.LangManager.GetTextValue( "trialPanel.secondWarningLabel" );
      m_PanelContentText.text = ylands.g.LangManager.GetTextValue( "trialPanel.secondWarningContent" );
      ExtendDisable();
    }

    // Going back in the panel succession closes an open character panel behind this one.
    if ( g.CharPanel != null && g.CharPanel.IsActive )
      g.PanelManager.GoBackInPanelSuccession();

    // While pushed, this sink reports a cursor and returns false from ProcessInput; Hide pops it.
    ylands.g.InputFocus.PushSink( this );
    m_IsActive = true;

    YGUICanvas.OnTrialPanelToggled( true );

    if ( g.EditorGUI != null )
      StartCoroutine( CGameModeManager.Instance.EditMode.ManualSave() );
  }


  public void Hide()
  {
    m_Content.SetActive( false );
    m_Background.SetActive( false );

    m_IsActive = false;
    ylands.g.InputFocus.PopSink( this );

    YGUICanvas.OnTrialPanelToggled( false );
  }


  public void UpdateText( float seconds, float? secondsTillDisconnect )
  {
    if ( !m_CountdownText.gameObject.activeInHierarchy )
      m_CountdownText.gameObject.SetActive( true );

    if ( string.IsNullOrEmpty( m_TrialTimeText ) )
      m_TrialTimeText = ylands.g.LangManager.GetTextValue( "gui.trialTimeRemaining" );
    if ( string.IsNullOrEmpty( m_DisconnectText ) )
      m_DisconnectText = ylands.g.LangManager.GetTextValue( "gui.trialTimeBeforeQuit" );

    // Fractions are truncated and hours do not wrap; for example, 3725 s shows as 01:02:05 and
    // 90000 s as 25:00:00.
    string text = string.Format( "{0}\n{1:00}:{2:00}:{3:00}", m_TrialTimeText, (int)seconds / 3600, ((int)seconds / 60) % 60, (int)seconds % 60 );

    if ( secondsTillDisconnect.HasValue )
      text += string.Format( "\n{0}\n{1:00}:{2:00}", m_DisconnectText, (int)secondsTillDisconnect.Value / 60, (int)secondsTillDisconnect.Value % 60 );

    m_CountdownText.text = text;


    UpdateCDTextPos();
  }


  RectTransform m_RT = null;

  /// <summary>
  /// The RectTransform is looked up once; only y changes, to -85 in the scenario editor and -5
  /// otherwise.
  /// </summary>
  private void UpdateCDTextPos()
  {
    if ( m_RT == null )
      m_RT = m_CountdownText.GetComponent<RectTransform>();

    Vector3 pos = m_RT.anchoredPosition3D;

    if ( g.IsScenarioEditorMode )
      pos.y = -85;
    else
      pos.y = -5;

    m_RT.anchoredPosition3D = pos;
  }


  public bool IsActive   { get { return m_IsActive; } }

  public void OnExtendPressed()
  {
    Analytics.ReportTrialMenuSelection( Analytics.TrialMenuSelection.EXTEND );
    CvarTrialTimeExtended.Value = true;

    DrmWatcher.Instance.StartTrialTimer();

    Hide();
  }


  public void OnExitPressed()
  {
    Analytics.ReportTrialMenuSelection( Analytics.TrialMenuSelection.QUIT );

    // The panel is hidden first, which pops its input sink before the quit or the asynchronous
    // scene exit.
    Hide();

    bQuitHack = true;
    m_CountdownText.enabled = false;

    if ( g.IsInStarterScene )
    {
      Quitter.Quit();
    }
    else
    {
      CScene.Instance.ExitAsync();
    }
  }


  public void OnBuyPressed()
  {
    Analytics.ReportTrialMenuSelection( Analytics.TrialMenuSelection.BUY );

    Hide();

    m_CountdownText.enabled = false;

    Application.OpenURL( "https://store.example/products/ylands" );

    bQuitHack = true;
    if ( g.IsInStarterScene )
    {
      Quitter.Quit();
    }
    else
    {
      CScene.Instance.ExitAsync();
    }
  }


  /// <summary>
  /// Set to true by the exit and buy handlers just before leaving.
  /// </summary>
  public bool bQuitHack = false;

  public void BuyHighlight( bool on )
  {
    Toggle( m_BuyOn, on );
    Toggle( m_BuyOff, !on );
    // Sprite index 0 is the normal background and index 1 the highlighted one.
    m_BuyBcgImage.sprite = on ? m_BuyBcg[ 1 ] : m_BuyBcg[ 0 ];
  }


  public void ExtendHighlight( bool on )
  {
    // Once the extension is used, hover does nothing, so the disabled look set by ExtendDisable
    // stays.
    if ( !m_CanExtend )
      return;

    Toggle( m_ExtendOn, on );
    Toggle( m_ExtendOff, !on );
    Toggle( m_ExtendDisabled, false );
    m_ExtendBcgImage.sprite = on ? m_ExtendBcg[ 1 ] : m_ExtendBcg[ 0 ];
  }


  private void ExtendDisable()
  {
    Toggle( m_ExtendOn, false );
    Toggle( m_ExtendOff, false );
    Toggle( m_ExtendDisabled, true );
    // Uses index 2, so m_ExtendBcg needs three sprites; the button itself is made
    // non-interactable.
    m_ExtendBcgImage.sprite = m_ExtendBcg[ 2 ];
    m_ExtendBcgImage.GetComponent<Button>().interactable = false;
  }


  public void ExitHighlight( bool on )
  {
    Toggle( m_ExitOn, on );
    Toggle( m_ExitOff, !on );
    m_ExitBcgImage.sprite = on ? m_ExitBcg[ 1 ] : m_ExitBcg[ 0 ];
  }


  private void Toggle( GameObject[] objs, bool show )
  {
    foreach ( var obj in objs )
      obj.SetActive( show );
  }


  #region Ylands.g.InputFocus.InputSink Interface Implementation

  bool InputSink.HasCursor
  {
    get
    {
      return true;
    }
  }


  void InputSink.OnFocusChange( InputSinkFocusChange change )
  {
  }


  bool InputSink.ProcessInput( FrameInput input )
  {
    return false;
  }

  #endregion



}
}
