using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
    /// <summary>
    /// Pool of sanitized slot models by key, so a model shown in a slot is built and sanitized
    /// once and reused after its slot lets it go.
    /// </summary>
    public static class YGuiSlotGoCache
    {
        static readonly Dictionary<SlotGoKey, Stack<CachedSlotGo>> _free = new Dictionary<SlotGoKey, Stack<CachedSlotGo>>();

        /// <summary>
        /// Returns a free model for the key, or builds one from the key's prefab. An invalid key
        /// gives an entry without an object.
        /// </summary>
        public static CachedSlotGo AcquireSanitized(SlotGoKey key)
        {
            Stack<CachedSlotGo> free;
            if (_free.TryGetValue(key, out free))
            {
                while (free.Count > 0)
                {
                    CachedSlotGo cached = free.Pop();
                    // Models parented under a scene that was unloaded are gone.
                    if (cached.Go)
                    {
                        cached.Go.SetActive(true);
                        return cached;
                    }
                }
            }

            GameObject go = null;
            if (key.Prefab.IsValid)
            {
                go = Object.Instantiate(key.Prefab.Prefab);
                key.Adornments.AdornIfEnabled(go);
                YGuiUtility.SanitizeGuiGo(go);
            }
            return new CachedSlotGo(key, go);
        }

        /// <summary>
        /// Takes a model back from its slot: it is hidden, detached and kept for the next slot
        /// that shows the same key.
        /// </summary>
        public static void ReleaseSanitized(CachedSlotGo cached)
        {
            if (!cached.Go)
            {
                return;
            }

            cached.Go.SetActive(false);
            cached.Go.transform.SetParent(null, false);

            Stack<CachedSlotGo> free;
            if (!_free.TryGetValue(cached.Key, out free))
            {
                free = new Stack<CachedSlotGo>();
                _free.Add(cached.Key, free);
            }
            free.Push(cached);
        }
    }
}
