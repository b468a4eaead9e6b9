using UnityEngine;


namespace ylands {
    // Access to keybindings that pertain to the active CController
    public static class Keybindings {
        public static Keybind Get(ActionTrigger a) {
            return CurrentBindings[(int)a];
        }

        public static Keybind[] CurrentBindings
        {
            get { return CurrentBindingSet.Bindings; }
        }

        /// <summary>
        /// Uses keyboard bindings in the starter scene or when no active controller exists;
        /// otherwise uses the active controller's set.
        /// </summary>
        public static BindingsBase CurrentBindingSet {
            get {
                BindingsBase set = KeyboardBindings.Instance;
                if(!g.IsInStarterScene) {
                    if(CSingleton<CControls>.Instance != null && CSingleton<CControls>.Instance.ActiveController != null) {
                        set = CSingleton<CControls>.Instance.ActiveController.BindingSet;
                    }
                } else {
                    set = KeyboardBindings.Instance;
                }

                return set;
            }
        }



        /// <summary>
        /// Returns a printable representation of the keybinding that belongs to a certain action trigger.
        /// </summary>
        /// <returns>
        /// String representation of keybinding.
        /// </returns>
        public static string StrRep(this ActionTrigger action) {
            string ans = Get(action).DisplayString;
            // Strips "Alpha" so digit keys display as "1" rather than "Alpha1". This also removes
            // the word from any custom name.
            ans = ans.Replace("Alpha", string.Empty);
            return ans;
        }
    }
}
