/*
 * Expands bracketed commands in UI text and formats key bindings for display. PerformTextMagic
 * runs three passes in a fixed order: [NL] becomes a newline, [DBTXT] keys become localized text,
 * and [AT] names become the bound key. The other helpers turn an action trigger or KeyCode into a
 * readable key label, optionally coloured, and pick a random localized loading message.
 */
using UnityEngine;
using System;

namespace ylands
{
    public class CTextTools : MonoBehaviour
    {
        public enum ECommandType
        {
            ActionTrigger, 
            DatabaseText, 
            NewLine,
        }
        
        /// <summary>
        /// Indexed by ECommandType's integer value, so its order must match the enum.
        /// </summary>
        private static string[] s_CommandTypesStrings = { "AT", "DBTXT", "NL", };

        public static string PerformTextMagic(string text)
        {
            text = ReplaceCommandsSimple(text, ECommandType.NewLine, "\n"); 
            // Database text is expanded before action triggers, so localized strings can
            // themselves hold [AT] commands that the last pass resolves.
            text = ReplaceCommands(text, ECommandType.DatabaseText);
            text = ReplaceCommands(text, ECommandType.ActionTrigger);
            return text;
        }

        // Simple commands replaces straight up - ie: e.g. [NL]->\n
        private static string ReplaceCommandsSimple(string text, ECommandType commandType, string replaceString)
        {
            return text.Replace("["+s_CommandTypesStrings[(int) ECommandType.NewLine] +"]", replaceString);
        }

        // WOW what a hack :) I mean it works.. but still.
        private static string ReplaceCommands(string text, ECommandType commandType)
        {
            string commandTypeString = s_CommandTypesStrings[(int)commandType];
            string commandStarterString = "[" + commandTypeString + "]";

            // Caps the number of replacements, so the loop ends even if a replacement brings the
            // command back into the text.
            int searchIterationLimiter = 9999;

            while (text.Contains(commandStarterString) && searchIterationLimiter > 0)
            {
                // Trace for "Press [AT] JUMP [] now": the first loop collects " JUMP " up to the
                // next '[', and the second loop steps to the following ']' and past it. That gives
                // readString "[AT] JUMP []", and removing the command, "[]" and spaces leaves
                // "JUMP".
                int indexStart = text.IndexOf(commandStarterString);
                int indexEnd = indexStart + commandStarterString.Length;
                int newLineIndex = text.IndexOf("\n", indexEnd);
                // An argument ends at the next '[' or line break; with no line break, this large
                // value leaves the text length as the only limit.
                if (newLineIndex == -1)
                {
                    newLineIndex = 999999999;
                }

                string searchKey = string.Empty;

                while (indexEnd < text.Length && text[indexEnd] != '[' && indexEnd < newLineIndex)
                {
                    searchKey += text[indexEnd];
                    indexEnd++;
                }

                while (indexEnd < text.Length && indexEnd < newLineIndex)
                {
                    indexEnd++;
                    if (text[indexEnd] == ']')
                    {
                        indexEnd++;
                        break;
                    }
                }
                //                     move it by one '['
                int indiciesToRemove = indexEnd - indexStart;
                if (indexStart + indiciesToRemove > text.Length)
                {
                    indiciesToRemove--;
                }

                string readString = text.Substring(indexStart, indexEnd - indexStart);
                string cleanSearchKey = readString.Replace(commandStarterString, string.Empty);
                cleanSearchKey = cleanSearchKey.Replace("[]", string.Empty);
                cleanSearchKey = cleanSearchKey.Replace(" ", string.Empty);

                string replacementText = string.Empty;
                switch (commandType)
                {
                    case ECommandType.ActionTrigger:
                        replacementText = ActionTrigerToControlString(cleanSearchKey);
                        break;
                    case ECommandType.DatabaseText:
                        replacementText = ReplaceDbText(cleanSearchKey);
                        break;
                    case ECommandType.NewLine:
                        replacementText = "\n";
                        break;
                    default:
                        return text;
                }

                // Replace swaps every identical occurrence at once, and the next pass searches
                // again from the start for the first command still left.
                text = text.Replace(readString, replacementText);
                searchIterationLimiter--;
            }

            return text;
        }

        /// <summary>
        /// Case-sensitive exact match against the enum names; on a miss it returns false and leaves
        /// at as PRIMARY_ACTION.
        /// </summary>
        public static bool ActionTriggerForName(string actionTrigger, out ActionTrigger at)
        {
            at = ActionTrigger.PRIMARY_ACTION;
            int atIndex = Array.FindIndex(EnumInfo<ActionTrigger>.Names, x => x.Equals(actionTrigger));

            if (atIndex >= 0)
            {
                at = EnumInfo<ActionTrigger>.Values[atIndex];
                return true;
            }
            return false;
        }

        public static string ActionTrigerToControlString(string actionTrigger, bool plainFormat = false, bool improveReadability = true, bool useSecondaryBinding = false)
        {
            LanguageManager lm = LanguageManager.Instance;
            // The name must match an ActionTrigger name exactly; if it does not, the name itself is
            // returned, as an unknown text key is.
            int atIndex = Array.FindIndex(EnumInfo<ActionTrigger>.Names, x => x.Equals(actionTrigger));
            if (atIndex < 0)
            {
                return actionTrigger;
            }
            ActionTrigger at = EnumInfo<ActionTrigger>.Values[atIndex];

            AbstractKeyCode keycodeA;

            // Reads the secondary binding only when asked; otherwise the primary key is shown.
            if (useSecondaryBinding)
            {
                Keybind actionKeybind = Keybindings.Get(at);
                keycodeA = actionKeybind.Secondary.Key;
            }
            else
            {
                Keybind actionKeybind = Keybindings.Get(at);
                keycodeA = actionKeybind.Primary.Key;
            }

            string keyCodeString = string.Empty;

            // Mouse buttons get localized names; other keys use their own representation name.
            switch (keycodeA.AsKeyCode())
            {
                case KeyCode.Mouse0:
                    keyCodeString = lm.GetTextValue("general.mouseButtonDesc.left");
                    break;
                case KeyCode.Mouse1:
                    keyCodeString = lm.GetTextValue("general.mouseButtonDesc.right");
                    break;
                case KeyCode.Mouse2:
                    keyCodeString = lm.GetTextValue("general.mouseButtonDesc.middle");
                    break;
                case KeyCode.BackQuote:
                    keyCodeString = lm.GetTextValue("~");
                    break;
                default:
                    keyCodeString = keycodeA.GetRepName();
                    break;
            }

            if (improveReadability)
            {
                keyCodeString = ImproveKecodesReadability(keyCodeString);
            }
            if (plainFormat)
            {
                return keyCodeString;
            }
            // Wraps the label in brackets using Unity rich-text colour tags.
            return "<color=#74AA77FF>[</color><color=#339933>" + keyCodeString + "</color><color=#74AA77FF>]</color>";
        }

        public static string GetDirectKeycodeName(KeyCode keycode)
        {
            return ImproveKecodesReadability(keycode.ToString());
        }

        /// <summary>
        /// Examples: "Keypad5" becomes "#Num 5", "Alpha1" becomes "1" and "LeftShift" becomes "L
        /// Shift".
        /// </summary>
        private static string ImproveKecodesReadability(string keycode)
        {
            keycode = keycode.Replace("Keypad", "#Num ");
            keycode = keycode.Replace("Arrow", " Arrow");
            keycode = keycode.Replace("Alpha", string.Empty);
            keycode = keycode.Replace("Left", "L ");
            keycode = keycode.Replace("Right", "R ");
            return keycode;
        }

        private static string ReplaceDbText(string dbKey)
        {
            return g.LangManager.GetTextValue(dbKey);
        }

        public static string GetRandomBackToMMLoadingText()
        {
            // Random.Range with int arguments excludes the upper bound, so this picks a key
            // numbered from 1 to 10.
            return LanguageManager.Instance.GetTextValue("loadingScreen.backToMMText."+
                UnityEngine.Random.Range(1, 11));
        }
    }
}
