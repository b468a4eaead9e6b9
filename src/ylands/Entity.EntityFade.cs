/*
 * Fades an entity's materials through a shader fade parameter, either as a timed one-second fade
 * in or out driven by a coroutine, or as a fixed factor held until cancelled. Both paths attach a
 * token to the entity and switch on the CUSTOM_FADE keyword on its materials. They then write the
 * fade value when it changes and switch the keyword off when the fade ends or the entity detaches.
 * The entity's own exclusive materials are used when present; otherwise a temporary set is
 * allocated, and a flag on the token records that it must be released. Timed-fade tokens are
 * pooled in a shared stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands {
	public static class EntityFade {
		/// <summary>
		/// When false, FadeIn and FadeOut start nothing and never call their callback; fixed fades
		/// made through Fade are not affected.
		/// </summary>
		public static bool GlobalEnableEntityFade = true;

		/// <summary>
		/// No fade starts and onFadedIn is never called for an inactive or disabled entity.
		/// </summary>
		public static void FadeIn(this CEntityScript entity, Callback onFadedIn = default(Callback)) {
			if (GlobalEnableEntityFade && entity.isActiveAndEnabled) {
				ScriptToken.Setup(entity, 1f, onFadedIn, true);
			}
		}

		public static void FadeOut(this CEntityScript entity, Callback onFadedOut = default(Callback)) {
			if (GlobalEnableEntityFade && entity.isActiveAndEnabled) {
				ScriptToken.Setup(entity, 1f, onFadedOut, false);
			}
		}

		/// <summary>
		/// Returns the entity's one fixed-fade token, creating it on first use; later calls update
		/// the same token's factor instead of stacking fades.
		/// </summary>
		public static IEntityFade Fade(this CEntityScript entity, float fadeFactor) {
			return FixedFade.Setup(entity, fadeFactor);
		}

		/// <summary>
		/// Only ends a fixed fade made by Fade; timed fades from FadeIn or FadeOut keep running.
		/// </summary>
		public static void CancelFade(this CEntityScript entity) {
			var faded = entity.FindToken<FixedFade>();
			if (faded != null) {
				faded.Dispose();
			}
		}

		#region implementation

		static Stack<ScriptToken> _cache = new Stack<ScriptToken>(512);

		/// <summary>
		/// Releases the temporary set only when the caller's flag says it was allocated, then
		/// clears the flag so a second call does nothing.
		/// </summary>
		static void ReleaseMaterials(CEntityScript target, ref bool allocatedMaterials) {
			if (allocatedMaterials) {
				target.ReleaseTemporaryExclusiveMaterials();
				allocatedMaterials = false;
			}
		}

		/// <summary>
		/// Source order: an already allocated temporary set, then the entity's exclusive materials,
		/// and only as a last resort a newly allocated temporary set, which sets the flag so the
		/// caller releases it later.
		/// </summary>
		static System.ArraySegment<Material> GetMaterials(CEntityScript target, ref bool allocatedMaterials) {
			if (allocatedMaterials) {
				return target.TemporaryExclusiveMaterials;
			}

			if (target.ExclusiveMaterials != null) {
				return new System.ArraySegment<Material>(target.ExclusiveMaterials);
			}

			allocatedMaterials = true;
			return target.AllocateTemporaryExclusiveMaterials();
		}

		/// <summary>
		/// The fade value is computed once and written to each material from Offset to Offset +
		/// Count, since the segment need not start at index 0.
		/// </summary>
		static void SetFadeFactor(CEntityScript target, float fadeFactor, bool allocatedMaterials) {
			float value = FadeMaterialUtility.ComputeFadeParameterValue(fadeFactor);
			var materials = GetMaterials(target, ref allocatedMaterials);
			for (int i = materials.Offset, iEnd = i + materials.Count; i < iEnd; ++i) {
				FadeMaterialUtility.SetFadeParameterValue(materials.Array[i], value);
			}
		}

		static void EnableFadeMaterial(CEntityScript entity, ref bool allocatedMaterials) {
			var materials = GetMaterials(entity, ref allocatedMaterials);
			for (int i = materials.Offset, iEnd = i + materials.Count; i < iEnd; ++i) {
				materials.Array[i].EnableKeyword("CUSTOM_FADE");
			}
		}

		static void DisableFadeMaterial(CEntityScript entity, bool allocatedMaterials) {
			var materials = GetMaterials(entity, ref allocatedMaterials);
			for (int i = materials.Offset, iEnd = i + materials.Count; i < iEnd; ++i) {
				materials.Array[i].DisableKeyword("CUSTOM_FADE");
			}
		}

		class FixedFade : EntityScriptDataToken, IEntityFade {

			float _fadeFactor;

			bool _allocatedMaterials;

			bool _disposed;

			/// <summary>
			/// The token is registered on the entity before the keyword is enabled, so later Setup
			/// calls find this instance.
			/// </summary>
			FixedFade(CEntityScript target) {
				this.Target = target;
				Target.AddToken(this);
				EntityFade.EnableFadeMaterial(target, ref _allocatedMaterials);
			}

			public CEntityScript Target { get; private set; }

			public static IEntityFade Setup(CEntityScript target, float value) {
				var fade = target.FindToken<FixedFade>();
				if (fade == null) {
					fade = new FixedFade(target);
				}
				fade.FadeFactor = value;
				return fade;
			}

			/// <summary>
			/// The setter clamps to 0..1, so 1.4 is stored and applied as 1, and it does nothing
			/// once the token is disposed.
			/// </summary>
			public float FadeFactor {
				get { return _fadeFactor; }
				set {
					if (_disposed) { return; }
					EntityFade.SetFadeFactor(Target, _fadeFactor = Mathf.Clamp01(value), _allocatedMaterials);
				}
			}

			/// <summary>
			/// On detach the token is not removed from the entity; only the keyword and temporary
			/// materials are restored and released.
			/// </summary>
			public override void OnEntityDetached(CEntityScript script) {
				Dispose(false);
			}

			public void Dispose() {
				Dispose(true);
			}

			/// <summary>
			/// The keyword is switched off while the materials are still held, then they are
			/// released; _disposed makes later Dispose calls and FadeFactor writes no-ops.
			/// </summary>
			void Dispose(bool removeToken) {
				if (_disposed) { return; }
				EntityFade.DisableFadeMaterial(Target, _allocatedMaterials);
				EntityFade.ReleaseMaterials(Target, ref _allocatedMaterials);
				if (removeToken) {
					Target.RemoveToken(this);
				}
				Target = null;
				_disposed = true;
			}
		}

		class ScriptToken : EntityScriptDataToken, IEnumerator {
			CEntityScript _target;
			Coroutine _thisCoro;
			Callback _onDone;
			float _unitsPerSecond;
			bool _fadeIn;
			float _alpha;
			bool _allocatedMaterials;

			public ScriptToken() { }

			/// <summary>
			/// A second call in the same direction leaves the running fade and its first callback
			/// untouched. A call in the opposite direction flips the speed sign and replaces the
			/// callback. The coroutine is already running, so alpha continues from its current
			/// value instead of restarting at 0 or 1.
			/// </summary>
			public static void Setup(CEntityScript target, float unitsPerSecond, Callback onDone, bool fadeIn) {
				var token = target.FindToken<ScriptToken>();
				if (token != null) {
					// previous coroutine in progress
					if (token._fadeIn == fadeIn) {
						// same fade type, extend coroutine
						return;
					}
				} else {
					token = _cache.Count > 0 ? _cache.Pop() : new ScriptToken();
				}

				token._target = target;
				// With a speed of 1, FadeOut gives -1, so alpha falls from 1 towards 0.
				token._unitsPerSecond = unitsPerSecond * (fadeIn ? 1 : -1);
				token._onDone = onDone;
				token._fadeIn = fadeIn;

				// not reentrant yet, create new coro..
				if (token._thisCoro == null) {
					// Only a token without a running coroutine starts from an end point, registers
					// itself and enables the keyword.
					token._alpha = fadeIn ? 0f : 1f;
					target.AddToken(token);
					EnableFadeMaterial(token._target, ref token._allocatedMaterials);
					token._thisCoro = target.StartCoroutine(token);
				}
			}

			static void ReturnToCache(ScriptToken token) {
				ReleaseMaterials(token._target, ref token._allocatedMaterials);
				token._thisCoro = null;
				token._target = null;
				_cache.Push(token);
			}

			/// <summary>
			/// A detached entity ends the fade without calling the callback.
			/// </summary>
			public override void OnEntityDetached(CEntityScript script) {
				DisableFadeMaterial(_target, _allocatedMaterials);
				ReturnToCache(this);
			}


			#region IEnumerator implementation

			public bool MoveNext() {
				// With speed 1 and a 0.02 s unscaled frame, alpha moves by 0.02, so a full fade
				// takes about one second whatever the time scale.
				_alpha += _unitsPerSecond * Time.unscaledDeltaTime;

				// The fade ends on the first frame alpha leaves 0..1; that value is not written.
				// The token is removed and the keyword switched off before the callback runs, and
				// it is pooled last.
				if (_fadeIn && _alpha > 1f || !_fadeIn && _alpha < 0f) {
					_target.RemoveToken(this);
					EntityFade.DisableFadeMaterial(_target, _allocatedMaterials);
					_onDone.Invoke();
					ReturnToCache(this);
					return false;
				}

				SetFadeFactor(_target, _alpha, _allocatedMaterials);
				return true;
			}

			public object Current {
				get { return null; }
			}

			public void Reset() {
				throw new System.NotSupportedException();
			}

			#endregion
		}

		#endregion
	}

}
