/*
 * Fills a details view for a selected yland from its YlandSettings, or blanks it when given null.
 * Show makes the share, modify, delete and duplicate buttons interactable only when settings are
 * present, and Hide is simply Show with null.
 */
using System;


using UnityEngine;
using UnityEngine.UI;
using ylands.gui;

namespace ylands.gui
{
  public class CGUISelectedEntryInfo : MonoBehaviour
  {
    public Text m_SelEntryTextAuthor;
    public Text m_SelEntryTextName;
    public Text m_SelEntryTextSeed;
    public Text m_SelEntryTextSize;
    public Text m_SelEntryTextType;
    public Text m_SelEntryTextModified;

    public RawImage m_MapPreviewTexture;

    public Button m_ShareButton;
    public Button m_ModifyButton;
    public Button m_DeleteButton;
    public Button m_DuplicateButton;



    public void Show( YlandSettings stg )
    {
      Boolean ylandSelected = stg != null;
      m_ShareButton.interactable = ylandSelected;
      m_ModifyButton.interactable = ylandSelected;
      m_DeleteButton.interactable = ylandSelected;
      m_ShareButton.interactable = ylandSelected;
      m_DuplicateButton.interactable = ylandSelected;

      m_MapPreviewTexture.enabled = ylandSelected;



      // The null path clears all texts and the preview, then returns before any settings field is
      // read.
      if ( !ylandSelected )
      {
        m_SelEntryTextAuthor.text = string.Empty;
        m_SelEntryTextName.text = string.Empty;
        m_SelEntryTextSeed.text = string.Empty;
        m_SelEntryTextSize.text = string.Empty;
        m_SelEntryTextType.text = string.Empty;
        m_SelEntryTextModified.text = string.Empty;

        m_MapPreviewTexture.texture = null;
        m_MapPreviewTexture.enabled = false;

        return;
      }


      // No author is available, so a fixed placeholder is shown.
      m_SelEntryTextAuthor.text = " - ";
      m_SelEntryTextName.text = stg.mName;
      m_SelEntryTextSeed.text = stg.mSeed;
      // Size is shown in km² and converted by dividing by 2.589988; for example 10.00 becomes 3.86.
      m_SelEntryTextSize.text = stg.mSize.ToString( "F2" ) + " KM² (" + (stg.mSize / 2.589988f).ToString( "F2" ) + " MI²)";
      m_SelEntryTextType.text = stg.mCreativeMode ? "CREATIVE MODE" : "LIFE MODE";
      // Day, abbreviated month, year and 24-hour time, uppercased; the month abbreviation follows
      // the current culture.
      m_SelEntryTextModified.text = stg.mModifiedDateTime.ToString( "d. MMM yyyy  HH:mm " ).ToUpper();

      m_MapPreviewTexture.enabled = true;
      // The preview shows the settings' own texture, so whoever owns that texture controls its
      // lifetime.
      m_MapPreviewTexture.texture = stg.mTexture2D;
    }


    public void Hide()
    {
      Show( null );
    }



    public CGUIPanel ParentPanel { get; set; }

  }
}
