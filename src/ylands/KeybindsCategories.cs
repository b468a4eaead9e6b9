/*
 * Groups ActionTrigger values into keybind categories once, in the static constructor, by reading
 * the category attribute on each enum field. Values whose names begin with '_' are skipped. Values
 * without the attribute go to _Unassigned. GetMembers hands out the same dictionary on every call.
 * Category titles are looked up through LanguageManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AssignToKeybindCategoryAttribute : System.Attribute {

            public KeybindCategory Category;
            public AssignToKeybindCategoryAttribute(KeybindCategory category) {
                this.Category = category;
            }
    }

    public static class KeybindCategoryMembers {
            /// <summary>
            /// Indexed by (int)KeybindCategory, so its order must follow that enum. A category
            /// value of 5 or more falls outside the array and throws.
            /// </summary>
            private static string[] CategoryNameLocalized = new string[]{
                "keybindingsCategories.general",
                "keybindingsCategories.placement",
                "keybindingsCategories.editor",
                "keybindingsCategories.movement",
                "keybindingsCategories.misc"
            };

            private static Dictionary<KeybindCategory, ActionTrigger[]> _members;

            static KeybindCategoryMembers() {
                var tempDict = new Dictionary<KeybindCategory, List<ActionTrigger>>();

                // Every category gets a list, so categories with no members map to empty arrays
                // rather than being missing.
                foreach(KeybindCategory c in EnumInfo<KeybindCategory>.Values) {
                    tempDict[c] = new List<ActionTrigger>();
                }

                var type = typeof(ActionTrigger);
                foreach(ActionTrigger k in EnumInfo<ActionTrigger>.Values) {
                    // Skips marker values such as _COUNT.
                    if(k.ToString()[0] == '_')
                        continue;

                    var cat = KeybindCategory._Unassigned;
                    // Reads the attribute from the enum field that has the same name as the value.
                    var attr = type.GetMember(k.ToString())[0].GetAttribute<AssignToKeybindCategoryAttribute>();
                    if(attr != null)
                        cat = attr.Category;

                    tempDict[cat].Add(k);
                }

                _members = new Dictionary<KeybindCategory, ActionTrigger[]>();
                foreach(var pair in tempDict) {
                    _members[pair.Key] = pair.Value.ToArray();
                }
            }

            public static Dictionary<KeybindCategory, ActionTrigger[]> GetMembers() {
                return _members;
            }

            public static string GetCategoryNameLocalized(KeybindCategory category) {
                return LanguageManager.Instance.GetTextValue(CategoryNameLocalized[(int)category]);
            }
    }
}
