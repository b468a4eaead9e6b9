/*
 * A conditional transition that fires only after its condition has held for a set time. Triggers
 * starts a PassiveTimer with m_TimeToTrigger when the condition is true and no timer is running.
 * It reports true once the timer expires, stopping the timer so a new wait starts on the next true
 * condition.
 */
namespace ylands
{
    internal class YFSMTimedTransition : YFSMConditionalTransition
    {
        public enum Mode
        {
            // Start timer when condition succeeds, let it run further even if the condition fails.
            Instant,
            
            // Start timer when condition succeeds and reset it to zero when condition fails.
            Continuous
        }

        private Mode m_mode;
        private float m_TimeToTrigger;
        private PassiveTimer m_Timer;

        public YFSMTimedTransition(string name, TriggerCondition condition, YFSM.States toState, Mode mode, float timeToTrigger, YFSM fsm)
            : base(name, condition, toState, fsm)
        {
            m_mode = mode;
            m_TimeToTrigger = timeToTrigger;
            m_Timer = new PassiveTimer();
        }

        public YFSMTimedTransition(string name, TriggerCondition condition, Mode mode, float timeToTrigger, YFSM fsm)
          : base(name, condition, fsm)
        {
            m_mode = mode;
            m_TimeToTrigger = timeToTrigger;
            m_Timer = new PassiveTimer();
        }

        protected override bool Triggers(float deltaTime)
        {
            bool condition = Condition();
           
            if (condition)
            {
                if (!m_Timer.IsRunning())
                {
                    m_Timer.Start(m_TimeToTrigger);
                }
            }
            else
            {
                // Only Continuous mode stops the timer on a false condition. With a 2 second wait
                // and a condition true only at time 0, Instant still fires at 2, while Continuous
                // never fires.
                if (m_mode == Mode.Continuous)
                {
                    m_Timer.Stop();
                }
            }

            // Expiry is checked whatever the condition is now, so an Instant timer can fire while
            // the condition is false.
            if (m_Timer.HasExpired())
            {
                m_Timer.Stop();
                return true;
            }

            return false;
        }
    }
}
