/*
 * Binds one action to a primary and a secondary key state. Event queries test ActionTriggerEvent
 * flags on both keys, so either key can fire the action, and State is true while either is held.
 * DisplayString prefers CustomName, then the primary key, then the secondary.
 */
using UnityEngine;

namespace ylands {
    public struct Keybind {
        public TrackedKeyState Primary;
        public TrackedKeyState Secondary;
        public string CustomName;

        public Keybind(AbstractKeyCode primary = default(AbstractKeyCode), AbstractKeyCode secondary = default(AbstractKeyCode), string customName = "") {
            this.Primary = new TrackedKeyState(primary);
            this.Secondary = new TrackedKeyState(secondary);
            this.CustomName = customName;
        }
        public bool this[ActionTriggerEvent evt] {
            get { return this.TestEvent(evt); }
        }

        public bool TestEvent(ActionTriggerEvent evt) {
            // TestEvent needs every bit of evt within a single key's flags. For DOWN|TAP, one key
            // must carry both. TestAny is satisfied by any bit on either key.
            return ((Primary.Event & evt) == evt) || ((Secondary.Event & evt) == evt);
        }

        public bool TestAny(ActionTriggerEvent evt) {
            return ((Primary.Event & evt) != 0) || ((Secondary.Event & evt) != 0);
        }

        public bool Up { get { return TestEvent( ActionTriggerEvent.UP); } }
        public bool Down { get { return TestEvent(ActionTriggerEvent.DOWN); } }
        public bool Tap { get { return TestEvent(ActionTriggerEvent.TAP); } }
        public bool Press { get { return TestEvent(ActionTriggerEvent.PRESS_START); } }
        public bool PressEnd { get { return TestEvent(ActionTriggerEvent.PRESS_END); } }
        public bool State { get { return this.Primary.State || this.Secondary.State; } }

        public bool UiGetKeyDown() { return this.Primary.Key.GetDown() || this.Secondary.Key.GetDown(); }


        public string DisplayString {
            get {
                var k = Primary.Key;
                AbstractKeyCode k2 = Secondary.Key;
                // Returns "??" when neither key is bound.
                if(k.IsEmpty && k2.IsEmpty)
                    return "??";

                // Falls back to the secondary key when only that one is bound.
                if(k.IsEmpty) {
                    k = k2;
                    k2 = default(AbstractKeyCode);
                }

                if(string.IsNullOrEmpty(CustomName))
                    return k.GetRepName();
                else
                    return CustomName;
            }
        }
    }
}
