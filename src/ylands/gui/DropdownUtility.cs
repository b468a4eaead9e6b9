/*
 * Extension methods that attach a typed payload to Unity dropdown options and find options by that
 * payload. CreateOption wraps the payload in a private option subclass. The Get methods cast back
 * and throw when an option does not carry the requested payload type, while the Try and Find
 * methods skip such options. ForceDirtyValue and MatchCaptionTextToSelection adjust the selection
 * and the caption, and the quality-level helpers at the end use both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public static class DropdownUtility
    {
        /// <summary>
        /// A single shared placeholder option that ForceDirtyValue adds and then removes again.
        /// </summary>
        private static readonly Dropdown.OptionData kDummyOption = new Dropdown.OptionData("dummy");

        private class DropdownOptionDataEx<T> : Dropdown.OptionData
        {
            public T			payload;

            public				DropdownOptionDataEx(string text = "", T payload = default(T), Sprite sprite = null) : base(text, sprite)
            {
                this.payload = payload;
            }
        }

        public static Dropdown.OptionData	CreateOption<T>(string text, T payload, Sprite sprite = null)
        {
            return new DropdownOptionDataEx<T>(text, payload, sprite);
        }

        public static T		GetPayload<T>(this Dropdown.OptionData option)
        {
            // This is a direct cast, so it throws InvalidCastException unless the option was made
            // by CreateOption with exactly the same T.
            DropdownOptionDataEx<T> ex = (DropdownOptionDataEx<T>) option;
            return ex.payload;
        }

        public static T				GetOptionPayload<T>(this Dropdown drop, int index)
        {
            DropdownOptionDataEx<T> option	= (DropdownOptionDataEx<T>) drop.options[index];
            return option.payload;
        }

        public static T				GetValuePayload<T>(this Dropdown drop)
        {
            return drop.GetOptionPayload<T>(drop.value);
        }

        public static bool			TryGetOptionPayload<T>(this Dropdown drop, int index, out T payload)
        {
            // An index at or past the end of the list, or an option without a T payload, returns
            // false with default(T).
            if (index < drop.options.Count)
            {
                DropdownOptionDataEx<T> data = drop.options[index] as DropdownOptionDataEx<T>;
                if (data != null)
                {
                    payload = data.payload;
                    return true;
                }
            }

            payload = default(T);
            return false;
        }

        public static int			FindOptionByPayload<T>(this Dropdown drop, Predicate<T> predicate)
        {
            for (int i = 0; i < drop.options.Count; i++)
            {
                DropdownOptionDataEx<T> data = drop.options[i] as DropdownOptionDataEx<T>;
                if (data != null && predicate(data.payload))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Without a comparer, EqualityComparer&lt;T&gt;.Default is used. The first matching index
        /// is returned, and -1 means no option carries the needle.
        /// </summary>
        public static int			FindOptionByPayload<T>(this Dropdown drop, T needle, IEqualityComparer<T> comparer = null)
        {
            if (comparer == null)
            {
                comparer = EqualityComparer<T>.Default;
            }

            for (int i = 0; i < drop.options.Count; i++)
            {
                DropdownOptionDataEx<T> data = drop.options[i] as DropdownOptionDataEx<T>;
                if (data != null && comparer.Equals(data.payload, needle))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Adds the placeholder, selects it, then pops it. This leaves value on an index that no
        /// real option has, so a later assignment of any real index counts as a change.
        /// </summary>
        public static void ForceDirtyValue(this Dropdown drop)
        {
            drop.options.Add(kDummyOption);
            drop.value = drop.options.Count - 1;
            drop.options.PopBack();
        }

        public static void MatchCaptionTextToSelection(this Dropdown drop)
        {
            // This bound check matters after ForceDirtyValue, which leaves value pointing past the
            // last option.
            if (drop.value < drop.options.Count)
            {
                drop.captionText.text = drop.options[drop.value].text;
            }
        }

        /// <summary>
        /// Fills the dropdown with the quality levels from maxLevel down to the lowest (0), each
        /// option carrying its level as payload.
        /// </summary>
        public static void InitializeDropdown(this Dropdown drop, int maxLevel)
        {
            drop.ClearOptions();
            // For example, maxLevel 2 adds levels 2, 1 and 0, so index 0 holds the highest level.
            // A negative maxLevel leaves the list empty.
            for (int level = maxLevel; level >= 0; level--)
            {
                drop.options.Add(CreateOption(LocalizeExt.LocalizeBase("gui.configMenu.GFXSettings.quality." + (GfxQualityPresetLevel)level), level));
            }
        }

        /// <summary>
        /// Selects the option that carries the level. A level that no option carries (-1 for
        /// custom settings) leaves nothing selected and the caption empty.
        /// </summary>
        public static void SetDropdownValue(this Dropdown drop, int level)
        {
            // The option is found by payload rather than by index, because the options are stored
            // in descending level order.
            int index = drop.FindOptionByPayload(level);
            if (index < 0)
            {
                drop.ForceDirtyValue();
                drop.captionText.text = string.Empty;
                return;
            }
            drop.value = index;
            drop.MatchCaptionTextToSelection();
        }
    }
}
