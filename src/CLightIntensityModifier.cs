/*
 * Fades a light's intensity and range toward targets derived from the current sun intensity,
 * switches its shadows by the player's distance and, once per attachment, moves the light away
 * from its parent. One coroutine per attachment polls, faster when the player is close or a fade
 * is still running. Position corrections are animated by a second coroutine that a newer
 * attachment or correction stops.
 */
using System.Collections;
using UnityEngine;
using ylands;

public class CLightIntensityModifier : EntityScriptAspect
{
    const float MaxSunIntensity = 0.7f;
    const float TurnOffSunIntensity = 0.75f;
    /// <summary>
    /// The sun between 0.7 and 0.75 fades the minimum intensity down to zero; at 0.75 or above the
    /// light rests at the minimum or goes off.
    /// </summary>
    const float LerpSunIntensityDelta = TurnOffSunIntensity - MaxSunIntensity;
    
	public float m_MinIntensity = 0.5f;
    public float m_MaxIntensity = 2f;

    public float m_MinRange = 20f;
    public float m_MaxRange = 40f;

    const float CastingShadowsDistanceFadeStart = 20f;
    const float CastingShadowsDistanceFadeEnd = 30f;
    const float CastingShadowsDistanceFadeDelta = CastingShadowsDistanceFadeEnd - CastingShadowsDistanceFadeStart;

    public float m_TurnOnIntensitySpeed = 18.0f;
    public float m_TurnOffIntensitySpeed = 36.0f;

    public float m_TurnOnRangeSpeed = 18.0f;
    public float m_TurnOffRangeSpeed = 36.0f;

    const float MaxPlayerSqDistanceForFrequentUpdate = 15f;

    public bool m_Active = false;
    public bool Active {
        get { return m_Active; }
        set { m_Active = value; }
    }

    private UnityEngine.LightShadows m_InitLightShadows;
    private float m_MaxShadowStrength;
    private float m_TargetIntenstiy;
    private float m_TargetRange;
    private Light light;
    private Vector3 originalLocalOffset;
    private IEnumerator moveLightCoroutine;
    private IEnumerator updateLightCoroutine;
    private bool lightPositionCorrected;
    private Transform lastParent;
    private Transform m_Transform;

    private void Awake() {
        light = GetComponent<Light>();

        //Light isn't destroyed after GetComponent
        if (light.IsNull()) {
            // Without a Light the component removes itself at once.
            DestroyImmediate(this);
            return;
        }

        // The light starts dark and fades in from zero.
        light.intensity = 0f;
        light.range = 0f;

        m_InitLightShadows = light.shadows;
        m_MaxShadowStrength = light.shadowStrength;

        if (CGameTimeManager.Instance == null) {
            // no day cycle, set hard value to match hardcoded starter scene night cycle
            DoUpdateLight(CSileverLiningSky.LightIntensityForStarterScene, 0f);
            return;
        }

        if (m_Transform == null) {
            m_Transform = transform;
        }

        originalLocalOffset = m_Transform.localPosition;
        OnAttachedToEntityObject(null);
    }

    private void OnEnable()
    {
        OnAttachedToEntityObject(null);
    }

    public override void OnAttachedToEntityObject(Entity entity)
    {
        // Clears the correction state so UpdateLightPosition checks the parents again after each
        // attach or enable.
        lastParent = null;
        lightPositionCorrected = false;

        if (m_Transform == null) {
            m_Transform = transform;
            originalLocalOffset = m_Transform.localPosition;
        }

        m_Transform.localPosition = originalLocalOffset;

        // Any earlier polling coroutine is stopped, so one runs at a time.
        if (updateLightCoroutine != null) {
            StopCoroutine(updateLightCoroutine);
        }
        updateLightCoroutine = UpdateLight();
        StartCoroutine(updateLightCoroutine);

        if (moveLightCoroutine != null) {
            StopCoroutine(moveLightCoroutine);
        }
    }

    void EnableLight(bool enable) {
	    if (light.enabled != enable) {
            if (enable) { // turning on
                // Turning on restarts the fade from zero intensity and range.
                light.intensity = 0;
                light.range = 0;
            }
            light.enabled = enable;
        }
	}

    public void EnableLightWithMaxIntesity(bool enable) {
	    if (light.enabled != enable) {
            if (enable) { // turning on
                light.intensity = m_MaxIntensity;
                light.range = m_MaxRange;
            }
            light.enabled = enable;
        }
	}

	void DoUpdateLight(float sunIntensity, float playerDistance)
    {
        if (sunIntensity >= TurnOffSunIntensity)
        {
            // In daylight the player must be within MaxPlayerSqDistanceForFrequentUpdate (15) to
            // keep the minimum intensity; farther away the target is 0.
            if (playerDistance > MaxPlayerSqDistanceForFrequentUpdate)
            {
                m_TargetIntenstiy = 0;
                m_TargetRange = m_MinRange;
            }
            else
            {
                m_TargetIntenstiy = m_MinIntensity;
                m_TargetRange = m_MinRange;
            }
        }
        else
        {
            float targetIntensity = 0f;
            if (sunIntensity < MaxSunIntensity)
            {
                var clampSun = Mathf.Min(MaxSunIntensity, sunIntensity);
                // Example with the defaults: sun 0.35 gives lerpSun 0.5, so intensity 1.25 and
                // range 30; sun 0 gives 2 and 40.
                var lerpSun = 1f - clampSun / MaxSunIntensity;

                targetIntensity = (m_MaxIntensity - m_MinIntensity) * lerpSun + m_MinIntensity;
                m_TargetRange = (m_MaxRange - m_MinRange) * lerpSun + m_MinRange;
            }
            else
            {
                // Example: sun 0.725 gives (1 - 0.025 / 0.05) * 0.5 = 0.25.
                targetIntensity = (1f - (sunIntensity - MaxSunIntensity)/ LerpSunIntensityDelta) * m_MinIntensity;
                m_TargetRange = m_MinRange;
            }

            m_TargetIntenstiy = targetIntensity;
        }

        if (light.intensity < m_TargetIntenstiy)
        {
	        // Steps toward the target without passing it; at 60 frames per second intensity rises
	        // by 0.3 and falls by 0.6 per call with the default speeds.
	        light.intensity = Mathf.Min(light.intensity + Time.deltaTime * m_TurnOnIntensitySpeed, m_TargetIntenstiy);
        }
        else if (light.intensity > m_TargetIntenstiy)
        {
	        light.intensity = Mathf.Max(light.intensity - Time.deltaTime * m_TurnOffIntensitySpeed, m_TargetIntenstiy);
        }

        if (light.range < m_TargetRange) {
            light.range = Mathf.Min(light.range + Time.deltaTime * m_TurnOnRangeSpeed, m_TargetRange);
        } else if (light.range > m_TargetRange) {
            light.range = Mathf.Max(light.range - Time.deltaTime * m_TurnOffRangeSpeed, m_TargetRange);
        }

        // The light is switched on only while Active and its intensity is above zero.
        EnableLight(m_Active && light.intensity > 0f);
    }

    IEnumerator UpdateLight() {
        while (true) {
            if (g.Player == null || !m_Transform) {
                // Waits a frame at a time until a player and a transform exist.
                yield return null;
                continue;
            }

            float playerDistance = (g.Player.Position - m_Transform.position).magnitude;

            if (light && CGameTimeManager.Instance != null) {
                DoUpdateLight(CGameTimeManager.Instance.SunLightIntensity, playerDistance);
                if (light.enabled) {
                    UpdateLightPosition();
                }
            }

            if (light) {
                float shadowDistanceOffset = GfxQualityConfig.Current.ShadowDistance / 5f;

                // Polls every frame when the player is within 15 units or a fade is more than 0.03
                // from its target; otherwise every 0.1 seconds inside the shadow fade end plus
                // offset, else every second.
                if (playerDistance < MaxPlayerSqDistanceForFrequentUpdate
                    || Mathf.Abs(light.intensity - m_TargetIntenstiy) > 0.03f
                    || Mathf.Abs(light.range - m_TargetRange) > 0.03f) {
                    yield return YieldersUtil.EndOfFrame;
                } else if (playerDistance <= CastingShadowsDistanceFadeEnd + shadowDistanceOffset) {
                    yield return YieldersUtil.WaitForSeconds(0.1f);
                } else {
                    yield return YieldersUtil.WaitForSeconds(1f);
                }

                if (light) {
                    // Example: a ShadowDistance of 50 gives an offset of 10, so shadows are off
                    // from 40 units, full strength up to 30, and at 35 strength is (1 - 5/10) of
                    // the maximum.
                    if (playerDistance >= CastingShadowsDistanceFadeEnd + shadowDistanceOffset) {
                        light.shadows = UnityEngine.LightShadows.None;
                    } else {
                        light.shadows = m_InitLightShadows;
                        if (playerDistance <= CastingShadowsDistanceFadeStart + shadowDistanceOffset) {
                            light.shadowStrength = m_MaxShadowStrength;
                        } else {
                            light.shadowStrength = (1f - (playerDistance - (CastingShadowsDistanceFadeStart + shadowDistanceOffset)) / CastingShadowsDistanceFadeDelta) * m_MaxShadowStrength;
                        }
                    }
                }
            } else {
                // With the light destroyed, polls once a second.
                yield return YieldersUtil.WaitForSeconds(1f);
            }
        }
    }

    private IEnumerator DoMoveLight(Vector3 targetLocalPosition) {
        Vector3 initLocalPosition = transform.localPosition;

        float t = 0;
        while (t < 1f) {
            // Runs for about a third of a second; t can pass 1, and Vector3.Lerp clamps it, so the
            // last step lands on the target.
            t += Time.deltaTime * 3f;
            m_Transform.localPosition = Vector3.Lerp(initLocalPosition, targetLocalPosition, t);
            yield return YieldersUtil.EndOfFrame;
        }
    }

    private void UpdateLightPosition() {
        // Runs only until one correction has been made or the same parent is found again; if no
        // ancestor matches, it checks again on the next update.
        if (lightPositionCorrected) {
            return;
        }

        var currPos = transform.localPosition;

        var parent = transform.parent;
        bool correct = false;
        // Walks up from the direct parent; the nearest ancestor whose lower-case name matches
        // decides the correction.
        while (parent != null) {
            string lowerName = parent.gameObject.name.ToLower();

            if (lowerName.Contains("block")) {
                if (parent == lastParent) {
                    // Already checked, no more corrections needed
                    lightPositionCorrected = true;
                    return;
                }
                lastParent = parent;

                const float MinGroundSensingDistance = 0.3f;
                // Within 0.3 units of terrain or buildings, the light is raised by
                // TurnOffSunIntensity units.
                if (Physics.CheckSphere(transform.position, MinGroundSensingDistance, g.Constant.LayerTerrainOrBuildingMask)) {
                    // Light is too close to the terrain/floor, might flicker
                    transform.position += Vector3.up * TurnOffSunIntensity;
                }
                correct = true;
            } else if (lowerName == "lefthand" || lowerName == "righthand") {
                if (parent == lastParent) {
                    // Already checked, no more corrections needed
                    lightPositionCorrected = true;
                    return;
                }
                lastParent = parent;
                //Move to the owner
                parent = parent.parent;
                // Climbs to the first ancestor with CPlayerScript or FPSBody, or to the root.
                while (parent.parent != null
                        && (parent.gameObject.GetComponent<CPlayerScript>() == null)
                        && (parent.gameObject.GetComponent<FPSBody>() == null)
                ) {
                    parent = parent.parent;
                }
                var position = transform.position;
                // Moves two thirds of the way toward the owner on x and z; owner x 0 and light x 3
                // give 1.
                position.x = (parent.transform.position.x * 2.0f + position.x)/3.0f;
                position.z = (parent.transform.position.z * 2.0f + position.z)/3.0f;
                transform.position = position;
                correct = true;
            } else if (lowerName.Contains("slot")) {
                if (parent == lastParent) {
                    // Already checked, no more corrections needed
                    lightPositionCorrected = true;
                    return;
                }
                lastParent = parent;
                correct = true;
            }
            if (correct) {
                lightPositionCorrected = true;
                if (moveLightCoroutine != null) {
                    StopCoroutine(moveLightCoroutine);
                }
                // The corrected position becomes the target and the light is put back, so
                // DoMoveLight animates the move.
                var targetLocalPosition = transform.localPosition;
                transform.localPosition = currPos;
                moveLightCoroutine = DoMoveLight(targetLocalPosition);
                StartCoroutine(moveLightCoroutine);
                break;
            }
            parent = parent.parent;
        }
    }
}
