/*
 * Plays a scale pop on this transform: it grows to 1.65 times its first-seen scale, shrinks back,
 * then snaps exactly to that scale. ShowPop stops any running pop first, so repeated calls restart
 * the pop rather than stack.
 */
using UnityEngine;
using System.Collections;

public class YGUIContentModelPopAnim : MonoBehaviour
{
    private const float MAX_SCALE = 1.65f;
    private const float SCALE_UP_DUR = 0.15f;
    private const float SCALE_DOWN_DUR = 0.50f;
    
    Vector3 m_InitialScale = Vector3.zero;

    public void ShowPop()
    {
        StopAllCoroutines();
        StartCoroutine(PopAnimCor());
    }

    IEnumerator PopAnimCor()
    {
        Vector3 initScale = InitialScale;

        float scaleDelta = 1.0f;
        while(scaleDelta < MAX_SCALE)
        {
            transform.localScale = initScale * scaleDelta;
            yield return null;

            // The factor grows by 1/0.15 per second, so going from 1.0 to 1.65 takes about 0.1 s;
            // shrinking at 1/0.5 per second takes about 0.33 s.
            scaleDelta += (Time.deltaTime / SCALE_UP_DUR);
        }
        while(scaleDelta > 1.0f)
        {
            transform.localScale = initScale * scaleDelta;
            yield return null;

            scaleDelta -= (Time.deltaTime / SCALE_DOWN_DUR);
        }
        transform.localScale = initScale;
    }
    
    private Vector3 InitialScale
    {
        get
        {
            // The scale is cached on first use, so a pop restarted mid-animation still scales from
            // the original size.
            if(m_InitialScale == Vector3.zero)
            {
                m_InitialScale = transform.localScale;
            }
            return m_InitialScale;
        }
    }
}
