/*
 * Groups key bindings into categories, with _Unassigned as the last value.
 */
using UnityEngine;

namespace ylands
{
    public enum KeybindCategory
    {
        General,
        Placing,
        Editor,
        Movement,
        Misc,
        Hidden,
        _Unassigned
    }
}
