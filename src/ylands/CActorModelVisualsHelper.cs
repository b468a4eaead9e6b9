/*
 * Gives each non-particle renderer under an actor model a helper that can switch off that
 * renderer's shadow casting just before it renders. Particle renderers get shadows turned off
 * outright. AttachToSubtree fills in each helper's renderer and parent. Start looks both up itself
 * only when no parent was assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ylands
{
	internal class CActorModelVisualsHelper : MonoBehaviour
	{
		private void Start()
		{
			if (!(bool)this._parent)
			{
				this._parent = base.GetComponentInParent<CActorModelVisuals>();
				this._renderer = base.GetComponent<Renderer>();
			}
		}

		public void DisableShadow(bool disable)
		{
			this._forceNoShadow = disable;
		}

		public static void AttachToSubtree(GameObject go, CActorModelVisuals parent)
		{
			if (!go)
			{
				return;
			}
			// The shared static buffer is cleared so renderers from a previous call are not
			// processed again.
			CActorModelVisualsHelper._buffer.Clear();
			// Passing false skips renderers on inactive children.
			go.GetComponentsInChildren<Renderer>(false, CActorModelVisualsHelper._buffer);
			foreach (Renderer renderer in CActorModelVisualsHelper._buffer)
			{
				if (renderer is ParticleSystemRenderer)
				{
					renderer.shadowCastingMode = ShadowCastingMode.Off;
				}
				else
				{
					CActorModelVisualsHelper helper = MiscExtensions.AddMissingComponent<CActorModelVisualsHelper>(renderer.gameObject);
					helper._renderer = renderer;
					helper._parent = parent;
				}
			}
		}

		private void OnWillRenderObject()
		{
			if (this._forceNoShadow)
			{
				this._renderer.shadowCastingMode = ShadowCastingMode.Off;
			}
		}

		private CActorModelVisuals _parent;

		private Renderer _renderer;

		private bool _forceNoShadow;

		private static List<Renderer> _buffer = new List<Renderer>();
	}
}
