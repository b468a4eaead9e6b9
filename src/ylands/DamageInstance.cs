/*
 * Carries one hit's damage type, cause, amount and optional source entity; Create fills all four
 * fields in one call.
 */
using UnityEngine;

namespace ylands
{
    public class DamageInstance
    {
        public DamageType Type;
        public DamageCause Cause;
        public float Damage;

        // Can be capsule, player, projectile, explosion or null if unknown
        public Entity Source;
    }

    public static class DamageInstanceUtility
    {
        /// <summary>
        /// Source stays null when the caller does not pass one.
        /// </summary>
        public static DamageInstance Create(DamageType type, DamageCause cause, float damage, Entity source = null)
        {
            return new DamageInstance() { Type = type, Cause = cause, Damage = damage, Source = source };
        }
    }
}
