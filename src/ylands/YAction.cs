/*
 * Base definition for player actions. It holds editor-set timing, animation and art fields, plus
 * virtual hooks that subclasses override for checks (CanPerform), world changes (ChangeWorldState)
 * and feedback (the FB methods). Start sets each iteration's art kit and duration. OnFinishedFB
 * plays effects and starts the cooldown that IsCooldownActive reports. Name and hint text is
 * looked up in the language manager under ID-based keys, falling back to the raw fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands {
	public abstract class YAction : DataDefinition, ITranslatableDataDefinition {
		public enum TranslatableStringID {
			Name = 0,
			FormatedActionHint = 1,
		}

		protected const int EcSuccess = 0;

		/// <summary>
		/// Shared by all actions; holds each concrete type whose one-time initialization has
		/// already run.
		/// </summary>
		private static readonly HashSet<System.Type> _initialized = new HashSet<System.Type>();

		[global::TimeInTicksEditor(Description = "Extra duration only for first execution, used to sync looping animations")]
		public float WarmUpDuration;
		[global::Editor(Description = "How many seconds must pass before the action can be done again.")]
		public float CooldownDuration;
		[global::Editor(Description = "Does holding action button automatically loop the action?")]
		public bool AutoRepeat;
		public bool AllowTurning;
		public bool AllowMovement;
		public bool InstantFirstTick;
		[global::Editor(Description = "Always finish the fist tick of the action, even if button is no longer held")]
		public bool FinishFirstTick;
		[ReferenceEditor, SerializeAsReference]
		public ArtKitBundle ArtBundle;
		[global::Editor(Description = "Valid keywords \n[active item]\n[focused item]")]
		public string FormatedActionHint;
		[global::Editor(Description = "Mark only actions which are currently used with some entities.")]
		public bool CanBeListenedInEditor;
		[global::Editor(Description = "Will require active item to be charged")]
		public bool RequireCharge;
		public bool CanBeExecutedWhileMounted;

		[global::TimeInTicksEditor(Description = "Base duration in seconds")]
		public float DurationBase = 1f;
		public string AnimationEvent = string.Empty;
		public string AnimationLayer = string.Empty;
		public string AnimationState = string.Empty;
		public bool AlignToFaceTarget = true;
		[global::Editor(Description = "Animation to play on the character")]
		public string AnimationLoop = string.Empty;
		[global::Editor(Description = "Animation to play on the active item")]
		public string ItemAnimationLoop = string.Empty;
		[global::Editor(Description = "Particle system to enable on the active item")]
		public string ItemParticle = string.Empty;

		/// <summary>
		/// Belongs to this definition instance, not to any player.
		/// </summary>
		private PassiveTimer _cooldownTimer = new PassiveTimer();

		protected YAction() {
		}

		public abstract ActionTargetFlags AllowedTargets {
			get;
		}

		/// <summary>
		/// True for a zero or negative base duration, or for an instant action.
		/// </summary>
		public bool ExecuteOnClick {
			get {
				return DurationBase <= 0f || IsInstant;
			}
		}

		public bool IsInstant {
			get {
				return InstantFirstTick && !AutoRepeat;
			}
		}

		public bool IsCooldownActive {
			get {
				// False both before the first start and after expiry.
				return _cooldownTimer.IsRunning() && !_cooldownTimer.HasExpired();
			}
		}

		public virtual bool ShouldOfferAsAction(Player player, ActionTarget target) {
			return player.CanStartAction(this);
		}

		public virtual int CanPerform(Player player, ActionTarget target) {
			return EcSuccess;
		}

		public virtual void PredictWorldChange(ActionExecution execution, bool isFirstExecution) {
		}

		public virtual void OnResult_Local(int errorCode, Player player, ActionTarget target) {
		}

		public virtual void Start(ActionExecution ai) {
			// Art depends on the target kind: an entity target, a precise terrain point (using the
			// terrain art category there), or otherwise the player entity itself.
			if (ai.Target.IsEntity) {
				ai.Art = ArtBundle.Get(ai.Player.ActiveItem, ai.Target.Entity);
			} else if (ai.Target.IsPrecise) {
				ai.Art = ArtBundle.Get(ai.Player.ActiveItem.Prototype.ArtCategory, TerrainUtil.GetArtCategoryAt(g.World.Engine, ai.Target.PrecisePosition));
			} else {
				ai.Art = ArtBundle.Get(ai.Player.ActiveItem, (Entity)ai.Player);
			}

			// Example: DurationBase 1 and WarmUpDuration 0.5 give 1.5 seconds on iteration 0 and 1
			// second after that. With InstantFirstTick, iteration 0 takes 0 seconds and skips the
			// warm-up. Negative sums clamp to 0.
			if (ai.CurrentIteration == 0 && ai.Action.Prototype.InstantFirstTick) {
				ai.Duration = 0f;
				return;
			}

			ai.Duration = DurationBase;
			if (ai.CurrentIteration == 0) {
				ai.Duration += WarmUpDuration;
			}
			ai.Duration = Mathf.Max(ai.Duration, 0f);
		}

		public virtual void OnStartFB(ActionExecution ai) {
			ToggleAnimation(ai, true);
			EffectUtility.SoundLocal(ai.Player.Position, ai.Art.AudioStart, -1, ai.Player, 0.25f);
		}

		public virtual void OnInterruptFB(ActionExecution ai) {
			ToggleAnimation(ai, false);
		}

		public void ToggleAnimation(ActionExecution ai, bool on) {
			// Proxies skip the character animation unless the action is instant. Instant actions
			// first update the animator with zero delta, then toggle.
			if (!ai.Player.IsProxy || IsInstant) {
				if (IsInstant) {
					ai.Player.Script.Animations.Animator.Update(0f);
				}
				ai.Player.ToggleAnimation(AnimationLoop, on);
			}
			ai.Player.ToggleActiveItemAnimation(ItemAnimationLoop, on);
			ai.Player.ToggleActiveItemParticleSystem(ItemParticle, on);
		}

		public virtual void OnFinishedFB(ActionExecution ai) {
			// Interrupted executions stop here, so they get no effects and no cooldown.
			if (ai.Interrupted) {
				return;
			}

			if (!ai.AnimationBased) {
				ToggleAnimation(ai, false);
			}
			EffectUtility.ParticlesLocal(ai.Player.Position, ai.Art.ParticlesEffectPoint, null, 1f);
			EffectUtility.SoundLocal(ai.Player.Position, ai.Art.AudioEffectPoint, -1, ai.Player, 0.25f);
			if (CooldownDuration > 0f) {
				_cooldownTimer.Start(CooldownDuration);
			}
		}

		public virtual void OnFailFB(Player player, ActionTarget target) {
		}

		public virtual void ChangeWorldState(ActionExecution ai) {
		}

		public override void OnBeginPlay() {
			// HashSet.Add returns false for a type already present, so OneTimePerTypeInitialize
			// runs once per type no matter how many definitions of that type exist.
			if (_initialized.Add(GetType())) {
				OneTimePerTypeInitialize();
			}
		}

		protected virtual void OneTimePerTypeInitialize() {
		}

		public sealed override DataDefinitionType Type {
			get {
				return DataDefinitionType.ACTION;
			}
		}

		protected static persistence.XmlCodec GetCustomXmlCodec(global::SerializationBindingAttribute pa) {
			if (pa is SerializeAsReferenceAttribute) {
				return DataDefinition.MakeReferenceXmlCodec(DataDefinitionType.ACTION);
			}
			// Any binding other than SerializeAsReference throws.
			throw new System.Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
		}

		public override string GetNameTr() {
			bool found;
			string translated = g.LangManager.GetActionTr(GetTranslatableID((int)TranslatableStringID.Name), out found);
			return found ? translated : Name;
		}

		public string FormatedActionHintTr {
			get {
				bool found;
				string translated = g.LangManager.GetActionTr(GetTranslatableID((int)TranslatableStringID.FormatedActionHint), out found);
				return found ? translated : FormatedActionHint;
			}
		}

		public int GetTranslatableStringCount() {
			return 2;
		}

		public string GetTranslatableString(int stringID) {
			// An empty hint makes both string IDs return Name.
			if (string.IsNullOrEmpty(FormatedActionHint)) {
				Debug.LogWarning("Action " + Name + " hint is null. Using name instead.");
				return Name;
			}
			if (stringID == (int)TranslatableStringID.FormatedActionHint) {
				return FormatedActionHint;
			}
			return Name;
		}

		/// <summary>
		/// Keys take the form "YAction=&lt;ID&gt;.Name" or "YAction=&lt;ID&gt;.FormatedActionHint".
		/// Any string ID other than the hint maps to Name.
		/// </summary>
		public string GetTranslatableID(int stringID) {
			if (stringID == (int)TranslatableStringID.FormatedActionHint) {
				return "YAction=" + ID + ".FormatedActionHint";
			}
			return "YAction=" + ID + ".Name";
		}

		public virtual Entity GetSpecialEntity(Entity interactedEntity) {
			return null;
		}
	}
}
