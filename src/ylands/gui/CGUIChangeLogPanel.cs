/*
 * Singleton panel that shows a change log read from the "ChangeLog" text asset. Start loads the
 * text, checks whether it was already seen, and splits it into per-build entries. Being seen is
 * tracked in PlayerPrefs as the last-write time of Resources/ChangeLog.txt under the data path.
 * Show activates the content and records that time, ShowIfNotSeen shows only when the stored time
 * differs, and a close action during input processing calls Hide, which pops this input sink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ylands;
using ylands.gui;

namespace ylands.gui
{
public class CGUIChangeLogPanel : global::CSingleton<CGUIChangeLogPanel> , InputSink
{
    public GameObject m_Content;

    private string m_RawText;
    private bool m_DidSee;

    private List<string> m_BuildTexts = new List<string>();

    void Awake()
    {
        SingletonInit(this, true, true);
        m_Content.SetActive(false);
    }

    void OnDestroy()
    {
        SingletonDestroy();
    }

    void Start()
    {
        m_RawText = GetChangeLogContent();

        m_DidSee = HasSeen(m_RawText);

        string[] lines = m_RawText.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);
        m_BuildTexts = SeparateBuilds(lines);

        string tmpColor = string.Empty;
        foreach (var buildText in m_BuildTexts)
        {
            tmpColor += buildText + "\n\n";
        }
    }

    /// <summary>
    /// Lines starting with "[BUILD" open a new entry, and lines containing [NEW] or [FIX] gather
    /// upper-cased bullets with the tag removed. Tagged lines before the first build header are
    /// discarded, and a line holding both tags counts only as new. For example, "[BUILD 1]", "[NEW]
    /// add x" gives "[u][BUILD 1][/u]\n\nNEW\n\n*  ADD X\n".
    /// </summary>
    private List<string> SeparateBuilds(string[] lines)
    {
        List<string> res = new List<string>();
        string lastNew = string.Empty;
        string lastFix = string.Empty;
        string lastBuild = string.Empty;
        bool shouldSave = false;
        bool finished = false;
        // The loop runs one step past the last line so the final build is saved on that extra
        // pass.
        for (int i = 0; i <= lines.Length; i++)
        {
            finished = i == lines.Length;
            shouldSave = finished || lines[i].StartsWith("[BUILD");

            if (shouldSave)
            {
                if (!string.IsNullOrEmpty(lastBuild))
                {
                    string tmpBuild = "[u]" + lastBuild + "[/u]";
                    if (!string.IsNullOrEmpty(lastNew))
                    {
                        tmpBuild += "\n\nNEW\n\n" + lastNew;
                    }

                    if (!string.IsNullOrEmpty(lastFix))
                    {
                        tmpBuild += "\n\nFIXED\n\n" + lastFix;
                    }

                    res.Add(tmpBuild);
                }

                if (!finished)
                {
                    lastBuild = lines[i];
                    lastNew = string.Empty;
                    lastFix = string.Empty;
                }
            }

            if (!finished)
            {
                if (lines[i].Contains("[NEW]"))
                {
                    lastNew += "* " + lines[i].Replace("[NEW]", string.Empty).ToUpper() + "\n";
                }
                else if (lines[i].Contains("[FIX]"))
                {
                    lastFix += "* " + lines[i].Replace("[FIX]", string.Empty).ToUpper() + "\n";
                }
            }
        }

        return res;
    }

    public void ShowIfNotSeen()
    {
        if (!m_DidSee)
        {
            Show();
        }
    }

    public void Show()
    {
        m_Content.SetActive(true);

        MarkSeen(m_RawText);
    }

    public void Hide()
    {
        g.InputFocus.PopSink( this );
        m_Content.SetActive(false);
    }

    private string GetChangeLogContent()
    {
        TextAsset logAsset = Base.Assets.AssetManager.Instance.Load("ChangeLog") as TextAsset;
        return logAsset.text;
    }

    private string ColorCodeString(string str)
    {
        str = str.Replace("[BUILD]", "[u]BUILD[/u]");
        str = str.Replace("[NEW]", "[b]NEW[/b]");

        return str;
    }

    private void MarkSeen(string text)
    {
        FileInfo f = new FileInfo(Application.dataPath + "/Resources/ChangeLog.txt");
        PlayerPrefs.SetString("LAST_NEW_CHANGELOG_WRITETIME", f.LastWriteTimeUtc.ToString());
    }

    /// <summary>
    /// Returns true only when the stored string equals the file's current UTC write time as text,
    /// so any change to the file makes the panel count as unseen again.
    /// </summary>
    private bool HasSeen(string text)
    {
        FileInfo f = new FileInfo(Application.dataPath + "/Resources/ChangeLog.txt");
        string seen = PlayerPrefs.GetString("LAST_NEW_CHANGELOG_WRITETIME", string.Empty);
        if (seen != f.LastWriteTimeUtc.ToString())
            return false;

        return true;
    }

    #region Implements InputSink

    bool InputSink.HasCursor => true;

    void InputSink.OnFocusChange( InputSinkFocusChange isfc )
	{
	}

	/// <summary>
	/// The close action hides the panel and pops this sink from input focus.
	/// </summary>
	bool InputSink.ProcessInput( FrameInput input )
	{
		if ( input.EvtDown( ActionTrigger.ABSTRACT_CLOSE ) )
		{
			Hide();
		}

		return false;
	}

	#endregion
}
}
