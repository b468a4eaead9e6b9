/*
 * Numbers all player game-logic properties in one range made of three consecutive blocks, states,
 * attributes and misc. Each block is bracketed by _BEGIN and _END markers, and each block's begin
 * equals the previous block's end.
 */
namespace ylands
{
    /// <summary>
    /// Player game logic properties.
    /// </summary>
    /// <remarks>
    /// Do not reorder, serialized as uint8.
    /// </remarks>
    public enum PlayerProperties
    {
        _BEGIN=0,

        _STATES_BEGIN=_BEGIN,
        /// <summary>
        /// States pair each value with its maximum, so values take even numbers and maxima odd
        /// ones, for example HUNGER 2 and HUNGER_MAX 3; _STATES_END is 14.
        /// </summary>
        HP=_STATES_BEGIN,
        HP_MAX,
        HUNGER,
        HUNGER_MAX,
        THIRST,
        THIRST_MAX,
        DIGESTION,
        DIGESTION_MAX,
        HYPOTHERMIA,
        HYPOTHERMIA_MAX,
        OVERHEAT,
        OVERHEAT_MAX,
        SUFFOCATION,
        SUFFOCATION_MAX,
        _STATES_END,

        /// <summary>
        /// Attributes run from 14 to 40 in the same order as PlayerAttribute, so each equals that
        /// attribute plus 14; RESISTANCE_FIRE is 24 there and 38 here.
        /// </summary>
        _ATTRIBUTES_BEGIN=_STATES_END,
        WARMTH_FACTOR_AIR=_ATTRIBUTES_BEGIN,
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
        RESISTANCE_CRUSHING,
        RESISTANCE_SLASHING,
        RESISTANCE_PIERCING,
        RESISTANCE_ENERGY,
        RESISTANCE_FIRE,
        RESISTANCE_COLD,
        RESISTANCE_EXPLOSIVE,
        _ATTRIBUTES_END,

        _MISC_BEGIN=_ATTRIBUTES_END,
        OVERHEAT_GUI_VISUAL =_MISC_BEGIN,
        HYPOTERMIA_GUI_VISUAL,
        PRIVILEGE_ACCESS_LEVEL,
        SPEED_HACK,
        EQUIP_SLOTS_LOCKS,


        /// <summary>
        /// Yland id of the interior model in which the player is currently located. Export only.
        /// </summary>
        INTERIOR_ID,

        _MISC_END,

        /// <summary>
        /// _END is 47, so _COUNT is 47 and every value is below 256.
        /// </summary>
        _END=_MISC_END,
        _COUNT=_END-_BEGIN
    }
}
