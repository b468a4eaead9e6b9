/*
 * Turns an entity into a trigger zone configured by its sign-post text, written as
 * "radius;zoneName". Any player collider that enters is reported to analytics with the entity's
 * Uid and the zone name.
 */
using UnityEngine;

namespace ylands {
    internal class CTutorialTrigger : MonoBehaviour {
        private Entity trigger;
        private float radius;
        private string zoneName;

        private void Start() {
            
            var script = GetComponent<CEntityScript>();
            // Without a CEntityScript the trigger removes itself.
            if (!script) {
                Destroy(this);
                return;
            }
            trigger = script.Entity;
            
	        SetText(trigger.GetSignPostText());
        }

        public void SignPostModule_TextChanged(string text) {
            SetText(text);
        }

        void OnTriggerEnter(Collider other)
        {
            var playerScript = other.GetComponent<CPlayerScript>();
            if (playerScript != null) {
                Analytics.ReportPlayerInZone(playerScript.Player, trigger.Uid, zoneName);
            }
        }

        internal void SetText(string text)
        {
            // Empty text keeps the current radius and zone name.
            if (string.IsNullOrEmpty(text)) {
                return;
            }

            var split = text.Split(';');
            // Example: "2.5;Beach" gives radius 2.5 and zone Beach; "abc" gives radius 1 and the
            // default zone name.
            if (split.Length == 0 || !float.TryParse(split[0], out radius)) {
                radius = 1f;
            }

            if (split.Length < 2 || string.IsNullOrEmpty(split[1])) {
                zoneName = "UNDEFINED TRIGGEER";
            } else {
                zoneName = split[1];
            }

            transform.localScale = new Vector3(radius, radius, radius);
        }
    }
}
