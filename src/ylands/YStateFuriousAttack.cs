/*
 * Runs a close-range attack loop against the nearest player. Update alternates between
 * CatchingPlayer and Attacking. CatchingPlayer moves at ATTACK_MOVE until the player is within
 * startMoveDistance and visible. Attacking plays one of three attack animations, and the end of
 * any attack animation or CancelAttack returns to CatchingPlayer. Damage is dealt only when an
 * animation raises an OnReceiveDamage event, after checks on distance, facing and visibility.
 * Paths are re-requested every 0.5 after a first wait of 0.25, and a turn damper holds the
 * previous direction against turns over 120 degrees.
 */
using UnityEngine;
using TerrainEngine;


namespace ylands
{
    class YStateFuriousAttack : YFSMState
    {
        static float ATTACK_MOVE = 1f;

        enum State
        {
            CatchingPlayer,
            Attacking,
        }

        State state;
        /// <summary>
        /// 1 and 2 are standing attacks and 3 is the running attack. It is assigned only when an
        /// attack starts, so it keeps its last value after a cancel or re-entry.
        /// </summary>
        int attackAnimNumber;

        /// <summary>
        /// Both defaults are replaced by the constructor arguments.
        /// </summary>
        float m_startMoveDistance = 0.5f; // distance to player to start moving
        float m_stopMoveDistance = 0.45f; // distance to player to stop moving if player is not moving
        
        bool m_isMoving; // indicates if animal is currently trying to get closer to the player

        Vector3 lastMoveVector; // move vector for previous frame

        PassiveTimer m_LookForNewPathWatch;

        PassiveTimer m_TryingToTurnBack;

        public YStateFuriousAttack(YFSM.States name, Animal animal, float startMoveDistance, float stopMoveDistance)
            : base(name, animal)
        {
            m_lastPath = null;
            m_startMoveDistance = startMoveDistance;
            m_stopMoveDistance = stopMoveDistance;
            m_LookForNewPathWatch = new PassiveTimer();
            m_TryingToTurnBack = new PassiveTimer(); // used when attacking to ignore turning 180 degrees so all times are in past
        }

        public override void OnEnterState(TransitionPayload payload)
        {
            m_isMoving = false;

            state = State.CatchingPlayer;
            
            // All three attack animations end through the same handler.
            Animal.Script.Animation.AttachAnimationEndListener("Attack1", OnAttackAnimEnd);
            Animal.Script.Animation.AttachAnimationEndListener("Attack2", OnAttackAnimEnd);
            Animal.Script.Animation.AttachAnimationEndListener("Attack3", OnAttackAnimEnd);

            // Each damage event maps to attack index 0, 1 or 2 in OnReceiveDamage.
            Animal.Script.Animation.AttachSpecialEventListener("OnReceiveDamage1", OnReceiveDamage);
            Animal.Script.Animation.AttachSpecialEventListener("OnReceiveDamage2", OnReceiveDamage);
            Animal.Script.Animation.AttachSpecialEventListener("OnReceiveDamage3", OnReceiveDamage);

            m_LookForNewPathWatch.Start(0.25f);

            // Seeds the turn damper with the direct heading, so the first frame has a direction to
            // compare against.
            lastMoveVector = Animal.NearestPlayerPosition - Animal.Position;

            FindPath(Animal.NearestPlayerPosition, 5000);
        }

        /// <summary>
        /// Deals damage only if the player is within 2.5, visible, and less than 50 degrees off the
        /// animal's forward direction. The y components are zeroed so height does not change the
        /// angle. Example: a player 2 away at 30 degrees is hit; at 60 degrees the attack misses.
        /// </summary>
        private void OnReceiveDamage(string animName)
        {
            var toEnemy = Animal.NearestPlayerPosition - Animal.Position;
            toEnemy.y = 0;
            var targetForward = Animal.Transform.forward;
            targetForward.y = 0;
            if (Animal.PlayerDistance < 2.5f && Vector3.Angle(targetForward, toEnemy) < 50 && Animal.NearestPlayerIsVisible)
            {
                // An unknown event name leaves the damage at 0, so nothing is applied.
                int damage = 0;

                var damageType = DamageType._BEGIN;

                switch (animName)
                {
                    case "OnReceiveDamage1":
                        Animal.GetAttackDamage(0, out damage, out damageType);
                        break;
                    case "OnReceiveDamage2":
                        Animal.GetAttackDamage(1, out damage, out damageType);
                        break;
                    case "OnReceiveDamage3":
                        Animal.GetAttackDamage(2, out damage, out damageType);
                        break;
                }

                // Status effects go out only when there is real damage: one new instance per
                // configured effect, created with the animal's Uid.
                if (damage > 0)
                {
                    // add status effect to attacked player
                    if (Animal.Prototype.AttackStatusEffects != null)
                    {
                        for (int i = 0; i < Animal.Prototype.AttackStatusEffects.Length; i++)
                        {
                            var instance = Animal.Prototype.AttackStatusEffects[i].CreateInstance(Animal.Uid);
                            WuAddUnitStatusEffect.Fire(Animal.NearestPlayer, instance, true);
                        }
                    }

                    Animal.NearestPlayer.UReceiveDamage(damage, Animal, DamageCause.HIT_BY_ACTOR, damageType);
                }
            }
        }

        /// <summary>
        /// Clears all three attack flags, whichever animation ended.
        /// </summary>
        private void OnAttackAnimEnd(string animName)
        {
            Animal.Script.Animation.PlayAttack1Anim(false);
            Animal.Script.Animation.PlayAttack2Anim(false);
            Animal.Script.Animation.PlayAttack3Anim(false);
            state = State.CatchingPlayer;
        }

        /// <summary>
        /// Helper method to decide if animal is to get closer to the player. If is currently moving in order to get
        /// closer, don't stop until reaches the stop distance or the player is moving away. If currently standing,
        /// get closed until reach the start distance.
        /// </summary>
        /// <returns></returns>
        bool ShouldMoveTowardsPlayer()
        {
            // Switches between the two distances depending on whether the animal is already
            // moving. Example with start 0.5 and stop 0.45: a standing animal starts at 0.6. Once
            // moving, it keeps going down to 0.45, and further while the player moves.
            if (m_isMoving)
            {
                // keep moving towards player unless the player is < stopMoveDistance or the player is currently moving
                return Animal.PlayerMoveDistance > m_stopMoveDistance || Animal.NearestPlayer.IsMoving();
            }

            // start moving only if the player is > startMoveDistance
            return Animal.PlayerMoveDistance > m_startMoveDistance;
        }

        public override void Update(float deltaTime, ref Vector3 moveDirection, ref float moveSpeed)
        {
            // With no active player, the outputs are left as the caller passed them.
            if (!Animal.IsAnyPlayerActive)
            {
                return;
            }

            // Defaults to standing still; each branch below that wants motion sets a speed.
            moveSpeed = 0.0f;

            // Read before any decision, for the cancel check after the switch.
            var oldPlayerDistance = Animal.PlayerMoveDistance;

            if (m_lastPath == null && ShouldMoveTowardsPlayer())
            {
                moveDirection = Animal.NearestPlayerPosition - Animal.Position;
            }
            else
            {
                // Otherwise FollowPath decides the heading, falling back to the direct heading
                // when it returns false.
                if (!FollowPath(m_lastPath, ref moveDirection))
                {
                    moveDirection = Animal.NearestPlayerPosition - Animal.Position;
                }
            }

            if (!Animal.IsSearchingPath && m_LookForNewPathWatch.HasExpired())
            {
                m_LookForNewPathWatch.Start(0.5f);
                FindPath(Animal.NearestPlayerPosition, 2000);
            }

            switch (state)
            {
                case State.CatchingPlayer:
                    // Not seeing the player keeps the chase going even at close range.
                    if (Animal.PlayerDistance > m_startMoveDistance || !Animal.NearestPlayerIsVisible)
                    {
                        // player is far - catch him to the start distance
                        moveSpeed = ATTACK_MOVE;
                    }
                    else
                    {
                        // player is close - attack him
                        if (!Animal.NearestPlayer.IsMoving() || Vector3.Angle(Animal.NearestPlayer.Transform.forward, Animal.Position - Animal.NearestPlayerPosition) < 90)
                        {
                            // Attack 1 has a 30% chance and attack 2 a 70% chance. These are used
                            // when the player stands still or the animal is in front of the player
                            // (under 90 degrees from the player's forward direction).
                            if (Random.value < 0.3f)
                            {
                                attackAnimNumber = 1;
                                Animal.Script.Animation.PlayAttack1Anim(true);
                            }
                            else
                            {
                                attackAnimNumber = 2;
                                Animal.Script.Animation.PlayAttack2Anim(true);
                            }
                        
                            // dont move
                            moveDirection = new Vector3();
                        }
                        else
                        {
                            // animal is on the back of the player - run attack
                            Animal.Script.Animation.PlayAttack3Anim(true);
                            // Behind a moving player, the running attack keeps the animal moving
                            // at ATTACK_MOVE.
                            moveSpeed = ATTACK_MOVE;
                            attackAnimNumber = 3;
                        }

                        // Both branches enter Attacking, so a new attack starts only after the
                        // animation ends or is cancelled.
                        state = State.Attacking;
                    }
                    break;
                case State.Attacking:
                    if (ShouldMoveTowardsPlayer())
                    {
                        // Example: with startMoveDistance 0.5, a standing attack is cancelled
                        // beyond 2.5. The running attack is never cancelled here.
                        if (Animal.PlayerDistance > (m_startMoveDistance + 2) && attackAnimNumber != 3)
                        {
                            // player is way far away - stop attack
                            CancelAttack();
                        }

                        moveDirection = Animal.NearestPlayerPosition - Animal.Position;
                        moveSpeed = ATTACK_MOVE;
                    }
                    // The running attack keeps its speed when there is no path.
                    if ((attackAnimNumber == 3) && (m_lastPath == null))
                    {
                        moveSpeed = ATTACK_MOVE;
                    }
                    break;
            }

            // Cancels a standing attack when the player was beyond the start distance at the start
            // of the frame, unless the animal is stuck.
            if ((attackAnimNumber != 3) && (state == State.Attacking) && (oldPlayerDistance > m_startMoveDistance) && !Animal.Stuck)
            {
                CancelAttack();
            }

            // Stored after the decisions, so the next frame's ShouldMoveTowardsPlayer uses this
            // frame's result.
            m_isMoving = ShouldMoveTowardsPlayer();

            // remember previous vector and if animal wants to turn 180 degrees, ignore it and wait some time (stops from jerking)
            if ((Vector3.Angle(lastMoveVector, moveDirection) > 120) && (!m_TryingToTurnBack.HasExpired()))
            {
                // The timer is started only once per turn attempt. While it has not expired, the
                // sharp turn is refused. Example: when heading north, a wish to go south is held
                // as north. Once the timer has expired, the new direction is accepted and the
                // timer stopped.
                if (!m_TryingToTurnBack.IsRunning())
                {
                    m_TryingToTurnBack.Start(1.0f);
                }
                moveDirection = lastMoveVector;
            }
            else
            {
                // if there is not 180 degree turn, stop the attempt timer and remember new vector
                m_TryingToTurnBack.Stop();
                lastMoveVector = moveDirection;
            }

            // At near-zero speed the animal faces the player directly, overriding any held
            // direction.
            if (moveSpeed < 0.01f)
            {
                moveDirection = Animal.NearestPlayerPosition - Animal.Position;
            }
        }

        /// <summary>
        /// Leaves attackAnimNumber as it was.
        /// </summary>
        private void CancelAttack()
        {
            Animal.Script.Animation.PlayAttack1Anim(false);
            Animal.Script.Animation.PlayAttack2Anim(false);
            Animal.Script.Animation.PlayAttack3Anim(false);
            state = State.CatchingPlayer;
        }

        public override void OnLeaveState()
        {
            // Clears any running attack before the six listeners attached on entry are removed.
            CancelAttack();

            Animal.Script.Animation.DetachAnimationEndListener("Attack1", OnAttackAnimEnd);
            Animal.Script.Animation.DetachAnimationEndListener("Attack2", OnAttackAnimEnd);
            Animal.Script.Animation.DetachAnimationEndListener("Attack3", OnAttackAnimEnd);

            Animal.Script.Animation.DetachSpecialEventListener("OnReceiveDamage1", OnReceiveDamage);
            Animal.Script.Animation.DetachSpecialEventListener("OnReceiveDamage2", OnReceiveDamage);
            Animal.Script.Animation.DetachSpecialEventListener("OnReceiveDamage3", OnReceiveDamage);

            m_LookForNewPathWatch.Stop();
        }

        public override bool CanJumpForUnstucking()
        {
            return true;
        }
    }
}
