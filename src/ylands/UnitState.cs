namespace ylands
{
    /// <summary>
    /// Indexes of the player's states; the same slots as YUnitState and YUnitStateDefinitions.Values.
    /// </summary>
    public enum UnitState
    {
        _BEGIN = YUnitState._BEGIN,
        HP = YUnitState.BODY_HP,
        HUNGER = YUnitState.HUNGER,
        THIRST = YUnitState.THIRST,
        STAMINA = YUnitState.DIGESTION,
        HYPOTERMIA = YUnitState.HYPOTHERMIA,
        OVERHEATING = YUnitState.OVERHEAT,
        HYDROPHOBIA = YUnitState.SUFFOCATION,
        _COUNT = YUnitState._END
    }
}
