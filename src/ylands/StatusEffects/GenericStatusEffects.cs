/*
 * Concrete status effects. Each prototype's CreateInstance returns its own Instance with the
 * prototype's Duration copied into the countdown. The attribute effects add each Mod in OnApply,
 * subtract it in OnRemove, and reapply it after loading. The visual effects retry on every
 * Simulate tick until the target's game object exists, and undo their change in OnRemove.
 */
using System;
using System.Collections;
using UnityEngine;
using ylands.persistence;

namespace ylands.StatusEffects
{
	public class ApplyAttributeMod : StatusEffect
	{
		public ApplyAttributeMod.Entry[] ModdedAtributes;

		public float Duration = 20f;

		public override StatusEffectInstance CreateInstance()
		{
			return new ApplyAttributeMod.Instance
			{
				_prototype = this,
				RemainingDuration = this.Duration
			};
		}

		[DataVersion(0)]
		public struct Entry
		{
			public PlayerAttribute Attribute;

			public float Mod;
		}

		public sealed class Instance : SimpleDurationBasedStatusEffect<ApplyAttributeMod>
		{
			public override void OnApply()
			{
				// Each entry adds its Mod to a transient attribute. OnRemove subtracts the same
				// values, so +5 on apply is matched by -5 on removal.
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					this.Target._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, this._prototype.ModdedAtributes[i].Mod);
				}
			}

			/// <summary>
			/// Only the remaining duration is saved, so the attribute changes are made again after
			/// loading.
			/// </summary>
			public override void PostDeserializeSetup()
			{
				this.OnApply();
			}

			public override void OnRemove()
			{
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					this.Target._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, -this._prototype.ModdedAtributes[i].Mod);
				}
			}
		}
	}
	public class ApplyPlayerAttributeMod : StatusEffect
	{
		public ApplyPlayerAttributeMod.Entry[] ModdedAtributes;

		public float Duration = 20f;

		public override StatusEffectInstance CreateInstance()
		{
			return new ApplyPlayerAttributeMod.Instance
			{
				_prototype = this,
				RemainingDuration = this.Duration
			};
		}

		[DataVersion(0)]
		public struct Entry
		{
			public PlayerAttribute Attribute;

			public float Mod;
		}

		public sealed class Instance : SimpleDurationBasedStatusEffect<ApplyPlayerAttributeMod>
		{
			public override void OnApply()
			{
				Player target = this.Target;
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					target._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, this._prototype.ModdedAtributes[i].Mod);
				}
			}

			public override void PostDeserializeSetup()
			{
				this.OnApply();
			}

			public override void OnRemove()
			{
				Player target = this.Target;
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					target._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, -this._prototype.ModdedAtributes[i].Mod);
				}
			}
		}
	}
	public class ApplyUnitAttributeMod : StatusEffect
	{
		public ApplyUnitAttributeMod.Entry[] ModdedAtributes;

		public float Duration = 20f;

		public override StatusEffectInstance CreateInstance()
		{
			return new ApplyUnitAttributeMod.Instance
			{
				_prototype = this,
				RemainingDuration = this.Duration
			};
		}

		[DataVersion(0)]
		public struct Entry
		{
			public UnitAttribute Attribute;

			public float Mod;
		}

		public sealed class Instance : SimpleDurationBasedStatusEffect<ApplyUnitAttributeMod>
		{
			public override void OnApply()
			{
				// The same add-then-subtract pairing as ApplyAttributeMod, but for unit
				// attributes, with Target cast to Unit.
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					((Unit)this.Target)._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, this._prototype.ModdedAtributes[i].Mod);
				}
			}

			public override void PostDeserializeSetup()
			{
				this.OnApply();
			}

			public override void OnRemove()
			{
				for (int i = 0; i < this._prototype.ModdedAtributes.Length; i++)
				{
					((Unit)this.Target)._ModTransientAttribute(this._prototype.ModdedAtributes[i].Attribute, -this._prototype.ModdedAtributes[i].Mod);
				}
			}
		}
	}
	public class ApplyVisualScale : StatusEffect
	{
		public float Duration = 20f;

		public HumanBodyBones BodyPart;

		public float Scale = 1f;

		public override StatusEffectInstance CreateInstance()
		{
			return new ApplyVisualScale.Instance
			{
				_prototype = this,
				RemainingDuration = this.Duration
			};
		}

		public class Instance : SimpleDurationBasedStatusEffect<ApplyVisualScale>
		{
			public override void OnApply()
			{
				this.ApplyScale();
			}

			/// <summary>
			/// The scale is applied on every tick until it succeeds, because the target's game
			/// object may not exist yet when the effect is applied.
			/// </summary>
			public override bool Simulate(float realDt)
			{
				this.ApplyScale();
				return base.Simulate(realDt);
			}

			private void ApplyScale()
			{
				// The bone is searched once: from the "Hips" child, recursively, by the name of
				// the HumanBodyBones value. The scaler it finds is cached and stops further
				// searches.
				if (this._scaler == null && this.Target.GO)
				{
					Transform bone = this.Target.GO.transform.Find("Hips").FindChildRecursive(EnumInfo<HumanBodyBones>.Names[(int)this._prototype.BodyPart]);
					if (bone)
					{
						this._scaler = bone.gameObject.AddMissingComponent<ApplyVisualScale.Scaler>();
						this._scaler.ScaleTo(this._prototype.Scale);
					}
				}
			}

			public override void OnRemove()
			{
				if (this._scaler)
				{
					// Scales back to 1 rather than to the bone's scale before the effect.
					this._scaler.ScaleTo(1f);
				}
			}

			private ApplyVisualScale.Scaler _scaler;
		}

		private class Scaler : MonoBehaviour
		{
			public void ScaleTo(float value)
			{
				// Stopping earlier coroutines means a new target scale takes over from any tween
				// still running.
				base.StopAllCoroutines();
				base.StartCoroutine(this.Scale(value));
			}

			private IEnumerator Scale(float to)
			{
				Vector3 target = new Vector3(to, to, to);
				Vector3 delta = target - base.transform.localScale;
				// The tween moves linearly over 0.5 s of unscaled time. From 1 to 2, the distance
				// is √3 ≈ 1.73, so the speed is ≈ 3.46 per second. After the loop, the scale is
				// set exactly to the target to remove frame-step error.
				float scaleSpeed = delta.magnitude / SCALE_PERIOD;
				delta.Normalize();
				float start = Time.realtimeSinceStartup;
				while (start + SCALE_PERIOD > Time.realtimeSinceStartup)
				{
					base.transform.localScale += delta * scaleSpeed * Time.unscaledDeltaTime;
					yield return null;
				}
				base.transform.localScale = target;
				yield break;
			}

			private const float SCALE_PERIOD = 0.5f;
		}
	}
	public class RandomizeCharacterVisuals : StatusEffect
	{
		public float Duration = 20f;

		public override StatusEffectInstance CreateInstance()
		{
			return new RandomizeCharacterVisuals.Instance
			{
				_prototype = this,
				RemainingDuration = this.Duration
			};
		}

		public class Instance : SimpleDurationBasedStatusEffect<RandomizeCharacterVisuals>
		{
			public override void InitializeNew(Entity source)
			{
				// Runs only where the effect is first created. It flips body type between 0 and 1,
				// then picks a head valid for that type, hair valid for that head, skin 0–2 and
				// hair colour 0–15, since the upper bound of the int Random.Range is excluded.
				this.NewBody.BodyType = 1 - this.Target.BodyDescriptor.BodyType;
				BodyPartVariants bodyPartVariants = BodyPartVariants.Instances[this.NewBody.BodyType];
				this.NewBody.HeadType = UnityEngine.Random.Range(0, bodyPartVariants.HeadVariants.Count);
				this.NewBody.HairType = UnityEngine.Random.Range(0, bodyPartVariants.HeadVariants[this.NewBody.HeadType].HairVariants.Count);
				this.NewBody.SkinColor = (ETextureColorsSkins)UnityEngine.Random.Range(0, 3);
				this.NewBody.HairColor = (ETextureColors)UnityEngine.Random.Range(0, 16);
			}

			public override void OnApply()
			{
				this.ApplyEffect();
			}

			public override bool Simulate(float realDt)
			{
				this.ApplyEffect();
				return base.Simulate(realDt);
			}

			private void ApplyEffect()
			{
				// The new body is applied once the game object exists, and the visuals are cached
				// so later ticks skip this.
				if (this._visuals == null && this.Target.GO)
				{
					this._visuals = this.Target.Script.Visuals;
					this._visuals.SetBody(this.NewBody);
				}
			}

			public override void OnRemove()
			{
				if (this._visuals)
				{
					// Restores the target's own stored body descriptor.
					this._visuals.SetBody(this.Target.BodyDescriptor);
				}
			}

			protected override void DeserializeFromBinary(BinaryDeserializer d, ObjectReadContext context)
			{
				// The base duration is read first, then the chosen body, mirroring
				// SerializeToBinary, so clients show the same randomized look.
				base.DeserializeFromBinary(d, context);
				this.NewBody = CharacterBodyDescriptor.Read(d, context.FormatVersion);
			}

			protected override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
			{
				base.SerializeToBinary(s, context);
				this.NewBody.Write(s);
			}

			public CharacterBodyDescriptor NewBody;

			private CActorModelVisuals _visuals;
		}
	}
}
