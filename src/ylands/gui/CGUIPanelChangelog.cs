/*
 * Loads the changelog text asset once, turns it into coloured rich text and shows it in a
 * scrollable text field. The first time the panel opens, ReadChangelogText loads the asset and
 * passes the text through AdjustText. AdjustText first runs AddAsterisks, which colours heading
 * lines and adds bullets to list lines, and then HiglightCategoryText, which colours known
 * bracketed category tags. After that a coroutine resets the scroll bar one frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public class CGUIPanelChangelog : CGUIPanel
    {
        public Text m_ContentText;
        public ScrollRect m_ScrollRect;
        public Scrollbar m_ScrollBar;

        private string m_ChangelogString;

        public CStarterScene m_SceneManager;

        /// <summary>
        /// Each name is matched only in its bracketed form, exactly and case-sensitively. For
        /// example "[Audio]" gets coloured but "audio" does not.
        /// </summary>
        List<string> m_Highlightables = new List<string>()
        {
        "Editor",
        "Feedback tracker",
        "Launcher",
        "Audio",
        "Installer",
        "Random encounters",
        "Gamepad",
        "Dedicated server"
        };

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            // The cached string makes loading happen on the first open only. A missing asset also
            // caches its placeholder, so a later open does not retry the load.
            if (open && string.IsNullOrEmpty(m_ChangelogString))
            {
                ReadChangelogText();
                StartCoroutine(ResetScrollBar());
            }
        }
        void ReadChangelogText()
        {
            TextAsset textFile = global::Base.Assets.AssetManager.Instance.Load("Changelog") as TextAsset;

            if (textFile != null)
            {
                m_ChangelogString = textFile.text;
            }
            else
            {
                m_ChangelogString = "CHANGELOG NOT FOUND";
            }

            m_ContentText.text = AdjustText(m_ChangelogString);
        }
        IEnumerator ResetScrollBar()
        {
            yield return null; // We got an NullReference after setting in OnOpenOrClose
            // The scroll position is reset only on that first open. Later opens keep wherever the
            // user left it.
            m_ScrollBar.value = 1.0f;
        }
        private string AdjustText(string text)
        {
            text = AddAsterisks(text);
            text = HiglightCategoryText(text);
            return text;
        }
        private string HiglightCategoryText(string text)
        {
            foreach (var highlightable in m_Highlightables)
            {
                // For example "[Gamepad]" becomes "<color=#FCC390>[Gamepad]</color>". Every
                // occurrence in the text is replaced.
                text = text.Replace("[" + highlightable + "]", "<color=#FCC390>[" + highlightable + "]</color>");
            }
            return text;
        }
        private string ColorizeStringPart(string sourceText, string strPart, string strColor)
        {
            return sourceText.Replace( strPart, ( "<color="+ strColor + ">"+ strPart + "</color>"));
        }
        string AddAsterisks(string text)
        {
            // Splitting on '\n' leaves a trailing '\r' on CRLF text, so lines that are only "\r"
            // or " \r" are cleared to count as blank in the checks below.
            var tmpArray = text.Split('\n');

            for (int i = 0; i < tmpArray.Length; i++)
            {
                if (tmpArray[i].Equals("\r") || tmpArray[i].Equals(" \r"))
                {
                    tmpArray[i] = string.Empty;
                }
            }

            // The first two lines are coloured as the heading.
            tmpArray[0] = "<color=#E08D25>" + tmpArray[0] + "</color>";
            tmpArray[1] = "<color=#E08D25>" + tmpArray[1] + "</color>";
            // Index 2 is skipped. A non-empty line with at least one non-empty neighbour gets a
            // bullet. A non-empty line between two blank lines is coloured as a heading instead.
            // For example, in "", "Fixes", "" the word Fixes becomes a heading, while in "Fixes",
            // "a", "b" the line "a" gets a bullet. A bullet prefix leaves a line non-empty, so it
            // does not change the emptiness checks for the next index.
            for (int i = 3; i < tmpArray.Length; i++)
            {
                if (i < tmpArray.Length - 1 && !string.IsNullOrEmpty(tmpArray[i]))
                {
                    if (!string.IsNullOrEmpty(tmpArray[i - 1]) || !string.IsNullOrEmpty(tmpArray[i + 1]))
                    {
                        tmpArray[i] = "<color=#E08D25>*</color> " + tmpArray[i];
                    }
                }
                if (i < tmpArray.Length - 1 && !string.IsNullOrEmpty(tmpArray[i]) && string.IsNullOrEmpty(tmpArray[i - 1]) && string.IsNullOrEmpty(tmpArray[i + 1]))
                {
                    tmpArray[i] = "<color=#E08D25>" + tmpArray[i] + "</color>";
                }
            }

            // The last element always gets a bullet, whatever its content and even when it is
            // empty.
            tmpArray[tmpArray.Length - 1] = "<color=#E08D25>*</color> " + tmpArray[tmpArray.Length - 1];

            string finalString = string.Empty;
            foreach (var str in tmpArray)
            {
                // Every element, the last one included, is followed by "\n".
                finalString += (str + "\n");
            }

            return finalString;
        }
		public void OnClose()
		{
			// Closing returns to whichever panel came before in the panel manager's history.
			g.PanelManager.GoBackInPanelSuccession();
		}
	}
}
