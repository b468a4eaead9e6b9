using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    /// <summary>
    /// The editor's view of a container's content. Its slots take items from the editor catalog
    /// (see YGUISlotContentContainer) and write straight into the container.
    /// </summary>
    public class YGUIEditorContainerPanel : CGUIPanel
    {
        public YGUISlotGridContainer m_ContainerGrid;
        public Text m_ContainerName;

        ContainerModule m_Container;

        public void Init(ContainerModule module)
        {
            m_Container = module;
            if (m_ContainerName)
            {
                m_ContainerName.text = module.Entity.NameTr;
            }
        }

        protected override void OnOpenOrClose(bool open)
        {
            base.OnOpenOrClose(open);
            if (open)
            {
                m_ContainerGrid.OnOpen(m_Container);
            }
            else
            {
                // The editor opened the container without a command, so none closes it.
                m_ContainerGrid.OnClose(false);
            }
        }
    }
}
