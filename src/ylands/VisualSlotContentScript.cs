/*
 * Base MonoBehaviour for visual slot content; OnActivate is an empty hook that subclasses may
 * override.
 */
using UnityEngine;

namespace ylands
{
    public abstract class VisualSlotContentScript : MonoBehaviour
    {
        protected VisualSlotContentScript()
        {
        }

        public virtual void OnActivate(Item self, Player owner)
        {
        }
    }
}
