/*
 * Once at start, hands m_Scale to the CParticleScaler on this object.
 */
using UnityEngine;

public class CPreloaderGeneratorEff : MonoBehaviour {
	
	public float m_Scale;

	private void Start()
	{
		gameObject.GetComponent<CParticleScaler>().UpdateScale(m_Scale);
	}

}
