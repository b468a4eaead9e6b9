using System;

namespace ylands
{
    /// <summary>
    /// One tutorial hint: the trigger that brings it up, the codex topic it opens, and either
    /// whether any object fires it or the prototype ids that do. Whether the player has read it
    /// is kept in the user's config.
    /// </summary>
    public abstract class TutorialHintEntry
    {
        readonly string m_TriggerName;
        readonly string m_CodexTopicId;
        readonly bool m_AnyPrototype;
        readonly int[] m_PrototypeIds;
        readonly TypedConfigVariable<bool> m_Read;

        protected TutorialHintEntry(string triggerName, string codexTopicId, bool anyPrototype)
            : this(triggerName, codexTopicId, anyPrototype, null)
        {
        }

        protected TutorialHintEntry(string triggerName, string codexTopicId, int[] prototypeIds)
            : this(triggerName, codexTopicId, false, prototypeIds)
        {
        }

        TutorialHintEntry(string triggerName, string codexTopicId, bool anyPrototype, int[] prototypeIds)
        {
            m_TriggerName = triggerName;
            m_CodexTopicId = codexTopicId;
            m_AnyPrototype = anyPrototype;
            m_PrototypeIds = prototypeIds;
            m_Read = GameConfig.FindOrCreateVariable("tutorialHints.read." + GetType().Name, false, ConfigVariableFlags.SaveToUserConfig);
        }

        public string TriggerName { get { return m_TriggerName; } }

        public string CodexTopicId { get { return m_CodexTopicId; } }

        /// <summary>
        /// True for the hint's trigger with any prototype when the hint takes any, otherwise only
        /// with one of its listed prototypes.
        /// </summary>
        public bool Matches(string triggerName, AssetID prototypeId)
        {
            if (triggerName != m_TriggerName)
            {
                return false;
            }
            if (m_PrototypeIds == null)
            {
                return m_AnyPrototype;
            }
            return Array.IndexOf(m_PrototypeIds, (int)prototypeId) >= 0;
        }

        /// <summary>
        /// Whether the items decide: a hint for any prototype needs one item, a hint with listed
        /// prototypes needs each of them.
        /// </summary>
        public bool IsPossessed(Item[] items)
        {
            if (m_PrototypeIds == null)
            {
                return m_AnyPrototype && Array.Exists(items, item => item != null);
            }
            return Array.TrueForAll(m_PrototypeIds, id => Array.Exists(items, item => item != null && (int)item.Prototype.ID == id));
        }

        public bool IsMarkedRead()
        {
            return m_Read.Value;
        }

        public void MarkAsRead()
        {
            m_Read.Value = true;
        }

        public void ResetReadState()
        {
            m_Read.Value = false;
        }
    }
}
