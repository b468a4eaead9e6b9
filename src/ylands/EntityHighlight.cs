/*
 * Highlights an entity by animating a shader brightness parameter on its highlightable materials.
 * Each highlighted entity carries one token that is also its coroutine enumerator. Fade creates or
 * reuses the token and sets a per-second rate towards a target, and MoveNext advances the value
 * each frame until the target is reached. When done, the token can detach and return to a pool. A
 * bit mask built on attach limits which materials receive the value.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace ylands {
	public static class EntityHighlight {

		public const float kFadeDuration = 0.15f;
		public const float kHighlightFactor = 0.35f;

		#region pooling

		static Queue<ScriptToken> _cache = new Queue<ScriptToken>(8);

		/// <summary>
		/// Runs at scene startup, dropping pooled tokens from the previous scene and pre-filling
		/// two.
		/// </summary>
		[ExecuteOnYlandSceneStartup]
		static void ClearCache() {
			_cache.Clear();
			_cache.Enqueue(new ScriptToken());
			_cache.Enqueue(new ScriptToken());
		}

		#endregion

		/// <summary>
		/// Enabling fades from 0 to 0.35 over 0.15 s and keeps the token; disabling fades back to 0
		/// and pools the token when done.
		/// </summary>
		public static void USetHighlighted(this CEntityScript entity, bool enabled) {
			if (enabled) {
				Fade(entity, 0f, kHighlightFactor, kFadeDuration, false);
			}
			else {
				Fade(entity, kHighlightFactor, 0f, kFadeDuration, true);
			}
		}

		public static float GetCurrentHighlight(CEntityScript entity) {
			var highlight = entity.FindToken<ScriptToken>();
			return highlight != null ? highlight._currentHighlight : 0f;
		}

		/// <summary>
		/// Player entities and prototypes with focus highlight off are skipped, but an entity with
		/// no Entity is still highlighted. startBrightness applies only to a new token; an attached
		/// token keeps its current value. The rate is remaining distance over duration: reversing
		/// at 0.2 towards 0 over 0.15 s gives about -1.33 per second.
		/// </summary>
		public static void Fade(CEntityScript entity, float startBrightness, float targetBrightness, float duration, bool disposeWhenDone, Callback onFadeDone = default(Callback)) {
			
			if(entity.Entity != null) {
				if(entity.Entity is Player || !entity.Entity.Prototype.EnableFocusHighlight) {
					return;
				}
			}

			if (entity.isActiveAndEnabled) {
				var highlight = entity.FindToken<ScriptToken>();
				if (highlight == null) {
					highlight = _cache.Count > 0 ? _cache.Dequeue() : new ScriptToken();
					highlight.AttachToEntity(entity);
					highlight._currentHighlight = startBrightness;
				}

				highlight._targetHighlight = targetBrightness;
				highlight._disposeWhenDone = disposeWhenDone;
				// The stored current value is applied at once, so a reused running fade continues
				// from its visible value.
				highlight.SetBrightness(highlight._currentHighlight);
				highlight._unitsPerSecond = (highlight._targetHighlight - highlight._currentHighlight) / duration;
				highlight._onDone = onFadeDone;
				// A coroutine already running just picks up the new target and rate.
				if (highlight._thisCoro == null) {
					highlight._thisCoro = entity.StartCoroutine(highlight);
				}
			}
		}
		
		class ScriptToken : EntityScriptDataToken, IEnumerator {

			public Coroutine _thisCoro;
			CEntityScript _entity;
			public int _highlightMaterials;
			public float _currentHighlight;
			public float _targetHighlight;
			public float _unitsPerSecond;
			public bool _isPaused;
			public bool _allocatedMaterials;

			public bool _disposeWhenDone;
			public Callback _onDone;


			public ScriptToken() { }

			public bool IsFadeIn { get { return Mathf.Sign(_unitsPerSecond) > 0f; } }

			/// <summary>
			/// Bit i marks array index i of the segment, so the mask must be built against the same
			/// array SetBrightness later reads.
			/// </summary>
			public void SaveHighlightedMaterialsMask() {
				int mask = 0;
				var materials = GetMaterials();
				for (int i = materials.Offset, iEnd = i + materials.Count; i < iEnd; ++i) {
					if (EntityHighlight.ApplyHighlight(materials.Array[i])) {
						mask |= 1 << i;
					}
				}
				_highlightMaterials = mask;
			}

			public void AttachToEntity(CEntityScript entity) {
				_entity = entity;
				entity.AddToken(this);
				SaveHighlightedMaterialsMask();
			}

			ArraySegment<Material> GetMaterials () {
				if (_allocatedMaterials) {
					return _entity.TemporaryExclusiveMaterials;
				}

				if (_entity.ExclusiveMaterials != null) {
					return new ArraySegment<Material>(_entity.ExclusiveMaterials);
				}

				_allocatedMaterials = true;
				return _entity.AllocateTemporaryExclusiveMaterials();
			}
	
			public void SetBrightness(float brightness) {
				var materials = GetMaterials();
				for (int i = materials.Offset, iEnd = i + materials.Count; i < iEnd; ++i) {
					if ((_highlightMaterials & (1 << i)) != 0) {
						materials.Array[i].SetFloat(_brightnessParameterId, brightness);
					}
				}
			}

			/// <summary>
			/// Stops the coroutine only while _thisCoro is set; MoveNext clears it first so a
			/// finishing fade does not stop itself.
			/// </summary>
			public static void ReturnToCache(ScriptToken token) {
				if (token._allocatedMaterials) {
					token._entity.ReleaseTemporaryExclusiveMaterials();
				}
				if (token._thisCoro != null) {
					token._entity.StopCoroutine(token._thisCoro);
				}
				token._entity = null;
				token._thisCoro = null;
				token._allocatedMaterials = false;
				token._highlightMaterials = 0;
				token._currentHighlight = 0f;
				token._isPaused = false;
				token._onDone = default(Callback);
				_cache.Enqueue(token);
			}


			#region token implementation

			/// <summary>
			/// On detach the callback runs and brightness returns to 0 before the token is pooled.
			/// </summary>
			public override void OnEntityDetached(CEntityScript script) {
				_onDone.Invoke();
				SetBrightness(0f);
				ReturnToCache(this);
			}

			#endregion


			#region IEnumerator implementation

			bool IEnumerator.MoveNext() {
				// While paused the coroutine stays alive without advancing.
				if (_isPaused) {
					return true;
				}

				_currentHighlight += _unitsPerSecond * Time.unscaledDeltaTime;
				// Done when the value passes the target in its direction of travel, or when the
				// rate is zero because start and target were equal.
				if (Mathf.Sign(_unitsPerSecond) * (_currentHighlight - _targetHighlight) > 0f || _unitsPerSecond == 0f) {
					_thisCoro = null;

					// finish fade
					_currentHighlight = _targetHighlight;
					SetBrightness(_targetHighlight);

					// Copied before ReturnToCache, which resets _onDone.
					var onDone = _onDone;

					// detach and cache token
					if (_disposeWhenDone) {
						_entity.RemoveToken(this);
						ReturnToCache(this);
					}

					onDone.Invoke();
					return false;
				}

				SetBrightness(_currentHighlight);
				return true;
			}

			object IEnumerator.Current {
				get { return null; }
			}

			void IEnumerator.Reset() {
				throw new System.NotSupportedException();
			}

			#endregion
		}

		/// <summary>
		/// Materials whose name contains IgnoreHighlight or Transpare, or whose shader name
		/// contains Emissive, are never brightened.
		/// </summary>
		static bool ApplyHighlight(Material material) {
			return !material.name.Contains("IgnoreHighlight") &&
				 !material.name.Contains("Transpare") && !material.shader.name.Contains("Emissive");
		}

		static int _brightnessParameterId;
		[OrderedRuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		static void Initialize() {
			_brightnessParameterId = Shader.PropertyToID("_IBLBrightness");
		}
	}
}
