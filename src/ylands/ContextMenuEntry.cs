/*
 * Base class for editor context-menu entries. Each subclass supplies a Process action and a bit
 * mask of activation flags. The menu passes the flags that currently hold to ActivationsCondsMet
 * to decide whether the entry is active. The display text is looked up once at construction.
 */
using System;

namespace ylands
{
    public abstract class ContextMenuEntry
    {
        #region Activation conditions
        public enum EActivationFlags
        {
            NEVER = 0x00000000,
            ALWAYS = 0x00000001,
            ANY_OBJECT_SELECTED = 0x00000002,
            SINGLE_OBJECT_SELECTED = 0x00000004,
            MULTIPLE_OBJECTS_SELECTED = 0x00000008,
            OBJECT_IN_CLIPBOARD = 0x00000010,
            POS_STORED_IN_CLIPBOARD = 0x00000020,
            ROT_STORED_IN_CLIPBOARD = 0x00000040,
            AT_LEAST_ONE_GROUP_SELECTED = 0x00000080,
        }

        private string m_DisplayTextKey;

        protected ContextMenuEntry(string name)
        {
            // The name is a language key; the field stores the translated text in upper case, not
            // the key itself.
            m_DisplayTextKey = g.LangManager.GetTextValue(name).ToUpper();
        }

        /// <summary>
        /// ALWAYS short-circuits to true. Otherwise every flag the entry requires must also be set
        /// in activeFlags. For example, 0x22 (POS_STORED_IN_CLIPBOARD | ANY_OBJECT_SELECTED)
        /// against activeFlags 0x02 fails on 0x20. An entry that keeps the default mask 0 requires
        /// nothing and passes.
        /// </summary>
        public bool ActivationsCondsMet(uint activeFlags)
        {
            if (FlagIsTrue(EActivationFlags.ALWAYS)) return true;
            if (FlagIsTrue(EActivationFlags.NEVER)) return false;
            foreach (EActivationFlags myFlag in Enum.GetValues(typeof(EActivationFlags)))
            {
                if (FlagIsTrue(myFlag) && (activeFlags & (uint)myFlag) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tests the entry's own mask, not the active flags passed by the menu.
        /// </summary>
        private bool FlagIsTrue(EActivationFlags flag)
        {
            return (ActivationFlags & (uint)flag) != 0;
        }
        #endregion

        #region Virtual functionality methods
        public abstract void Process();
        public virtual bool ShowDisabledWhenNonActive => false;
        public virtual bool CloseAfterProcess => true;
        protected virtual uint ActivationFlags => 0;
        #endregion

        #region Display

        public string DisplayNameLoc => m_DisplayTextKey;
        public virtual string HotkeyName => string.Empty;


        #endregion

        
    }


}
