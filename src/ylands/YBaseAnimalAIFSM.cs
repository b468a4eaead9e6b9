/*
 * Builds the behaviour state machine for one animal. The constructor creates its transitions as
 * conditions, timers or event hooks over the animal's live data, attaches them to state objects,
 * and registers the states with the base machine. The animal's prototype behaviour data decides
 * which optional states exist, such as digging, sleep, hunting and intimidation. The fire and
 * sound transitions store a flee target in the transition's Payload, and the base Update hands
 * that Payload to the next state. A temporary state dictionary exists only while the
 * neighbour-influence transitions are wired; those transitions let a sleeping, idle or aware
 * animal follow same-species neighbours into alarm states. The machine starts in Idle.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands;

namespace ylands
{
	/// <summary>
	/// Behaviour is fixed at construction. Afterwards, the code of this class that runs is the
	/// transition lambdas and IsNeighbourInState, reached through the transitions that the base
	/// class polls or that the animal's events invoke.
	/// </summary>
	public class YBaseAnimalAIFSM : YFSM
	{
		/// <summary>
		/// Maps state IDs to state objects only while the constructor runs, so
		/// AddNeighbourInfluenceTransition can find the state to attach to. The constructor clears
		/// it and sets it to null before it ends, so that method is only usable before that point.
		/// </summary>
		Dictionary<YFSM.States, YFSMState> _localStateDictionary;
		/// <summary>
		/// Start of this animal's sleep window. It is the prototype's start time with a per-animal
		/// offset added to hourOffset in the constructor, and both sleep transitions read it.
		/// </summary>
		public YSunRelativeTime startingSleep { get; private set; }
		/// <summary>
		/// End of the sleep window, offset the same way. Sleep→Idle tests the range from this value
		/// back to startingSleep.
		/// </summary>
		public YSunRelativeTime endingSleep { get; private set; }

        /// <summary>
        /// The prototype and behaviour data are read once here. Most conditions, however, read the
        /// animal's live fields (distances, Stuck, Hunger, Aggressivity) each time they are
        /// evaluated.
        /// </summary>
        public YBaseAnimalAIFSM (Animal animal) : base (animal)
		{
            AnimalPrototype proto = animal.Prototype;
            AnimalBehaviourData behaviour = proto.Behaviour;

            // Transition: FuriousAttack while stucked
            YFSMTransition cTransitionStuckAndThreatenedAttack = new YFSMTimedTransition("transitionStuckAndThreatenedAttack",
                                                                                         ()=>animal.Stuck && animal.PlayerMoveDistance < 3, States.FuriousAttack, YFSMTimedTransition.Mode.Continuous, 0.1f, this);
            // The three stuck transitions share the Stuck test but differ in player distance and
            // timer. The flee state turns to FuriousAttack after 0.1 when the player is under 3.
            // Attack states go home after 5 when the player is over 1, and the return state goes
            // Idle after 3 under the same condition.
            YFSMTransition cTransitionStuckReturnSpawn = new YFSMTimedTransition("transitionStuckReturnToSpawnPoint",
                                                                                 ()=>animal.Stuck && animal.PlayerMoveDistance > 1, States.ReturnToSpawnPoint, YFSMTimedTransition.Mode.Continuous, 5, this);
            YFSMTransition cTransitionStuckIdle = new YFSMTimedTransition("transitionStuckIdle",
                                                                                 ()=>animal.Stuck && animal.PlayerMoveDistance > 1, States.Idle, YFSMTimedTransition.Mode.Continuous, 3, this);

            // Transition: Idle->Aware
            YFSMTransition cTransitionIdleAware = new YFSMConditionalTransition("transitionMeetingPlayerCloseContact",
				                                                                () => animal.PlayerMoveDistance < behaviour.MeetingHumanCloseContact.distanceAwake, this);
			// This transition has no fixed target. Each configured (state, percentage) pair from
			// the close-contact data becomes a possible destination, so the state that follows
			// when the player comes within the close-contact distanceAwake is data-driven.
			foreach (StatePercentage st in behaviour.MeetingHumanCloseContact.transitions)
				cTransitionIdleAware.AddToState(st.state, st.percentage);

            // Transition: Aware->Attack
            YFSMTransition cTransitionAwareAttack = new YFSMTimedTransition("transitionMeetingPlayerFarContactTooLong",
                                                                         () => true,
                                                                         YFSMTimedTransition.Mode.Instant,
                                                                         3,
                                                                         this);
            // Reuses the close-contact destinations. Its condition is always true, so only its
            // Instant timer with value 3 decides when an Aware animal moves on to one of them.
            foreach (StatePercentage st in behaviour.MeetingHumanCloseContact.transitions)
                cTransitionAwareAttack.AddToState(st.state, st.percentage);

            // Transition: Aware->Idle
            YFSMTransition cTransitionAwareIdleApproaching = new YFSMConditionalTransition("transitionIdleAware",
                                                                                           () => animal.PlayerMoveDistance < behaviour.MeetingHumanFarContact.distanceAwake - 1 &&
                                                                                                    animal.PlayerDistanceDeltaLastFrame < -0.001f,
                                                                                           States.Aware, this);
			// Together with the approaching transition above, this forms a band. Aware is entered
			// only when the player is within far distanceAwake minus 1 and came closer since the
			// last frame (delta below -0.001). Aware is left for Idle only beyond distanceAwake,
			// so a player inside the 1-wide gap does not flip the state back and forth. Example:
			// with distanceAwake 10, Aware starts under 9 while the player approaches and ends
			// over 10.
			YFSMTransition cTransitionAwareIdle = new YFSMConditionalTransition("transitionAwareIdle", () => animal.PlayerMoveDistance > behaviour.MeetingHumanFarContact.distanceAwake,
                                                                                States.Idle, this);

			// Transition: flee->returnHome
			YFSMTransition cTransitionFleeReturn = new YFSMConditionalTransition("transitionSafeDistance", () => animal.PlayerMoveDistance > behaviour.MeetingHumanFarContact.distanceAwake + 1 &&
                                                                                 (this._currentState as YStateFlee).MinimumFleeDistanceRan(),
                                                                                 States.ReturnToSpawnPoint, this);
            // Transition: landFlee->returnHome
            YFSMTransition cTransitionLandFleeReturn = new YFSMConditionalTransition("transitionSafeDistance", () => animal.PlayerMoveDistance > behaviour.MeetingHumanFarContact.distanceAwake + 1 &&
                                                                                 (this._currentState as YStateFlee).MinimumFleeDistanceRan(),
                                                                                 States.ReturnToSpawnPoint, this);

            // Lets a returning animal become Aware again while the player stays within far
            // distanceAwake minus 1. Unlike the approach transition it does not require the player
            // to be coming closer, only the continuous timer with value 4.
            YFSMTransition cTransitionReturnAware = new YFSMTimedTransition("transitionIdleAware", () => animal.PlayerMoveDistance < behaviour.MeetingHumanFarContact.distanceAwake - 1, States.Aware, YFSMTimedTransition.Mode.Continuous, 4, this);

			// Transition: onFireFlee
			YFSMTransition cTransitionOnFireFlee = null;
			// Assigned null first because the lambda reads this variable to set its Payload, and
			// C# does not allow a local to be used inside its own initializer.
			cTransitionOnFireFlee = new YFSMConditionalTransition("transitionAnythingFleeFromFire",
																  () =>
																  {
                                                                      // Both must hold: the prototype fears fire and the
                                                                      // animal stands near an open fire.
                                                                      if (animal.Prototype.Behaviour.Fire.IsAfraidOfFire && animal.IsStandingNearOpenFire())
                                                                      {
                                                                          // Equivalent to: the animal cannot hunt players, or
                                                                          // it can but its aggressivity is below the
                                                                          // threshold. A hunter at or above the threshold does
                                                                          // not flee from fire here.
                                                                          if ( (animal.Prototype.Behaviour.Hunting.CanHuntPlayer && animal.Aggressivity < animal.Prototype.Behaviour.Aggressivity.AggressivityThreshold) ||
                                                                                 !animal.Prototype.Behaviour.Hunting.CanHuntPlayer)
                                                                          {
                                                                              // The Payload is set before returning true. The base
                                                                              // Update passes transition.Payload to the next
                                                                              // state's OnEnterState, so the flee state receives
                                                                              // the fire position to run from.
                                                                              cTransitionOnFireFlee.Payload = new YStateFlee.FleeTransitionPayload(animal.GetNearOpenFirePosition());
                                                                              return true;
                                                                          }
                                                                      }
					                                                    
						                                              	// Not afraid, not near fire, or aggressive enough:
						                                              	// no transition.
						                                              	return false;
                                                                  },
																  States.FleeFromFire, this);

			// Transition: closeToFire
			YFSMTransition cTransitionCloseToFire = new YFSMConditionalTransition("transitionFleeFromFireReturn",
			                                                                      () => !animal.IsStandingNearOpenFire(),
			                                                                      States.ReturnToSpawnPoint, this);

			// Transition: followPlayer
			YFSMTransition cTransitionFollowPlayer = new YFSMConditionalTransition("transitionFollowPlayer",
			                                                                       () => animal.ShouldFollowPlayer, States.FollowingPlayer,
			                                                                       this);

			// Transition: idlePlayer
			YFSMTransition cTransitionStopFollowingPlayer = new YFSMTimedTransition("transitionStopFollowingPlayer",
                                                                                       () =>
                                                                                       {
                                                                                         // A missing followed player counts as a reason to
                                                                                         // stop, and no position is read in that case.
                                                                                         if (animal.PlayerToFollow == null)
                                                                                             return true;

                                                                                       // Squared distance avoids a square root. 20 squared
                                                                                       // is about 4.47 in plain distance, so following
                                                                                       // stops when the animal is closer than that, farther
                                                                                       // than ANIMAL_FOLLOW_DISTANCE_SQR (also squared), or
                                                                                       // stuck.
                                                                                       float sqrDist = (animal.Position - animal.PlayerToFollow.Position).sqrMagnitude;
                                                                                     return
                                                                                         sqrDist < 20f  // Bumping into the player
                                                                                      || sqrDist > Animal.ANIMAL_FOLLOW_DISTANCE_SQR
                                                                                      || animal.Stuck;
                                                                       },
                                                                       States.Idle, YFSMTimedTransition.Mode.Instant, 5, this);

			// Transition: Sleeping
			FastRandom rand = new FastRandom((long)(animal.Uid.Value * 179424691u));
			// Seeds the generator from the animal's Uid so the offsets drawn below belong to this
			// animal. The first value is drawn and discarded before the offsets are taken.
			rand.randomInt();
			startingSleep = behaviour.Idle.startingSleep.Clone();
			// Shifts the start by a value between -0.3 and 0.3 in hourOffset; for example, an
			// hourOffset of 22 with a draw of 0.2 becomes 22.2. The end is shifted the same way by
			// an independent draw.
			startingSleep.hourOffset += rand.Range(-0.3f, 0.3f);
			endingSleep = behaviour.Idle.endingSleep.Clone();
			endingSleep.hourOffset += rand.Range(-0.3f, 0.3f);
			// Moves the vigilance threshold used below. With an offset of -0.05 the animal needs
			// TimeOfVigilance above 0.25 instead of 0.3.
			float vigilanceTimeOffset = rand.Range(-0.1f, 0.1f);
			YFSMTransition cTransitionIdleSleep = new YFSMConditionalTransition("transitionIdleSleep",
			                                                                    () =>
																				{
                                                                                    // Tests the game time against this animal's own
                                                                                    // shifted window, not the prototype's times.
                                                                                    bool inTimeSleep = CSingleton<CGameTimeManager>.Instance.IsCurrentTimeInRange(startingSleep, endingSleep);
                                                                                    bool vigilance = animal.TimeOfVigilance > 0.3f + vigilanceTimeOffset;
                                                                                    // True out of water, and true in water only for
                                                                                    // animals that can sleep there.
                                                                                    bool canSleep = (animal.CanSleepInWater && animal.IsInWater) || (!animal.IsInWater);

                                                                                    return inTimeSleep && vigilance && canSleep;
                                                                                },
			                                                                    States.Sleep, this);
			// Uses the same two times with the bounds swapped, so the animal returns to Idle once
			// the current time lies in the range from endingSleep to startingSleep.
			YFSMTransition cTransitionSleepIdle = new YFSMConditionalTransition("transitionSleepIdle",
			                                                                    () => CSingleton<CGameTimeManager>.Instance.
																				      IsCurrentTimeInRange(endingSleep, startingSleep),
			                                                                    States.Idle, this);
			cTransitionSleepIdle.LeavingTime = 0.5f;

			// Transition: EnableSleepAware
			YFSMTransition cTransitionSleepAware = new YFSMConditionalTransition("transitionSleepAware",
			                                                                     () => animal.PlayerMoveDistance < behaviour.MeetingHumanFarContact.distanceSleeping - 1, States.Aware,
			                                                                     this);

			// Transition: Eating
			YFSMTransition cTransitionIdleFood = new YFSMConditionalTransition("transitionIdleEating",
			                                                                   () => animal.Hunger >= 50 && animal.GetItemInSphereRadiusFromHead(proto.EdibleClasses, 5).Count > 0,
                                                                               States.Eating, 5, this);
			// Idle→Eating, above, needs Hunger of at least 50 and one or more edible items within
			// 5 of the head, and is tested at most once every 5 seconds. This reverse transition
			// casts the current state to YStateEating and returns to Idle when the food is eaten
			// or out of reach.
			YFSMTransition cTransitionFoodIdle = new YFSMConditionalTransition("transitionEatingIdle",
			                                                                   () => (_currentState as YStateEating).InnerState == YStateEating.State.FoodEaten ||
					                                                                 (_currentState as YStateEating).InnerState == YStateEating.State.FoodOutOfReach,
					                                                                   States.Idle, this);

			// Transition: EnableFarFromSpawnPoint
			YFSMTransition cTransitionFarFromSpawnPoint = new YFSMConditionalTransition("transitionToFarFromSpawnPoint",
			                                                                            () => animal.SpawnDistance > 120, States.ReturnToSpawnPoint, this);
			// The two spawn thresholds leave a wide gap. An attacking animal is sent home only
			// beyond 120 from spawn, and the return trip ends only within 20.
			YFSMTransition cTransitionCloseEnough = new YFSMConditionalTransition("transitionCloseEnoughToSpawnPoint",
                                                                                  () => animal.SpawnDistance < 20, States.Idle, this);

			// Transition: GoHome in case player dies
			YFSMTransition cTransitionGoHomeWhenPlayerDead = new YFSMConditionalTransition("transitionPlayerDead",
			                                                                               () => animal.NearestPlayer == null || !animal.NearestPlayer.IsAlive,
			                                                                               States.ReturnToSpawnPoint, this);

			// Transition: flee
			YFSMEventTransition cTransitionFlee = new YFSMEventTransition("transitionReceivedDamageFlee",
			                                                              (int damage, Entity attacker) => animal.IsAlive, this);
			// The damage reaction depends on the prototype. Animals that attack only when they
			// can't flee always go to Flee; the others get Flee and FuriousAttack with weights 0.3
			// and 0.7. The event condition only requires the animal to still be alive.
			if (behaviour.AttacksOnlyWhenCantFlee)
			{
				cTransitionFlee.AddToState(States.Flee, 1);
			}
			else
			{
				cTransitionFlee.AddToState(States.Flee, 0.3f);
				cTransitionFlee.AddToState(States.FuriousAttack, 0.7f);
			}
			// Feeds damage events into the transition, with the damage truncated to int and the
			// damage source passed as the attacker.
			animal.OnDamageTaken += (instance) => cTransitionFlee.OnIntAndFauna((int)instance.Damage, instance.Source);

			// Transition: onSoundFlee
			YFSMEventTransition cTransitionOnSoundHeardFlee = null;
			// Pre-declared for the same reason as the fire transition: the lambda writes this
			// variable's Payload.
			cTransitionOnSoundHeardFlee = new YFSMEventTransition("transitionOnSoundHeardFlee", (Vector3 pos, Entity source) =>
			{
				// Sounds the animal made itself are ignored. Any other source sets the flee target
				// to the sound's position.
				bool succeed = !(source == animal as Entity);
				if (succeed)
					cTransitionOnSoundHeardFlee.Payload = new YStateFlee.FleeTransitionPayload(pos);
				return succeed;
			}, States.Flee, this);
			animal.OnSoundHeard += cTransitionOnSoundHeardFlee.OnVector3AndEntity;

			// IDLE
			YFSMState cIdleState = new YStateIdle(States.Idle, animal, behaviour.Idle.stayingTimeMin, behaviour.Idle.stayingTimeMax, behaviour.Idle.walkingRadius);
			// Every animal's Idle list gets the food, damage, fire and follow transitions.
			// Intimidation, digging, neighbour and sleep transitions are appended further down,
			// depending on the prototype.
			cIdleState.Transitions.Add(cTransitionIdleFood);
			cIdleState.Transitions.Add(cTransitionFlee);
			cIdleState.Transitions.Add(cTransitionOnFireFlee);
			cIdleState.Transitions.Add(cTransitionFollowPlayer);
			// Only animals whose default domestication level is below 75 react in Idle to a close
			// player, an approaching player and heard sounds.
			if (animal.DefaultDomesticationLevel < 75)
			{
				cIdleState.Transitions.Add(cTransitionIdleAware);
				cIdleState.Transitions.Add(cTransitionAwareIdleApproaching);
				cIdleState.Transitions.Add(cTransitionOnSoundHeardFlee);
			}

			// AWARE
			YFSMState cAwareState = new YStateAware(States.Aware, animal);
			// Aware can escalate through the close-contact destinations, drop back to Idle once
			// the player is beyond far distanceAwake, go home when the nearest player is missing
			// or dead, or flee from damage, sound or fire.
			cAwareState.Transitions.Add(cTransitionAwareAttack);
			cAwareState.Transitions.Add(cTransitionIdleAware);
			cAwareState.Transitions.Add(cTransitionAwareIdle);
			cAwareState.Transitions.Add(cTransitionGoHomeWhenPlayerDead);
			cAwareState.Transitions.Add(cTransitionFlee);
			cAwareState.Transitions.Add(cTransitionOnSoundHeardFlee);
			cAwareState.Transitions.Add(cTransitionOnFireFlee);
			cAwareState.Transitions.Add(cTransitionFollowPlayer);

			// FOLLOWING
			YFSMState cFollowingState = new YStateFollowingPlayer(States.FollowingPlayer, animal);
			// A following animal has only the stop condition and damage as exits, so sounds, fire,
			// neighbours and player approach do not interrupt it.
			cFollowingState.Transitions.Add(cTransitionStopFollowingPlayer);
			cFollowingState.Transitions.Add(cTransitionFlee);

			// DIG
			if (behaviour.CanDigInGround)
			{
				// Digging ends when the digging state reports EndDigging. Outside the digging
				// animation it can also end on a random draw whose chance scales with frame time:
				// 0.2 × deltaTime, for example 0.004 at a delta of 0.02. && binds tighter than ||,
				// so the animation check applies only to the random branch.
				YFSMTransition cTransitionDigIdle = new YFSMConditionalTransition("transitionDiggingIdle", () => (((YStateDigging)_currentState).InnerState == YStateDigging.State.EndDigging) || (UnityEngine.Random.value <= 0.2f * Time.deltaTime) && !((YStateDigging)_currentState).InDiggingAnim, States.Idle, this);
				// Checked at most once every 5 seconds, and each check starts digging with chance
				// 0.02.
				YFSMTransition cTransitionIdleDig = new YFSMConditionalTransition("transitionIdleDigging", () => UnityEngine.Random.value <= 0.02f, States.Digging, 5, this);
				cIdleState.Transitions.Add(cTransitionIdleDig);
				YFSMTransition cTransitionStuckedDigging = new YFSMTimedTransition("transitionDiggingStuck", () => animal.Stuck, States.Idle, YFSMTimedTransition.Mode.Continuous, 0.5f, this);

				YFSMState cDiggingState = new YStateDigging(States.Digging, animal);
				cDiggingState.Transitions.Add(cTransitionAwareIdleApproaching);
				cDiggingState.Transitions.Add(cTransitionDigIdle);
				cDiggingState.Transitions.Add(cTransitionFlee);
				cDiggingState.Transitions.Add(cTransitionStuckedDigging);
				cDiggingState.Transitions.Add(cTransitionOnFireFlee);
				// Only prototypes with CanDigInGround register Digging, and only their Idle list
				// holds the transition into it.
				AddState(cDiggingState);
			}

			// EAT
			YFSMState cEatingState = new YStateEating(States.Eating, animal);
			cEatingState.Transitions.Add(cTransitionFoodIdle);
			cEatingState.Transitions.Add(cTransitionFlee);
			cEatingState.Transitions.Add(cTransitionOnSoundHeardFlee);
			cEatingState.Transitions.Add(cTransitionOnFireFlee);
			cEatingState.Transitions.Add(cTransitionFollowPlayer);

			// As in Idle, only animals below domestication level 75 stop eating when a player
			// approaches.
			if (animal.DefaultDomesticationLevel < 75)
			{
				cEatingState.Transitions.Add(cTransitionAwareIdleApproaching);
			}

			// RETURN
			YFSMState cReturnState = new YStateReturnToSpawnPoint(States.ReturnToSpawnPoint, animal);
			// A returning animal goes Idle within 20 of spawn, can turn Aware again, flee, or go
			// Idle after staying stuck with the player farther than 1.
			cReturnState.Transitions.Add(cTransitionCloseEnough);
			cReturnState.Transitions.Add(cTransitionReturnAware);
			cReturnState.Transitions.Add(cTransitionFlee);
			cReturnState.Transitions.Add(cTransitionStuckIdle);
			cReturnState.Transitions.Add(cTransitionOnFireFlee);
			cReturnState.Transitions.Add(cTransitionFollowPlayer);

			// FLEE
			YFSMState cFleeState = null;
			YFSMState cFleeFromFireState = null;
			// Flying and walking animals get different flee classes. The flying flee state gets 40
			// as its distance argument, the walking one 15, and both fire-flee states get
			// FireDistanceFear.
			if (proto.CanFly)
			{
				cFleeState = new YStateFlyFlee(States.Flee, animal, 40);
				cFleeFromFireState = new YStateFlyFlee(States.FleeFromFire, animal, animal.Prototype.Behaviour.Fire.FireDistanceFear); ;
				// Flight ends only when the player is beyond far distanceAwake plus 1 and the flee
				// state reports its minimum distance was run. The condition casts the current
				// state to YStateFlee, so it belongs only in flee states' lists.
				cFleeState.Transitions.Add(cTransitionFleeReturn);
				cFleeFromFireState.Transitions.Add(cTransitionCloseToFire);
				// Only the flying flee states set a LeavingTime, of 0.4.
				cFleeState.LeavingTime = 0.4f;
				cFleeFromFireState.LeavingTime = 0.4f;
			}
			else
			{
				cFleeState = new YStateLandFlee(States.Flee, animal, 15);
				cFleeFromFireState = new YStateLandFlee(States.FleeFromFire, animal, animal.Prototype.Behaviour.Fire.FireDistanceFear); ;
				cFleeState.Transitions.Add(cTransitionLandFleeReturn);
				// In both branches, fleeing from fire ends with a return home as soon as the
				// animal is no longer near an open fire.
				cFleeFromFireState.Transitions.Add(cTransitionCloseToFire);
			}
			// Only the general flee state can switch to FuriousAttack when stuck with the player
			// under 3; the fire-flee state has no stuck exit.
			cFleeState.Transitions.Add(cTransitionStuckAndThreatenedAttack);

			// ATTACK - FURIOUS ATTACK
			YFSMState cFuriousAttackState = new YStateFuriousAttack(States.FuriousAttack, animal, behaviour.Attack.chaseStartDistance, behaviour.Attack.chaseStopDistance);
			// FuriousAttack is left beyond 120 from spawn, when the player is beyond far
			// distanceAwake, when the nearest player is missing or dead, or when stuck with the
			// player over 1.
			cFuriousAttackState.Transitions.Add(cTransitionFarFromSpawnPoint);
            cFuriousAttackState.Transitions.Add(cTransitionAwareIdle);
			cFuriousAttackState.Transitions.Add(cTransitionGoHomeWhenPlayerDead);
			cFuriousAttackState.Transitions.Add(cTransitionStuckReturnSpawn);

			// Unless the prototype sets DoNotReturnToSpawnpoint, an undamaged attacker farther
			// than 1.8 × walkingRadius from spawn also heads home. For example, walkingRadius 10
			// gives 18, and any HP below MaxHP keeps it attacking.
			if (!animal.Prototype.Behaviour.Attack.DoNotReturnToSpawnpoint)
			{
				YFSMTransition cTransitionFarFromSpawnPointHack = new YFSMConditionalTransition("transitionToFarFromSpawnPointHack",
				                                                                                () =>
																								{
                                                                                                   return animal.SpawnDistance > animal.Prototype.Behaviour.Idle.walkingRadius * 1.8f &&
						                                                                                  animal.HP == animal.MaxHP;
						                                                                        },
				                                                                                States.ReturnToSpawnPoint, this);
				cFuriousAttackState.Transitions.Add(cTransitionFarFromSpawnPointHack);
			}
			cFuriousAttackState.Transitions.Add(cTransitionOnFireFlee);

			// Animals that attack only when they can't flee switch back to Flee once Stuck clears,
			// using the Instant timer with value 0.5.
			if (behaviour.AttacksOnlyWhenCantFlee)
			{
				YFSMTransition cTransitionFleeFromAttack = new YFSMTimedTransition("transitionFleeFromAttack",
		                                                                          () => !animal.Stuck,
		                                                                          States.Flee,
		                                                                          YFSMTimedTransition.Mode.Instant, 0.5f, this);
				cFuriousAttackState.Transitions.Add(cTransitionFleeFromAttack);
			}

			// SLEEP
			YFSMState cSleepState = new YStateSleep(States.Sleep, animal);
			// Sleep gives way to Idle outside the sleep window, and to Aware when a player is
			// within far distanceSleeping minus 1. It also ends through damage, sound, fire or
			// following.
			cSleepState.LeavingTime = 1f;
			cSleepState.Transitions.Add(cTransitionSleepIdle);
			cSleepState.Transitions.Add(cTransitionSleepAware);
			cSleepState.Transitions.Add(cTransitionFlee);
			cSleepState.Transitions.Add(cTransitionOnSoundHeardFlee);
			cSleepState.Transitions.Add(cTransitionOnFireFlee);
			cSleepState.Transitions.Add(cTransitionFollowPlayer);

			// Created before the optional block because that block also stores a state in it.
			_localStateDictionary = new Dictionary<States, YFSMState>();
			// Hunting, HuntingAttack and Intimidate are built and registered only for prototypes
			// that can hunt players and fear fire.
			if (behaviour.Hunting.CanHuntPlayer && behaviour.Fire.IsAfraidOfFire)
			{
				// Intimidation falls back to Flee on the Instant timer with value 10 unless
				// another of its exits fires first.
				YFSMTransition cIntimidateTimeout = new YFSMTimedTransition("transitionIntimidateTimedOut",
				                                                           () => true,
				                                                           States.Flee,
				                                                           YFSMTimedTransition.Mode.Instant, 10, this);
				// Aggressivity reaching the threshold turns intimidation into an attack. The entry
				// condition below uses the opposite comparison.
				YFSMTransition cTransitionIntimidateStance = new YFSMConditionalTransition("transitionIntimidateAttack",
				                                                                          () => animal.Aggressivity >= animal.Prototype.Behaviour.Aggressivity.AggressivityThreshold,
				                                                                          States.FuriousAttack,
				                                                                          this);
				YFSMTransition cTransitionIntimidateIdle = new YFSMConditionalTransition("transitionIntimidateIdle",
				                                                                        () => !animal.IsAnyPlayerActive,
				                                                                        States.Idle,
				                                                                        this);

				YFSMTransition cTransitionAnythingIntimidate = new YFSMConditionalTransition("transitionAnythingIntimidate",
				                                                                             () =>
					                                                                             {
						                                                                             // Entry needs aggressivity below the threshold and a
						                                                                             // nearest player who stands near an open fire within
						                                                                             // 14. The distance check compares squared values
						                                                                             // against 196. A missing nearest player yields
						                                                                             // false.
						                                                                             if (animal.Aggressivity < animal.Prototype.Behaviour.Aggressivity.AggressivityThreshold &&
							                                                                             animal.NearestPlayer != null)
						                                                                             return animal.NearestPlayer.IsStandingNearOpenFire() &&
						                                                                                    Vector3.SqrMagnitude((animal.NearestPlayer.Position - animal.Position)) <= 14f * 14f;
						                                                                             return false;
                                                                                                 },
				                                                                             States.Intimidate,
				                                                                             this);
				// Intimidation gives way to Aware once the nearest player is no longer near fire.
				// With no nearest player this transition stays false.
				YFSMTransition cTransitionIntimidateFar = new YFSMConditionalTransition("transitionIntimidateAware",
				                                                                       () =>
				                                                                       {
					                                                                       if (animal.NearestPlayer != null)
						                                                                       return !animal.NearestPlayer.IsStandingNearOpenFire();
					                                                                       return false;
				                                                                       },
				                                                                       States.Aware,
				                                                                       this);

				cIdleState.Transitions.Add(cTransitionAnythingIntimidate);
				cAwareState.Transitions.Add(cTransitionAnythingIntimidate);
				cFuriousAttackState.Transitions.Add(cTransitionAnythingIntimidate);
				cReturnState.Transitions.Add(cTransitionAnythingIntimidate);

				// Hunting is entered through the base class's Hunt order. From there, a player
				// within far distanceAwake starts HuntingAttack.
				YFSMTransition cTransitionHuntingPlayer = new YFSMConditionalTransition("transitionHuntingPrey",
				                                                                       () => animal.PlayerMoveDistance < behaviour.MeetingHumanFarContact.distanceAwake,
				                                                                       States.HuntingAttack,
				                                                                       this);
				// Casts the current state to YStateHunting, so it belongs only in the hunting
				// state's list.
				YFSMTransition cTransitionUnsuccessfulHunt = new YFSMTimedTransition("transitionUnsuccessfulHunt",
				                                                                     () => ((YStateHunting)_currentState).IsUnsuccessfulHunt(),
				                                                                     States.ReturnToSpawnPoint,
				                                                                     YFSMTimedTransition.Mode.Instant, 3, this);

				// HUNTING
				YFSMState cHuntingState = new YStateHunting(States.Hunting, animal);
				cHuntingState.Transitions.Add(cTransitionHuntingPlayer);
				cHuntingState.Transitions.Add(cTransitionUnsuccessfulHunt);
				cHuntingState.Transitions.Add(cTransitionAnythingIntimidate);
				cHuntingState.Transitions.Add(cTransitionOnFireFlee);
				AddState(cHuntingState);

				// HUNTING ATTACK
				YFSMState cHuntingAttackState = new YStateFuriousAttack(States.HuntingAttack, animal, behaviour.Attack.chaseStartDistance, behaviour.Attack.chaseStopDistance);
				// HuntingAttack reuses the furious-attack class under its own ID with the same
				// chase distances. It lacks FuriousAttack's 120 spawn-distance exit and the
				// flee-from-attack exit.
				cHuntingAttackState.Transitions.Add(cTransitionAwareIdle);
				cHuntingAttackState.Transitions.Add(cTransitionGoHomeWhenPlayerDead);
				cHuntingAttackState.Transitions.Add(cTransitionStuckReturnSpawn);
				cHuntingAttackState.Transitions.Add(cTransitionAnythingIntimidate);
				cHuntingAttackState.Transitions.Add(cTransitionOnFireFlee);
				AddState(cHuntingAttackState);

				// INTIMIDATION
				YFSMState cIntimidateState = new YStateIntimidate(States.Intimidate, animal);
				cIntimidateState.Transitions.Add(cIntimidateTimeout);
				cIntimidateState.Transitions.Add(cTransitionIntimidateStance);
				cIntimidateState.Transitions.Add(cTransitionIntimidateFar);
				cIntimidateState.Transitions.Add(cTransitionIntimidateIdle);
				cIntimidateState.Transitions.Add(cTransitionOnFireFlee);
				AddState(cIntimidateState);

				_localStateDictionary[cIntimidateState.Name] = cIntimidateState;
			}
			// Keys are each state's Name, its States value. Sleep is stored even when it will not
			// be registered, so it still receives neighbour transitions.
			_localStateDictionary[cIdleState.Name] = cIdleState;
			_localStateDictionary[cAwareState.Name] = cAwareState;
			_localStateDictionary[cFuriousAttackState.Name] = cFuriousAttackState;
			_localStateDictionary[cReturnState.Name] = cReturnState;
			_localStateDictionary[cFleeState.Name] = cFleeState;
			_localStateDictionary[cFleeFromFireState.Name] = cFleeFromFireState;
			_localStateDictionary[cEatingState.Name] = cEatingState;
			_localStateDictionary[cSleepState.Name] = cSleepState;
			_localStateDictionary[cFollowingState.Name] = cFollowingState;

			// Each call gives the first state a transition into the second that fires while any
			// same-species neighbour is in the second state. Sleep and Idle can be pulled into
			// Aware, flee, intimidate and attack states; Aware only into the latter four.
			AddNeighbourInfluenceTransition(States.Sleep, States.Aware);
			AddNeighbourInfluenceTransition(States.Sleep, States.Flee);
			AddNeighbourInfluenceTransition(States.Sleep, States.FleeFromFire);
			AddNeighbourInfluenceTransition(States.Sleep, States.Intimidate);
			AddNeighbourInfluenceTransition(States.Sleep, States.FuriousAttack);

			AddNeighbourInfluenceTransition(States.Aware, States.Flee);
			AddNeighbourInfluenceTransition(States.Aware, States.FleeFromFire);
			AddNeighbourInfluenceTransition(States.Aware, States.Intimidate);
			AddNeighbourInfluenceTransition(States.Aware, States.FuriousAttack);

			AddNeighbourInfluenceTransition(States.Idle, States.Aware);
			AddNeighbourInfluenceTransition(States.Idle, States.Flee);
			AddNeighbourInfluenceTransition(States.Idle, States.FleeFromFire);
			AddNeighbourInfluenceTransition(States.Idle, States.Intimidate);
			AddNeighbourInfluenceTransition(States.Idle, States.FuriousAttack);

			// Must come after the last AddNeighbourInfluenceTransition call, which reads this
			// dictionary. The states remain reachable through the base class's own registry.
			_localStateDictionary.Clear();
			_localStateDictionary = null;

			// AddState keys by state name, so registration order does not affect lookups.
			// Registering a second state with the same name would replace the first.
			AddState(cIdleState);
			AddState(cAwareState);
			AddState(cFuriousAttackState);
			AddState(cReturnState);
			AddState(cFleeState);
			AddState(cFleeFromFireState);
			AddState(cEatingState);
			AddState(cFollowingState);

			// Sleep is wired only when the prototype's end and start hours, each read with
			// GetHour(0, 12), differ. Otherwise Idle gets no sleep transition and the Sleep state
			// is not registered.
			if (behaviour.Idle.endingSleep.GetHour(0, 12) !=
			    behaviour.Idle.startingSleep.GetHour(0, 12))
			{
				cIdleState.Transitions.Add(cTransitionIdleSleep);
				AddState(cSleepState);
			}

            
            SetMoveType(animal);

            // Only stores the ID. The base Start looks it up and enters it, so Idle must be
            // registered, as it is above.
            InitState = States.Idle;
		}
        
        /// <summary>
        /// Picks the starting motion type from the prototype: walking when it can walk, otherwise
        /// diving.
        /// </summary>
        void SetMoveType(Animal animal)
        {
            AnimalPrototype proto = animal.Prototype;

            if (proto.CanWalk)
            {
                animal.CurrentMotionType = Animal.MotionType.Walking;
            }
            else
            {
                animal.CurrentMotionType = Animal.MotionType.Diving;
            }
        }

		/// <summary>
		/// Adds to myState a continuous timed transition with value 0.5 into neighbourState, firing
		/// while any same-species neighbour is in neighbourState. myState must be present in
		/// _localStateDictionary.
		/// </summary>
		void AddNeighbourInfluenceTransition(States myState, States neighbourState)
		{
			YFSMTransition cTransitionInfComeCloser = new YFSMTimedTransition("Neighbour " + neighbourState.ToString(), () => IsNeighbourInState(neighbourState), neighbourState, YFSMTimedTransition.Mode.Continuous, 0.5f, this);
			// For Flee, the payload holds the animal's position taken when the machine is built,
			// not when the transition fires. Vector3 is a value type, so later movement does not
			// change it.
			if (neighbourState == States.Flee)
				cTransitionInfComeCloser.Payload = new YStateFlee.FleeTransitionPayload(_animal.Position);
			_localStateDictionary[myState].Transitions.Add(cTransitionInfComeCloser);
		}

		/// <summary>
		/// Scans the same-species neighbours and returns true at the first whose AIState matches;
		/// an empty list gives false. The base class sets AIState on each state change.
		/// </summary>
		bool IsNeighbourInState(States state)
		{
			var list = _animal.SameSpeciesInNeighbourhood;
			for (int i = 0; i < list.Count; ++i)
				if (list[i].AIState == state)
					return true;
			return false;
		}
	}
}
