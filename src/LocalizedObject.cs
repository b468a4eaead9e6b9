/*
 * Translates a UI Text whose authored content is its localization key, and translates it again
 * whenever LanguageManager reports a language change.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands;

public class LocalizedObject : MonoBehaviour 
{
    private string m_LocalizationKey;
    private Text m_Text;

    private LanguageManager LM { get { return LanguageManager.Instance; } }

    void Awake()
    {
        m_Text = GetComponent<Text>();
        if (!m_Text)
        {
            Debug.LogError("Text not found on object to be localized: " + gameObject);
            return;
        }

        LM.OnChangeLanguage += HandleLanguageChange;
        // The key must be captured before the first translation overwrites the text; without a
        // Text component nothing is subscribed.
        m_LocalizationKey = m_Text.text;
        HandleLanguageChange(LM);
    }

    void OnDestroy()
    {
        LM.OnChangeLanguage -= HandleLanguageChange;
    }

    void HandleLanguageChange(LanguageManager lm)
    {
        m_Text.text = lm.GetTextValue(m_LocalizationKey);
    }
}
