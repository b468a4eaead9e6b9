/*
 * Shows a text block fully opaque with [NL] markers turned into line breaks, holds it for five
 * seconds, then fades it out over about four seconds of scaled time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class YGUIPaxDemoDesc : MonoBehaviour
{

    public CanvasGroup m_CanvasGroup;
    public Text m_Text;

    private IEnumerator Start()
    {
        m_Text.text = m_Text.text.Replace("[NL]", "\n");

        m_CanvasGroup.alpha = 1;

        yield return new WaitForSeconds(5f);

        while (m_CanvasGroup.alpha > 0)
        {
            m_CanvasGroup.alpha -= Time.deltaTime / 4f;
            yield return null;
        }
    }

}
