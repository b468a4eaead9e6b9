using System.Collections.Generic;

/// <summary>
/// Represents a list of config variables that are required for a specific set
/// of machines.
/// </summary>
public class TrackedCvars
{
    /// <summary>
    /// All tracked cvars, on all machines. Used to list these cvars in the
    /// settings menu
    /// </summary>
    public static List<ConfigVariable> All {
        // Returns the list owned by GameConfig; _all is not used here.
        get { return GameConfig.TrackedCvars; }
    }

    static List<ConfigVariable> _all = null;
}
