/*
 * Numbers player attributes from 0; plain attributes take 0 to 19 and resistances follow as a
 * separate block. The order matches the attribute block of PlayerProperties, where each value is
 * 14 higher.
 */
namespace ylands
{
    /// <summary>
    /// Player attributes.
    /// </summary>
    public enum PlayerAttribute
    {
        _BEGIN = 0,

        WARMTH_FACTOR_AIR = _BEGIN,
        WARMTH_FACTOR_WATER,
        SPEED_FACTOR_WALKING,
        SPEED_FACTOR_SWIMMING,
        SPEED_FACTOR_FLYING,
        FLYING,
        IGNORED_BY_ANIMALS,
        CANNOT_DIE_BY_OVERHEATING,
        CANNOT_DIE_BY_FREEZING,
        CANNOT_DIE_BY_HUNGER,
        CANNOT_DIE_BY_THIRST,
        CANNOT_DIE_BY_SUFFOCATION,
        CANNOT_DIE_BY_DAMAGE,
        INVINCIBLE,
        SEE_GAME_LOGIC,
        CATALOGUE,
        LIGHT_GLOW,
        ATTACK_MULTIPLIER,
        CRAFTING_APTITUDE,
        BUSY_FLYING,

        /// <summary>
        /// _RESISTANCES_BEGIN and _RESISTANCES_END bracket the seven resistances, 20 to 26, so a
        /// loop from begin to end visits each one once.
        /// </summary>
        _RESISTANCES_BEGIN,
        RESISTANCE_CRUSHING = _RESISTANCES_BEGIN,
        RESISTANCE_SLASHING,
        RESISTANCE_PIERCING,
        RESISTANCE_ENERGY,
        RESISTANCE_FIRE,
        RESISTANCE_COLD,
        RESISTANCE_EXPLOSIVE,
        _RESISTANCES_END,

        [HideInEditor]
        _END = _RESISTANCES_END,
        /// <summary>
        /// _END equals _RESISTANCES_END, so _COUNT is 27 and the resistances are the last block.
        /// </summary>
        _COUNT = _END - _BEGIN
    }
}
