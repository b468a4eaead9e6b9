namespace ylands
{
    /// <summary>
    /// Melee attack animation type, which can vary for different attack assets
    /// </summary>
    public enum MeleeAttackAnimationType{
        /// <summary>
        /// Melee attack animation chosen by the attack asset.
        /// </summary>
        Default,
        Blunt,
        Pierce
    }
}
