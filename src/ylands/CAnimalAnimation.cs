/*
 * Drives an animal's Unity Animator. Init starts a coroutine that waits for the Animator to
 * initialise, rebinds it, subscribes to the animal's target-speed event and finds the optional
 * flying body part, then enables the component and, on the master, tells the animal its animator
 * is ready. Gameplay code sets animator bools, floats and triggers through the Play methods, and
 * registers callbacks per name that OnAnimationEnd and OnSpecialEvent dispatch. The static
 * UpdateEnabled, called from the animal manager's simulation step, eases each enabled instance's
 * speed toward its target and writes it to the Animator. It also plays step sounds on ground
 * contact and keeps the flying part's active state in line with the Fly bool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
public class CAnimalAnimation : InstanceTranckedMonobehavior<CAnimalAnimation>
{
	#region Keys
	/// <summary>
	/// Names of Animator parameters passed to SetBool and SetTrigger; they must match parameters
	/// defined in the animator controller.
	/// </summary>
	public static class AnimationKey
	{
		public const string EATING = "Eat";
		public const string ATTACK1 = "Attack1";
		public const string ATTACK2 = "Attack2";
		public const string ATTACK3 = "Attack3";
		public const string INTIMIDATE = "Intimidate";
		public const string DEATH = "Death";
		
		public const string AWARE = "Aware";
		public const string SLEEP = "Sleep";
		public const string SPEED = "Speed";
		public const string IDLE = "Idle";
		public const string DIG = "Dig";
		public const string FLY = "Fly";
		
		public const string LEFT = "Left";
		public const string RIGHT = "Right";

		public static string WALK = "Walk";
		public static string TROT = "Trot";
		public static string GALLOP = "Gallop";
		public static string FEED_HORSE = "Feed";
		public static string SWIM = "Swim";
		public static string MOUNT = "Mount";
		public static string BRAKE = "Brake";
		public static string CALL_REACT = "CallReact";
	}
	#endregion
	
	public Animator m_Animator { get; private set; }

	/// <summary>
	/// Callbacks keyed by animation or event name; several subscribers for one name are combined
	/// into a single multicast delegate.
	/// </summary>
	private Dictionary<string, AnimationEventFire> m_AnimationEndListeners;
	private Dictionary<string, AnimationEventFire> m_AnimationSpecialEventListeners;

	public delegate void AnimationEventFire(string eventName);

	private CAnimalSounds m_Sound;
	private Animal m_Animal;

	/// <summary>
	/// Keeps the component disabled until InitDelayed has an Animator, so UpdateEnabled, which
	/// walks enabled instances, cannot reach it early; once the Animator is set, calling Init again
	/// does nothing.
	/// </summary>
	public void Init()
	{
		// Disable updates until we have inited the animator
		if (this.m_Animator == null)
			enabled = false; //DISABLE FOR GAMEPLAY OPTIMIZATION

		if (this.m_Animator == null)
		{
			StartCoroutine(InitDelayed());
		}
	}


	/// <summary>
	/// Starts disabled and creates the listener maps here, so the Attach methods work before Init
	/// has run.
	/// </summary>
	void Awake()
	{
		enabled = false;
		
		m_AnimationEndListeners         = new Dictionary<string, AnimationEventFire>();
		m_AnimationSpecialEventListeners = new Dictionary<string, AnimationEventFire>();
		m_Sound = GetComponent<CAnimalSounds>();
	}

	IEnumerator InitDelayed()
	{
		this.m_Animator = GetComponent<Animator>();
		// Waits one frame at a time until the Animator reports it is initialised, then rebinds it.
		while (!m_Animator.isInitialized)
			yield return null;
		
		this.m_Animator.Rebind();
		
		if (this.m_Animator == null)
		{
			Debug.Log("m_Animator null at " + gameObject);
		}

	    CAnimalScript animalscript = GetComponent<CAnimalScript>();
        m_Animal = animalscript != null ? animalscript.Animal : null;
		// Speed requests from the animal arrive through OnTargetSpeedChanged; OnDestroy removes
		// this subscription.
		m_Animal.OnTargetSpeedChanged += this.OnTargetSpeedChanged;
		m_CurrentSpeed = m_CurrentTargetSpeed = 0;
		// The flying part is looked up only when the prototype can fly and names a body part;
		// otherwise m_flyingPart stays null and UpdateEnabled skips the fly sync.
		if (m_Animal.Prototype.CanFly && m_Animal.Prototype.FlyingBodyPartName.Length > 0)
		{
			this.m_flyingPart = transform.FindChildRecursive(m_Animal.Prototype.FlyingBodyPartName).gameObject;
		}

		enabled = true;

		// Only the master notifies the animal that its animator is ready.
		if (g.IsMaster)
		{
			m_Animal.OnAnimatorInited ();
		}
    }

	private void OnBrakeEnd()
	{
		Debug.LogError("i don't think this is hooked to anything");
	}

	void OnDestroy()
	{
		if (m_Animal != null)
			m_Animal.OnTargetSpeedChanged -= this.OnTargetSpeedChanged;
    }

	public void AttachAnimationEndListener(string eventName, AnimationEventFire cbFunction)
	{
		AnimationEventFire delFunction;
		// Adds to an existing delegate for the same name instead of replacing it, so earlier
		// listeners keep firing.
		if (m_AnimationEndListeners.TryGetValue(eventName, out delFunction))
		{
			m_AnimationEndListeners[eventName] += cbFunction;
		}
		else
		{
			m_AnimationEndListeners[eventName] = cbFunction;
		}
	}

	/// <summary>
	/// Removing the last callback leaves a null delegate under the key; OnAnimationEnd deletes such
	/// an entry the next time that name fires.
	/// </summary>
	public void DetachAnimationEndListener(string eventName, AnimationEventFire cbFunction)
	{
		if (m_AnimationEndListeners.ContainsKey(eventName))
		{
			m_AnimationEndListeners[eventName] -= cbFunction;
		}	
	}


	public void AttachSpecialEventListener(string eventName, AnimationEventFire cbFunction)
	{
		AnimationEventFire delFunction;
		if (m_AnimationSpecialEventListeners.TryGetValue(eventName, out delFunction))
		{
			m_AnimationSpecialEventListeners[eventName] += cbFunction;
		}
		else
		{
			m_AnimationSpecialEventListeners[eventName] = cbFunction;
		}
	}


	/// <summary>
	/// Unlike the end-listener detach, this deletes the key as soon as its last callback is
	/// removed.
	/// </summary>
	public void DetachSpecialEventListener(string eventName, AnimationEventFire cbFunction)
	{
		AnimationEventFire delFunction;
		if (m_AnimationSpecialEventListeners.TryGetValue(eventName, out delFunction))
		{
			delFunction -= cbFunction;
			if (delFunction == null)
			{
				m_AnimationSpecialEventListeners.Remove(eventName);
			}
			else
			{
				m_AnimationSpecialEventListeners[eventName] = delFunction;
			}
		}
		else
		{
			return;
		}
	}


	void Start ()
	{
	}

	#region Animation parameters management
		
		// Speed is special in that it's managed externally or internally
		// Hence, accessors of it are here
		public float CurrentSpeed
		{
			get { return m_CurrentSpeed; }
			set { m_CurrentSpeed = value; }
		}
		public void SetCurrentSpeedInAnimator()
		{
			AnimatorExts.SetFloat(m_Animator, AnimatorNameHash.Speed, m_CurrentSpeed);
		}
	#endregion
	
	#region Animation logic
		/// <summary>
		/// Maps a requested speed to one of three animator targets: below 0.01 gives 0, below
		/// IdleSpeedRatio + 0.1 gives 0.15, anything higher gives 1. With IdleSpeedRatio 0.3, a
		/// request of 0.35 targets 0.15 and 0.5 targets 1.
		/// </summary>
		private void OnTargetSpeedChanged(float speed)
		{
			// if speed is approximately 0
			if (speed < 0.01f)
			{
				m_CurrentTargetSpeed = 0;
			} else if (speed < m_Animal.IdleSpeedRatio + 0.1f)
			{
				// FIXME HACK Because of a bug, If zombies have 0 speed they will start walking 
				// 		 I think it is caused by something in the animator
				if(m_CurrentSpeed < 0.14f)
				{
					// A current speed still near zero jumps straight to 0.15 and is written at
					// once instead of easing up from 0.
					m_CurrentSpeed = 0.15f;
					SetCurrentSpeedInAnimator();
				}
				
				m_CurrentTargetSpeed = 0.15f;
			}
			else
			{
				if(m_CurrentSpeed < 0.14f)
				{
					m_CurrentSpeed = 0.15f;
					SetCurrentSpeedInAnimator();
				}
				
				m_CurrentTargetSpeed = 1;
			}
		}

		/// <summary>
		/// Plays one step sound per ground contact: GroundTouch must rise above 0.03 while the
		/// reset flag is set, and the flag rearms only after the value drops below 0.03 again.
		/// </summary>
		void CheckGroundTouch()
		{
			float ground = m_Animator.GetFloat("GroundTouch");
			if (ground > 0.03f && m_GroundTouchReset)
			{
				m_Sound.PlayStepSound();

				m_GroundTouchReset = false;
			}
			else if (ground < 0.03f)
			{
				m_GroundTouchReset = true;
			}
		}

		/// <summary>
		/// Runs any callbacks registered for the event name, drops an entry whose delegate has
		/// become null, and always forwards the name to the sound component.
		/// </summary>
		public void OnSpecialEvent(string eventName)
		{
			AnimationEventFire delFunction;
			if (m_AnimationSpecialEventListeners.TryGetValue(eventName, out delFunction))
			{
				if (delFunction == null) // this is just cleanup
				{
					m_AnimationSpecialEventListeners.Remove(eventName);
				}
				else
				{
					delFunction(eventName);
				}
			}
			m_Sound.OnAnimEventSoundPlay(eventName);
		}

		/// <summary>
		/// Same dispatch as OnSpecialEvent but for end listeners, with no sound forwarding.
		/// </summary>
		public void OnAnimationEnd(string animationName)
		{
			AnimationEventFire delFunction;
			if (m_AnimationEndListeners.TryGetValue(animationName, out delFunction))
			{
				if (delFunction == null) // this is just cleanup
				{
					m_AnimationEndListeners.Remove(animationName);
				}
				else
				{
					delFunction(animationName);
				}
			}
		}
	#endregion
		
	#region Animation triggers

	public static class EventKey
	{
		public const string OBJECT_EATEN = "ObjectEaten";
		public const string DIGGING = "Digging";
	}
		
	public void PlayCallReacAnim() 
	{
		m_Animator.SetTrigger(AnimationKey.CALL_REACT);
	}

	public void PlayDiggingAnim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.DIG, enable);
	}

	public void PlayAnim(string name, bool enable)
	{
		m_Animator.SetBool(name, enable);
	}
	
	public void PlayAnimFlying(bool enable)
	{
		m_Animator.SetBool(AnimationKey.FLY, enable);
	}

	void SetActiveFlyingParts(bool enable)
	{
		if (m_flyingPart != null)
			m_flyingPart.SetActive(enable);
    }
	
	public void PlaySleepAnim(bool enable)
	{
        m_Animator.SetBool(AnimationKey.SLEEP, enable);
	}

	public void PlayAwareAnim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.AWARE, enable);
    }

	public void PlayAttack1Anim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.ATTACK1, enable);
	}

	public void PlayAttack2Anim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.ATTACK2, enable);
    }

	public void PlayAttack3Anim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.ATTACK3, enable);
	}

	public void PlayIntimidateAnim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.INTIMIDATE, enable);
	}

	public void PlayIdleAnim(float idleVal)
	{
		AnimatorExts.SetFloat(m_Animator, AnimatorNameHash.Idle, idleVal);
	}

    /// <summary>
    /// Picks idle variant 0 or 1 with equal odds; a non-zero delay applies the value later through
    /// a coroutine.
    /// </summary>
    public void PlayRandomIdleAnim(float delay = 0)
    {
	    float animIdleVal = 0;
		if(Random.value > 0.5)
			animIdleVal = 1;

	    if (delay == 0)
	    {
		    AnimatorExts.SetFloat(m_Animator, AnimatorNameHash.Idle, animIdleVal);
	    }
	    else
	    {
		    StartCoroutine(this.PlayIdleAnimWithDelay(animIdleVal, delay));
	    }
	}

	private IEnumerator PlayIdleAnimWithDelay(float idleVal, float delay)
	{
		yield return YieldersUtil.WaitForSeconds(delay);
		AnimatorExts.SetFloat(m_Animator, AnimatorNameHash.Idle, idleVal);
	}
		
	public void PlayEatingAnim(bool enable)
	{
		m_Animator.SetBool(AnimationKey.EATING, enable);
	}

	void FeedAnimEnd()
	{
		m_Animal.OnAnimationEvent.Invoke( m_Animal, "FeedAnimEnd");
	}

	public void PlayDeathAnim()
	{
			// Reset speed, otherwise the animator might want to play other animation once death ends
			// It will snap back to dig because dig was set to false but speed is still > 0 and it seems
			// animator has state progression dependent on parameters as opposed to waiting for animation
			// to finish. Testd by adding wait animation after death and commenting the next line
		m_CurrentTargetSpeed = 0;
		AnimatorExts.SetFloat(m_Animator, AnimatorNameHash.Speed, 0);
		
		m_Animator.SetTrigger(AnimationKey.DEATH);
	}
	#endregion

	internal void EnableInertiaBrake()
	{
	}
	
	/// <summary>
	/// Static per-frame pass over the enabled instances; an instance whose Animator is not yet
	/// initialised is skipped for that frame.
	/// </summary>
	public static void UpdateEnabled()
	{
		for (int i = 0; i < _enabledInstances.Count; i++)
		{
			CAnimalAnimation anim = _enabledInstances[i];
			// Skips only this instance while its animator is uninitialised.
			if (!anim.m_Animator.isInitialized)
			{
				continue;
			}

			anim.CheckGroundTouch();
		
			// Interpolate speed towards target speed if we are still running
		
			// for externally controlled animals, we just trigger animation
			if (!anim.m_Animal.ExternallyControlled && anim.m_CurrentSpeed != anim.m_CurrentTargetSpeed)
			{
			        // Interpolate speed to target speed at N units/s
				float diffVector = anim.m_CurrentTargetSpeed - anim.m_CurrentSpeed;
				// Closes ten times the remaining gap per second: going from 0 toward 1 at a
				// deltaTime of 0.02 moves the speed to 0.2 in the first frame, 0.36 in the next.
				anim.m_CurrentSpeed += diffVector*Time.deltaTime*10;

				// Set speed hard if too small
				if (diffVector >= 0 && anim.m_CurrentSpeed > anim.m_CurrentTargetSpeed || diffVector < 0 && anim.m_CurrentSpeed < anim.m_CurrentTargetSpeed)
				{

					// When deltaTime exceeds 0.1 the step is larger than the gap and would
					// overshoot, so the speed snaps to the target.
					anim.m_CurrentSpeed = anim.m_CurrentTargetSpeed;
				}

				anim.SetCurrentSpeedInAnimator();
			}

			// Changes the part's active state only when it differs from the animator's Fly bool.
			if (anim.m_flyingPart)
			{
				var shouldFly = anim.m_Animator.GetBool(AnimationKey.FLY);
				// only issue layer change when necessary
				if (shouldFly != anim.m_flyingPart.activeSelf)
				{
					anim.m_flyingPart.SetActive(shouldFly);
				}
			}
		}
	}
	/// <summary>
	/// Reports the mishap end to the animal, then resets the dodge direction parameter to 0.
	/// </summary>
	private void OnMishapEnd ()
	{
		m_Animal.OnAnimationEvent.Invoke ((Unit)m_Animal, "OnMishapEnd");
		
		 AnimatorExts.SetFloat (m_Animator, AnimatorNameHash.DodgeDir, 0.0f);
	}

	/// <summary>
	/// Reports the call-reaction end to the animal and marks the reaction as finished on it.
	/// </summary>
	private void OnCallReactEnd ()
	{
		m_Animal.OnAnimationEvent.Invoke ((Unit)m_Animal, "OnCallReactEnd");
		m_Animal.HasCallReactionEnded = true;
	}

    /// <summary>
    /// The target is set by OnTargetSpeedChanged and PlayDeathAnim; the current value is eased
    /// toward it in UpdateEnabled and written to the animator's Speed parameter.
    /// </summary>
    private float m_CurrentTargetSpeed = 0.0f;
	private float m_CurrentSpeed = 0.0f;

	private GameObject m_flyingPart = null;
	/// <summary>
	/// Rearm flag for CheckGroundTouch, so one contact yields one step sound.
	/// </summary>
	private bool m_GroundTouchReset = true;

	/// <summary>
	/// Plays a step sound directly, bypassing CheckGroundTouch's threshold; without a sound
	/// component it does nothing.
	/// </summary>
	public void HandleStep()
	{
		if (m_Sound != null) m_Sound.PlayStepSound();
	}
}
}
