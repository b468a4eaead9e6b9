/*
 * Two trigger firing modes, each with a ScriptAttribute display name; the first is zero and so the
 * default.
 */
namespace ylands.scripts
{
    /// <summary>
    /// Defines TriggerZoneBehaviour
    /// </summary>
    public enum TriggerZoneBehaviour
    {
        [ScriptAttribute(Name = "Fire each time trigger object enter/exit zone", Description = "")]
        FireEachTimeTriggerObjectEnter,

        [ScriptAttribute(Name = "Do not fire if another object is in trigger zone", Description = "")]
        DoNotFireIfAnotherObjectIsInTriggerZone
    }
}
