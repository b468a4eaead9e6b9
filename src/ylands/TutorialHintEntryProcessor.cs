using System;
using System.Collections.Generic;
using System.Linq;

namespace ylands
{
    /// <summary>
    /// The tutorial hints of the game (every TutorialHintEntry class, see
    /// tutorialHints/TutorialHintEntriesImplementation.cs), picked for the events that show them.
    /// </summary>
    public static class TutorialHintEntryProcessor
    {
        public const string ItemsPossessedTrigger = "ItemsPossessed";

        static List<TutorialHintEntry> _entries;

        /// <summary>
        /// One instance of each hint class, built on first use.
        /// </summary>
        static List<TutorialHintEntry> Entries
        {
            get
            {
                if (_entries == null)
                {
                    _entries = typeof(TutorialHintEntry).Assembly.GetTypes()
                        .Where(type => type.IsSubclassOf(typeof(TutorialHintEntry)) && !type.IsAbstract)
                        .Select(type => (TutorialHintEntry)Activator.CreateInstance(type, true))
                        .ToList();
                }
                return _entries;
            }
        }

        /// <summary>
        /// The unread hints that the trigger brings up for the prototype; empty when there are
        /// none.
        /// </summary>
        public static List<TutorialHintEntry> GetHintEntry(string triggerName, AssetID prototypeId, string entityName)
        {
            return Entries.Where(entry => !entry.IsMarkedRead() && entry.Matches(triggerName, prototypeId)).ToList();
        }

        public static TutorialHintEntry GetHintEntryByTopicId(string topicId)
        {
            return Entries.FirstOrDefault(entry => string.Equals(entry.CodexTopicId, topicId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Brings up the unread hints whose items the local player now holds.
        /// </summary>
        public static void CheckItemPossessedHints()
        {
            Player player = g.Player;
            if (player == null)
            {
                return;
            }

            foreach (TutorialHintEntry entry in Entries)
            {
                if (entry.TriggerName == ItemsPossessedTrigger && !entry.IsMarkedRead() && entry.IsPossessed(player.Inventory.Slots))
                {
                    gui.g.YCanvasGUI.m_TutorialHintPanel.ShowHint(ItemsPossessedTrigger);
                }
            }
        }

        public static void ResetHintReadState()
        {
            foreach (TutorialHintEntry entry in Entries)
            {
                entry.ResetReadState();
            }
        }
    }
}
