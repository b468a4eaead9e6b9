/*
 * Drives an animal toward one piece of food and has it eat it. On entry the target is the
 * payload's bait if one is given. Otherwise it is the closest edible item within radius 5 of the
 * head. Update walks toward the target's entry position until within 1.3 times chaseStopDistance,
 * then switches to EatingFood and starts the eating animation. The animation's "ObjectEaten"
 * event, hooked on entry and unhooked on leave, finishes the meal through OnEatingAnimEnd. A timer
 * started with 20 on entry sets FoodOutOfReach once it expires.
 */
using System;
using UnityEngine;


namespace ylands
{
    /// <summary>
    /// State used by animals when they're eating.
    ///
    /// Animal might not be close enough to reach the food or might stop trying finding it. In that case
    /// it does not eat it.
    /// </summary>
    class YStateEating : YFSMState
    {
        private PassiveTimer m_passiveTimer;
        private Entity m_targetFood;
        /// <summary>
        /// Captured once on entry. Update steers to this point, so a target that moves afterwards
        /// is not tracked.
        /// </summary>
        private Vector3 m_targetFoodPosition;

        public enum State
        {
            LookingForFood,
            EatingFood,
            FoodEaten,
            FoodOutOfReach
        }

        private State m_State;

        public class Payload : TransitionPayload
        {
            public Entity bait;

            /// <summary>
            /// When eating some item, pass bait as parameter.
            /// </summary>
            public Payload(Entity bait)
            {
                this.bait = bait;
            }
        }

        public YStateEating(YFSM.States name, Animal animal)
            : base(name, animal) {}

        public State InnerState
        {
            get { return m_State; }
        }

        /// <summary>
        /// Runs from the "ObjectEaten" animation event. The effects apply only while a target is
        /// still held, but the eating animation is stopped and the phase set to FoodEaten in every
        /// case. TryTriggerTrap reads the target's position, so it has to run before the reference
        /// is cleared here.
        /// </summary>
        private void OnEatingAnimEnd(string animName)
        {
            if (m_targetFood != null)
            {
                TryTriggerTrap();

                m_targetFood.UReceiveDamage(int.MaxValue, Animal, DamageCause._START, DamageType._BEGIN);
                // Passes the negated FoodAggressivityModifier, so a positive modifier lowers
                // aggressivity by that amount.
                Animal.ModifyAggressivity(-Animal.Prototype.Behaviour.Aggressivity.FoodAggressivityModifier);
                Animal.ModifyHunger(-50);
            }
            Animal.Script.Animation.PlayEatingAnim(false);
            m_State = State.FoodEaten;
            m_targetFood = null;
        }

        private void TryTriggerTrap()
        {
            // Only traps within 0.3 of the food are checked. The first trap-tagged entity with a
            // LegHoldTrapModule is triggered on this animal and the search stops; a trap-tagged
            // entity without that module is skipped.
            var colliders = Physics.OverlapSphere(m_targetFood.Position, 0.3f);
            foreach (var coll in colliders)
            {
                var script = coll.GetComponentInParent<CEntityScript>();
                if (script != null)
                {
                    if (script.Entity.Prototype.Class.Contains(KnownTags.Trap))
                    {
                        var leg = script.Entity.GetModule<LegHoldTrapModule>();
                        if (leg != null)
                        {
                            leg.Triggered(Animal);
                            break;
                        }
                    }
                }
            }
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            m_targetFood = null;
            m_State = State.LookingForFood;
            Animal.Script.Animation.AttachSpecialEventListener("ObjectEaten", OnEatingAnimEnd);

            // A null payload, or one of another type, falls through to the nearby search.
            var pl = payload as Payload;

            if (pl != null && pl.bait != null)
            {
                m_targetFood = pl.bait;
            }
            else
            {
                var items = Animal.GetItemInSphereRadiusFromHead(Animal.Prototype.EdibleClasses, 5);
                // Find closest item
                Vector3 animalPosition = Animal.Transform.position;
                // The strict less-than keeps the first of several equally close items. Example:
                // items 3 and 2 away give squared distances 9 and 4, so the second wins. An empty
                // result leaves the target null.
                float nearestSqDistance = float.MaxValue;

                foreach (var item in items)
                {
                    var posDif = item.Position - animalPosition;
                    var sqDistance = Vector3.SqrMagnitude(posDif);

                    if (sqDistance < nearestSqDistance)
                    {
                        m_targetFood = item;
                        nearestSqDistance = sqDistance;
                    }
                }
            }


            if (m_targetFood != null)
            {
                m_targetFoodPosition = m_targetFood.Position;
            }
            else
            {
                // If there's no food, skip the loop
                m_State = State.FoodEaten;
            }

            m_passiveTimer = new PassiveTimer();
            m_passiveTimer.Start(20);
        }

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            // Once expired, this overwrites whatever phase was set, including EatingFood and
            // FoodEaten, on every later Update.
            if (m_passiveTimer.HasExpired())
            {
                m_State = State.FoodOutOfReach;
            }

            // Movement happens only while LookingForFood. After the switch to EatingFood the
            // animal waits for the animation event.
            if (m_targetFood != null && m_State == State.LookingForFood)
            {
                Vector3 targetPosDif = m_targetFoodPosition - Animal.Transform.position;

                moveDirection = targetPosDif;
                moveSpeed = Animal.IdleSpeedRatio;

                // A path is followed only out of eating range, so that an animal on a path eats
                // from as far as one without.
                if (m_lastPath != null && targetPosDif.magnitude > Animal.Prototype.Behaviour.Attack.chaseStopDistance * 1.3f)
                {
                    // use old path
                    if (!FollowPath(m_lastPath, ref moveDirection))
                    {
                        // Dropping the path sends the next frame into the branch that requests a
                        // new one.
                        m_lastPath = null;
                    }
                }
                else
                {
                    // get new path
                    if (!m_findingPathToPlayer)
                    {
                        FindPath(m_targetFoodPosition, 19000);
                    }

                    moveDirection = targetPosDif; // In case the path take more that one iteration to get

                    // Example: chaseStopDistance 2 gives a threshold of 2.6, so at 2.5 away the
                    // animal stops and starts eating.
                    if (targetPosDif.magnitude > Animal.Prototype.Behaviour.Attack.chaseStopDistance * 1.3f)
                    {
                        moveSpeed = Animal.IdleSpeedRatio;
                    }
                    else
                    {
                        moveSpeed = 0.01f;
                        //send eating anim
                        m_State = State.EatingFood;
                        Animal.Script.Animation.PlayEatingAnim(true);
                    }
                }
            }
        }

        public override void OnLeaveState()
        {
            // Matches the listener attached on entry, so a later "ObjectEaten" event no longer
            // reaches this state.
            Animal.Script.Animation.DetachSpecialEventListener("ObjectEaten", OnEatingAnimEnd);
        }
    }
}
