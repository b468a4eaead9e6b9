/*
 * Holds a flat damage reduction per damage type and applies it by subtraction, with a floor on the
 * result.
 */
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    public struct DamageMitigation
    {
        public float Crushing;
        public float Slashing;
        public float Piercing;
        public float Energy;
        public float Fire;
        public float Cold;
        public float Explosive;

        public float GetMitigation(DamageType type)
        {
            // _BEGIN gives 0 silently. Any other unlisted type is reported through
            // CDebug.UnhandledCase and also gives 0.
            float val = 0;
            switch (type)
            {
                case DamageType.Crushing: val = Crushing; break;
                case DamageType.Slashing: val = Slashing; break;
                case DamageType.Piercing: val = Piercing; break;
                case DamageType.Energy: val = Energy; break;
                case DamageType.Fire: val = Fire; break;
                case DamageType.Cold: val = Cold; break;
                case DamageType.Explosive: val = Explosive; break;
                case DamageType._BEGIN: break;
                default:
                    CDebug.UnhandledCase(type);
                    break;
            }

            return val;
        }

        public void Mitigate(DamageType type, ref float damage)
        {
            // The result never drops below 1. Example: 10 damage with 4 mitigation gives 6, and
            // with 12 mitigation it gives 1. Even 0.5 damage with no mitigation is raised to 1.
            damage = Mathf.Max(damage - GetMitigation(type), 1.0f);
        }
    }
}
