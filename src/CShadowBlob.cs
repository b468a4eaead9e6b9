/*
 * Keeps a shadow object pinned under an actor. Init parents it to the actor and activates it; then
 * each LateUpdate casts a ray straight down against the terrain layer and places the shadow just
 * above the hit point, tilted to the surface normal. Deactivate clears the actor reference, which
 * stops this per-frame placement. Show toggles only the renderer, so placement goes on while the
 * shadow is hidden.
 */
using UnityEngine;
using ylands;
using System.Collections;

public class CShadowBlob : MonoBehaviour
{
	Transform m_Transform;
	Transform m_ParentTransform;

	const float TILT_EASE_DURATION = 0.1f;

    float m_HeightOffset = 0.05f;
    private Renderer m_Renderer;


    public static GameObject AttachShadow(GameObject actorGO)
    {
        return null;
    }

	void Awake()
	{
		// Cached here because Init, LateUpdate and the easing routines all use it.
		m_Transform = transform;
	}

	public void Init (GameObject actorGO, bool adjustSize = false)
	{
        m_Renderer = GetComponent<Renderer>();
		m_ParentTransform = actorGO.transform;
		m_Transform.parent = m_ParentTransform;
		if ( adjustSize )
			transform.localScale = m_ParentTransform.GetComponent<Renderer>().bounds.extents.x * 0.5f * Vector3.one;
		gameObject.SetActive(true);
	}

    public void Deactivate()
    {
        m_ParentTransform = null;
        gameObject.SetActive(false);
    }

	void LateUpdate () 
	{
		if ( m_Transform && m_ParentTransform )
		{
			// Starting one unit above the actor lets the ray hit ground the actor stands on or
			// sinks into slightly. With the range of 10, terrain more than nine units below the
			// actor is missed.
			Vector3 actorPosition = m_ParentTransform.position + Vector3.up;
			Vector3 normal;
			Vector3 position;

			RaycastHit hit;
			if ( Physics.Raycast(actorPosition, -Vector3.up, out hit, 10, ylands.g.Constant.LayerTerrainMask) )
			{
				normal = hit.normal;
				position = hit.point + Vector3.up*m_HeightOffset;
			}
			else
			{
				// With no terrain hit, the shadow stays level just above the actor itself.
				position = m_ParentTransform.position + Vector3.up*m_HeightOffset;
				normal = Vector3.up;
			}
			
			m_Transform.position = position;
			m_Transform.up = normal;
		}
	}


    public void Show(bool show)
    {
        m_Renderer.enabled = show;
    }

    private IEnumerator EaseNewAnchor(Vector3 tonormal, Vector3 toposition)
    {
        float tstart = Time.time;
        Vector3 fromnormal = m_Transform.up;
        Vector3 frompositon = m_Transform.position;

        // Blends over about 0.1 seconds. The loop ends once time passes the duration, so the last
        // frame may stop short of t = 1.
        while ( m_Transform && ( Time.time <= tstart + TILT_EASE_DURATION) )
        {
            float t = (Time.time - tstart) / TILT_EASE_DURATION;
            m_Transform.up = Vector3.Lerp(fromnormal, tonormal, t);
            m_Transform.position = Vector3.Lerp(frompositon, toposition, t);
            yield return null;
        }
    }


    private IEnumerator Reanchor()
	{
		while (m_Transform) 
		{
			Vector3 position;
			Vector3 normal;
			RaycastHit hit;
			if ( Physics.Raycast(m_ParentTransform.position, -Vector3.up, out hit, 10, ylands.g.Constant.LayerTerrainMask) )
			{
				normal = hit.normal;
				position = hit.point + Vector3.up*m_HeightOffset;
			}
			else
			{
				position = m_ParentTransform.position + Vector3.up*m_HeightOffset;
				normal = Vector3.up;
			}

			// Waits for each ease to finish before casting again. This ray starts at the actor's
			// position with no upward offset.
			yield return StartCoroutine(EaseNewAnchor(normal, position));			
		}
	}
}
