/*
 * Cycles the tint of every collected material and the scene fog colour through day, evening, night
 * and morning. Start gathers all loaded materials, applies the day colours and starts a coroutine.
 * The coroutine holds each phase for its duration and then blends to the next phase over
 * m_TransitionDuration seconds through SetStageColor. The coroutine and SetStageColor share
 * m_Progress and m_CurrentColor. AddObjectToMatList lets objects created later join the list and
 * take the current tint through the static instance set in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tints all objects into appropriate colors, based on Time of the Day.
/// </summary>
public class CSceneColor : MonoBehaviour
{
    //Singleton
    private static CSceneColor s_Instance = null;
    /// <summary>
    /// Every material whose _Color is rewritten; Contains checks before each Add keep it free of
    /// duplicates.
    /// </summary>
    private List<Material> m_Materials = new List<Material>();

    private Color m_CurrentColor = Color.white;

    /// <summary>
    /// Blend factor of the running transition, reset to 0 before each one and advanced by
    /// SetStageColor until it reaches 1.
    /// </summary>
    private float m_Progress = 0.0f;

    /// <summary>
    /// Seconds each of the four blends takes; the four phase durations below are the holds between
    /// blends, so the defaults give a 40 second cycle (4 × 5 s hold + 4 × 5 s blend).
    /// </summary>
    public float m_TransitionDuration = 5.0f; 
    public float m_DayDuration = 5.0f;
    public float m_EveningDuration = 5.0f;
    public float m_NightDuration = 5.0f;
    public float m_MorningDuration = 5.0f;

    public Color m_NightColor;
    public Color m_NightFogColor;
    public Color m_EveningColor;
    public Color m_EveningFogColor;
    public Color m_DayColor;
    public Color m_DayFogColor;
    public Color m_MorningColor;
    public Color m_MorningFogColor;

    void Awake()
    {
        s_Instance = this;
    }

    void OnDestroy() 
    {
        s_Instance = null;
    }

    void Start()
    {
        StoreMats();
        SetColor(m_DayColor);
        RenderSettings.fogColor = m_DayFogColor;
        StartCoroutine(DayNightLoop());
    }

    public Color currentColor
    {
        get 
        {
            return m_CurrentColor;
        }
    }

    private void StoreMats()
    {
        // FindObjectsOfTypeAll returns loaded materials, including ones no object in the scene
        // uses, so those are tinted as well.
        Material[] mats = Resources.FindObjectsOfTypeAll<Material>();

        foreach (Material mat in mats)
        {
            if (!m_Materials.Contains(mat))
            {
                m_Materials.Add(mat);
            }
        }
        CDebug.Log("Color-changing materials stored: " + m_Materials.Count);
    }

    /// <summary>
    /// Needs Awake to have run, since it reads s_Instance directly. Renderer.material gives the
    /// renderer its own material instance, and that instance is what gets stored and tinted at once
    /// with the current colour. Only the object and its direct children are handled, and children
    /// are checked only when the object itself has a Renderer.
    /// </summary>
    public static void AddObjectToMatList(GameObject go)
    {
        if (go.GetComponent<Renderer>())
        {
            if (!s_Instance.m_Materials.Contains(go.GetComponent<Renderer>().material))
            {
                s_Instance.m_Materials.Add(go.GetComponent<Renderer>().material);
                go.GetComponent<Renderer>().material.SetColor("_Color", s_Instance.m_CurrentColor);
            }

            foreach (Transform child in go.transform)
            {
                if (child.GetComponent<Renderer>() && !s_Instance.m_Materials.Contains(child.GetComponent<Renderer>().material))
                {
                    s_Instance.m_Materials.Add(child.GetComponent<Renderer>().material);
                    child.GetComponent<Renderer>().material.SetColor("_Color", s_Instance.m_CurrentColor);
                }
            }
        }
    }

    IEnumerator DayNightLoop()
    {
        Debug.Log("COLOR");

        while (true)
        {
            // Day
            yield return YieldersUtil.WaitForSeconds(m_DayDuration);
            // Sunset
            m_Progress = 0.0f;
            // Each pass is one frame; the loop ends once SetStageColor has pushed m_Progress to 1
            // or beyond.
            while (m_Progress < 1.0f)
            {
                SetStageColor(m_DayColor, m_EveningColor, m_DayFogColor, m_EveningFogColor);
                yield return null;
            }
            // Evening
            yield return YieldersUtil.WaitForSeconds(m_EveningDuration);
            m_Progress = 0.0f;
            // Sunset
            while (m_Progress < 1.0f)
            {
                SetStageColor(m_EveningColor, m_NightColor, m_EveningFogColor, m_NightFogColor);
                yield return null;
            }
            // Night
            yield return YieldersUtil.WaitForSeconds(m_NightDuration);
            m_Progress = 0.0f;
            // Sunrise
            while (m_Progress < 1.0f)
            {
                SetStageColor(m_NightColor, m_MorningColor, m_NightFogColor, m_MorningFogColor);
                yield return null;
            }
            // Morning
            yield return YieldersUtil.WaitForSeconds(m_MorningDuration);
            m_Progress = 0.0f;
            // Sunrise
            while (m_Progress < 1.0f)
            {
                SetStageColor(m_MorningColor, m_DayColor, m_MorningFogColor, m_DayFogColor);
                yield return null;
            }
        }
    }

    /// <summary>
    /// Puts every collected material back to plain white.
    /// </summary>
    void OnDisable()
    {
        SetColor(Color.white);
    }

    void SetColor(Color color)
    {
        foreach (Material mat in m_Materials)
        {
            mat.SetColor("_Color", color);
        }
    }

    void SetStageColor(Color initColor, Color targetColor, Color initFogColor, Color targetFogColor)
    {
        // Example: at 50 fps deltaTime is 0.02, so with a 5 s transition progress grows by 0.004 a
        // frame and the blend takes about 250 frames. Color.Lerp clamps its factor, so
        // overshooting 1, or a zero duration that gives infinity, lands exactly on the target
        // colours.
        m_Progress += Time.deltaTime / m_TransitionDuration;
        m_CurrentColor = Color.Lerp(initColor, targetColor, m_Progress);
        RenderSettings.fogColor = Color.Lerp(initFogColor, targetFogColor, m_Progress);
        SetColor(m_CurrentColor);
    }

    /// <summary>
    /// Gets the singleton
    /// </summary>
    public static CSceneColor GetInstance()
    {
        return s_Instance;
    }
}
