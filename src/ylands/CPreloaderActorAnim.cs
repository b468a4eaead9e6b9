/*
 * Sets up a preloader character: Awake caches the Animator, recolors hair and skin by shifting
 * texture offsets, and sets optional animator bools, then the Start coroutine drives animation
 * over time. When a special animation name is set, Start waits its delay and then toggles that
 * bool on for 2 seconds and off for 4 forever. Otherwise it waits m_AnimDelay, turns on the main
 * animation bool and may clear it after m_ForceStopAnimAfter seconds. Freeze clears the main bool,
 * and the skin helpers are static so they take the actor and head mesh as arguments.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{

public class CPreloaderActorAnim : MonoBehaviour
{
	private Animator m_Animator;
	public string m_AnimName;
	public bool m_IsFemale;
	
	public MeshRenderer m_HairMesh;
	public SkinnedMeshRenderer m_HeadMesh;
	
	public ETextureColors m_HairColor;
	public ETextureColorsSkins m_BodyColor;
	
	public GameObject[] m_BodyParts;
	
	public string m_SpecialAnimName;
	public float m_SpecialAnimDelay;
	public float m_AnimDelay;
	public float m_ForceStopAnimAfter = -1;
	
	public int m_AttackAnimationType;
	public int m_AttackType;
	
	public string m_BoolToSetTrue;
	
	private void Awake ()
	{
		m_Animator = gameObject.GetComponent<Animator>();
		if (m_IsFemale)
			m_Animator.SetBool("Silhouette", true);
		
		if (m_HairMesh)
		{
			CActorColorizer.ApplyGeneralColor(m_HairMesh.material, m_HairColor);
		}

		ChangeSkinColor(m_BodyColor, transform, m_HeadMesh);

		if (!string.IsNullOrEmpty(m_BoolToSetTrue))
		{
			m_Animator.SetBool(m_BoolToSetTrue, true);
		}
	}

	/// <summary>
	/// Recolors the four body parts found by name under actorTransform and then the head mesh;
	/// parts that are missing or have no Renderer are skipped.
	/// </summary>
	public static void ChangeSkinColor(ETextureColorsSkins color, Transform actorTransform, SkinnedMeshRenderer headMesh)
	{
		ChangeBodySkinColor("Body", color, actorTransform);
		ChangeBodySkinColor("Legs", color, actorTransform);
		ChangeBodySkinColor("Feet", color, actorTransform);
		ChangeBodySkinColor("Hands", color, actorTransform);
		if (headMesh)
		{
			ApplySkinColor(headMesh.material, color);
		}
	}

	private static void ChangeBodySkinColor(string bodyPartNameString, ETextureColorsSkins color, Transform actorTransform)
	{
		Transform bodyPart = CTools.FindTransform(actorTransform, bodyPartNameString, true);
		if (bodyPart)
		{
			Renderer renderer = bodyPart.GetComponent<Renderer>();
			if (renderer)
			{
				// Reading renderer.material gives this renderer its own material instance, so the
				// offset change applies only to this actor.
				ApplySkinColor(renderer.material, color);
			}
		}
	}

	/// <summary>
	/// Only materials whose name contains CharacterTexture change: the skin is chosen by the main
	/// texture's vertical offset, while the horizontal offset is kept.
	/// </summary>
	public static void ApplySkinColor(Material material, ETextureColorsSkins skinColor)
	{
		if (material.name.Contains("CharacterTexture"))
		{
			Vector2 offset = material.GetTextureOffset("_MainTex");
			offset.y = CActorColorizer.GetSkinColorTextureOffset(skinColor);
			material.SetTextureOffset("_MainTex", offset);
		}
	}
	
	private IEnumerator Start ()
	{
		// The attack integers are set on the first frame, whichever branch runs next.
		m_Animator.SetInteger("AttackAnimationType", m_AttackAnimationType);
		m_Animator.SetInteger("AttackType", m_AttackType);
		
		if(!string.IsNullOrEmpty(m_SpecialAnimName))
		{
			yield return new WaitForSeconds(m_SpecialAnimDelay);	
			
			int anim = Animator.StringToHash(m_SpecialAnimName);

			// This loop never exits, so when a special animation is set, the m_AnimDelay wait and
			// m_AnimName below are never reached.
			while(true)
			{			
				m_Animator.SetBool(anim, true);
				yield return new WaitForSeconds(2);

				m_Animator.SetBool(anim, false);	
				yield return new WaitForSeconds(4);
			}	
		}
		
		// The delay is waited even when m_AnimName is empty.
		yield return new WaitForSeconds(m_AnimDelay);
		
		if (string.IsNullOrEmpty(m_AnimName))
			yield break;
		
		int anim1 = Animator.StringToHash(m_AnimName);
		
		m_Animator.SetBool(anim1, true);

		// With the default of -1, the main bool stays on until Freeze clears it.
		if (m_ForceStopAnimAfter > 0)
		{
			yield return new WaitForSeconds(m_ForceStopAnimAfter);
			m_Animator.SetBool(anim1, false);
		}
		
	}
	
	/// <summary>
	/// Clears only the main animation bool; a running special-animation loop keeps toggling its own
	/// bool.
	/// </summary>
	public void Freeze()
	{
		int anim = Animator.StringToHash(m_AnimName);
		m_Animator.SetBool(anim, false);
	}
}

}
