using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Used for hints for controller triggers that have multiple controls according to phisycal color.
///	Blinks the image by cross-fading its alpha.
/// </summary>

public class YGUIControlHintBlinkEffect : MonoBehaviour {

    /// <summary>
    /// Extra wait spent at full alpha after each fade back up; zero by default, so the image never
    /// rests between fades.
    /// </summary>
    private float m_StayDur;
    private float m_ChangeDur = 0.35f;
    private float m_MinAlpha = 0.75f;
    private Image m_Image;

    private Image ThisImage {
        get {
            if (!m_Image) {
                m_Image = GetComponent<Image>();
            }
            return m_Image;
        }
    }

    public void Blink() {
        StopAllCoroutines();
        StartCoroutine(BlinkCoroutine());
    }

    public void StopBlinking() {
        // Fades to fully transparent over one second; the coroutine is stopped after, so no later
        // fade overrides this one.
        ThisImage.CrossFadeAlpha(0, 1.0f, true);
        StopAllCoroutines();
    }

    IEnumerator BlinkCoroutine() {
        while (true) {
            ThisImage.CrossFadeAlpha(m_MinAlpha, m_ChangeDur, true);
            yield return YieldersUtil.WaitForSeconds(m_ChangeDur);
            // Checked after each wait so disabling the Image ends the loop at the next half-cycle
            // instead of fading forever.
            if (!ThisImage.enabled) yield break;	//the effect ended
            ThisImage.CrossFadeAlpha(1.0f, m_ChangeDur, true);
            yield return YieldersUtil.WaitForSeconds(m_ChangeDur + m_StayDur);
            if (!ThisImage.enabled) yield break;	//the effect ended
        }
    }

}
