using UnityEngine;
using UnityEngine.UI;
using ylands.persistence;

namespace ylands.gui
{
    /// <summary>
    /// Renames a saved game from the main menu's game list. The new name is written to the save
    /// on confirm; the favourite mark is kept.
    /// </summary>
    public class YGUIGameRenamePanel : CGUIPanel
    {
        public InputField m_InputName;

        YlandSettings m_Game;

        public void Init(YlandSettings game)
        {
            m_Game = game;
            m_InputName.text = game.mName;
            m_InputName.ActivateInputField();
        }

        public void OnConfirm()
        {
            string newName = m_InputName.text;
            if (StringUtil.IsNullOrWhitespaces(newName))
            {
                CSingleton<YGUIWarnings>.Instance.ShowMessage(ylands.g.LangManager.GetTextValue("general.message.emptyStringNotAllowed"));
                m_InputName.ActivateInputField();
                return;
            }

            YSaveManager.Instance.ModifySave(m_Game, newName.Trim(), m_Game.mIsFavorite);
            g.PanelManager.GoBackInPanelSuccession();
        }

        public void OnCancel()
        {
            OnDefaultCancel();
        }
    }
}
