namespace ylands
{
    /// <summary>
    /// Visual slot / body part.
    /// </summary>
    public enum VisualSlot
    {
        /// <summary>
        /// Invalid
        /// </summary>
        INVALID = -1,

        /// <summary>
        /// The item slots start at 0 and end at _ITEM_END. INVALID is -1 and lies outside the
        /// range.
        /// </summary>
        _BEGIN = 0,

        //
        // Items (slots)
        //
        _ITEM_BEGIN = _BEGIN,

        /// <summary>
        /// Weapons
        /// </summary>
        HANDS = _BEGIN,

        /// <summary>
        /// Torso
        /// </summary>
        BODY,

        /// <summary>
        /// To pot, hat and cap
        /// </summary>
        HEAD,

        /// <summary>
        /// To leg attachments
        /// </summary>
        LEGS,

        /// <summary>
        /// To shoes
        /// </summary>
        FEET,

        /// <summary>
        /// does not contradict itself with the HEAD and LEGS
        /// </summary>
        BACK,

        /// <summary>
        /// Both _END and _COUNT are 6 with these slots.
        /// </summary>
        _ITEM_END,

        _END = _ITEM_END,
        _COUNT = _END - _BEGIN,
    }
}
