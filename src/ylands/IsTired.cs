/*
 * Succeeds while the game clock lies within the animal's sleep window, which is read from its
 * prototype and kept in fields.
 */
using UnityEngine;

namespace ylands
{
    /// <summary>
    /// A conditional node that checks if an animal is tired (e.g. it's sleeping time).
    /// </summary>
    public class IsTired : Leaf
    {
        private YSunRelativeTime _startingSleep;
        private YSunRelativeTime _endingSleep;

        public IsTired(Animal animal) : base(animal){}

        public override void OnInitialize()
        {
            // Each field is read only while it is null, so it keeps the first non-null value it
            // gets.
            if (_startingSleep == null)
            {
                _startingSleep = _animal.Prototype.Behaviour.Idle.startingSleep;
            }
            if (_endingSleep == null)
            {
                _endingSleep = _animal.Prototype.Behaviour.Idle.endingSleep;
            }
        }

        public override Behaviour.BehaviourState Update()
        {
            bool isSleepingTime = CSingleton<CGameTimeManager>.Instance.IsCurrentTimeInRange(_startingSleep, _endingSleep);
            
            if (isSleepingTime)
            {
                return Behaviour.BehaviourState.SUCCESS;
            }
            return Behaviour.BehaviourState.FAILURE;
        }
    }
}
