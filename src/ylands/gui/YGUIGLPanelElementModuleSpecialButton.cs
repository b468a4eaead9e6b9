/*
 * Holds the module of the entity module entry it is bound to, and opens that module's special edit
 * window on request.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.scripts;

namespace ylands.gui
{
    /// <summary>
    /// Element that opens special edit window for module (like {shape}, {heightmap}, ...)
    /// </summary>
    public class YGUIGLPanelElementModuleSpecialButton : YGUIGLPanelElement
    {
        private EntityModule m_Module;

        public YGUIGLPanelElementModuleSpecialButton() { }

        public override void InitElement(IYFieldInfo fieldInfo, object _object, string name)
        {
            base.InitElement(fieldInfo, _object, name);

            // The object passed in must be an Entity.ModuleEntry, or the cast throws.
            Entity.ModuleEntry entry = (Entity.ModuleEntry)_object;
            m_Module = entry.Module;
        }


        public void OpenEditWindow()
        {
            _parentPanel.OnModuleEditActivated(FieldInfo, ParentObject);
            m_Module.OpenSpecialGenesysEditWindow();
        }
    }
}
