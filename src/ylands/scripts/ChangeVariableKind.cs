namespace ylands.scripts
{
    /// <summary>
    /// Describes the kind of Change Variable.
    ///</summary>
    public enum ChangeVariableKind
    {
        /// <summary>
        /// Specified values will be added into user variables, which have the name.
        /// </summary>
        [ScriptAttribute(Name = "Adjust by following values", Description = "Current values will be increased/decreased by values specified below")]
        Delta,

        /// <summary>
        /// Value at user variables will be replaced with specified values.
        /// </summary>
        [ScriptAttribute(Name = "Set to following values", Description = "Current values will be set exactly to values specified below")]
        Absolute
    }
}
