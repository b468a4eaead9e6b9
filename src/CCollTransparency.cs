/*
 * Fades this object's renderer between its own material and a transparent copy of it. Toggle
 * builds that copy on first use and starts a coroutine that steps m_CurrAlpha each frame. SetAlpha
 * shows the copy whenever alpha is below 1 and the original once alpha reaches 1.
 */
using UnityEngine;
using System.Collections;

public class CCollTransparency : MonoBehaviour
{	
	Material m_OrigMaterial;
	Material m_TranspMaterial;
	bool m_IsTransparent;
	const float m_FadeInTime = 0.1f;
	const float m_FadeOutTime = 0.1f;
	float m_CurrAlpha = 1.0f;
	
	public void Toggle(bool makeTransparent)
	{
		if(m_IsTransparent == makeTransparent)
			return;
		
		if(!m_OrigMaterial)
		{
			m_OrigMaterial = GetComponent<Renderer>().material;
		}
		
		if(!m_TranspMaterial)
		{
			m_TranspMaterial = new Material(m_OrigMaterial);
			m_TranspMaterial.shader = Shader.Find("Transparent/Diffuse");
		}
		
		m_IsTransparent = makeTransparent;
		
		// Stops a fade still running the other way, so the new fade continues from the current
		// alpha.
		StopAllCoroutines();
		
		if(makeTransparent)
		{
			StartCoroutine(FadeOut());
		}
		else
		{
			StartCoroutine(FadeIn());
		}
	}
	
	IEnumerator FadeOut() {
		while(m_CurrAlpha > 0.0f)
		{
			// At 60 fps this takes about 0.017/0.1 ≈ 0.17 per frame, so a fade lasts about six
			// frames, and alpha can end slightly below 0.
			m_CurrAlpha -= Time.deltaTime/m_FadeOutTime;
			
			SetAlpha();
			
			yield return null;
		}
	}
	
	
	IEnumerator FadeIn() {
		while(m_CurrAlpha < 1.0f)
		{
			m_CurrAlpha += Time.deltaTime/m_FadeInTime;
			
			SetAlpha();
			
			yield return null;
		}
	}
	
	void SetAlpha()
	{
		var col = gameObject.GetComponent<Renderer>().material.color;
		
		if(m_CurrAlpha >= 1.0f && GetComponent<Renderer>().material != m_OrigMaterial)
		{
			GetComponent<Renderer>().material = m_OrigMaterial;
		}
		else if(m_CurrAlpha < 1.0f && GetComponent<Renderer>().material != m_TranspMaterial)
		{
			GetComponent<Renderer>().material = m_TranspMaterial;
		}
		
		col.a = m_CurrAlpha;
		gameObject.GetComponent<Renderer>().material.color = col;
	}
}
