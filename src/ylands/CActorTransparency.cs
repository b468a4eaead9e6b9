/*
 * Fades an actor and all its descendant renderers to a given alpha. Below 1, it swaps the
 * character shaders for transparent variants and sets the _Alpha material property. At 1 or above,
 * it swaps back. Set updates the root and then recurses through every child, skipping particle
 * renderers and objects whose names contain SHADOW or RAIN. The two static shader-swap tables are
 * built on the first Awake. Destroying the component resets alpha to 1.
 */
using System;
using System.Collections.Generic;
using Base.Assets;
using UnityEngine;

namespace ylands
{
	public class CActorTransparency : MonoBehaviour
	{
		public void Set(float alpha)
		{
			// The exact comparison with the last applied alpha makes repeated calls free. Because
			// the start value is 1, Set(1f) on a fresh component does nothing.
			if (this.m_CurrentAlpha == alpha)
			{
				return;
			}
			this._Set(base.gameObject, alpha, this.m_CurrentAlpha);
			this.TraverseHierarchy(base.gameObject.transform, alpha, this.m_CurrentAlpha);
			// The stored alpha is updated only after traversal, because SetTransparency needs the
			// previous value to decide whether to swap shaders.
			this.m_CurrentAlpha = alpha;
		}

		public void ToggleHead(bool enable)
		{
			if (this.m_ActorHeadRender)
			{
				this.m_ActorHeadRender.enabled = enable;
			}
		}

		private void OnDestroy()
		{
			this.Set(1f);
		}

		private static void InitializeMaterialAdjustments()
		{
			if (CActorTransparency._toOpaque != null)
			{
				return;
			}
			CActorTransparency._toOpaque = new MaterialAdjustment();
			CActorTransparency._toOpaque.ReplaceShader("Ylands/CharacterTransparent", "Ylands/Character", null);
			CActorTransparency._toOpaque.ReplaceShader("QuantumTheory/VertexColors/IBL/DiffuseWithAlpha", "QuantumTheory/VertexColors/IBL/Diffuse", null);
			CActorTransparency._toTransparent = new MaterialAdjustment();
			CActorTransparency._toTransparent.ReplaceShader("Ylands/Character", "Ylands/CharacterTransparent", null);
			CActorTransparency._toTransparent.ReplaceShader("QuantumTheory/VertexColors/IBL/Diffuse", "QuantumTheory/VertexColors/IBL/DiffuseWithAlpha", null);
		}

		private void SetTransparency(GameObject go, Material material, float alpha, float prevAlpha)
		{
			// Each object's shader is recorded the first time the object is touched.
			if (!this.m_OriginalShaders.ContainsKey(go))
			{
				this.m_OriginalShaders.Add(go, go.GetComponent<Renderer>().material.shader);
			}
			if (alpha < 1f)
			{
				// The transparent shader is swapped in only when leaving full opacity. For
				// example, going from 1 to 0.5 swaps shaders, while going from 0.5 to 0.3 only
				// updates _Alpha.
				if (prevAlpha == 1f)
				{
					CActorTransparency._toTransparent.Adjust(material);
				}
				material.SetFloat("_Alpha", alpha);
				return;
			}
			// Any alpha of 1 or more restores the opaque shaders.
			CActorTransparency._toOpaque.Adjust(material);
		}

		private void Awake()
		{
			CActorTransparency.InitializeMaterialAdjustments();
			this.m_ActorTransform = base.transform;
			this.m_ActorHeadTransform = CTools.FindTransform(this.m_ActorTransform, "Head", true);
			this.m_ActorHeadRender = this.m_ActorHeadTransform.GetComponent<SkinnedMeshRenderer>();
		}

		private void TraverseHierarchy(Transform trans, float alpha, float prevAlpha)
		{
			foreach (Transform child in trans)
			{
				this._Set(child.gameObject, alpha, prevAlpha);
				this.TraverseHierarchy(child, alpha, prevAlpha);
			}
		}

		private void _Set(GameObject go, float alpha, float prevAlpha)
		{
			Renderer renderer = go.GetComponent<Renderer>();
			if (renderer && !go.name.ToUpper().Contains("SHADOW") && !go.name.ToUpper().Contains("RAIN"))
			{
				if (renderer is ParticleSystemRenderer)
				{
					return;
				}
				this.SetTransparency(go, renderer.material, alpha, prevAlpha);
			}
		}

		private static MaterialAdjustment _toTransparent;

		private static MaterialAdjustment _toOpaque;

		private Transform m_ActorTransform;

		private Transform m_ActorHeadTransform;

		private SkinnedMeshRenderer m_ActorHeadRender;

		private float m_CurrentAlpha = 1f;

		private Dictionary<GameObject, Shader> m_OriginalShaders = new Dictionary<GameObject, Shader>();
	}
}
