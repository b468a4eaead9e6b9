/*
 * Wraps the placer for placing catalog entries. It sends every input to g.Placer and listens for
 * placed objects, so that while a group is being edited each new object joins that group. New
 * entities in the group are also highlighted. Cancel undoes the subscription, disables the placer
 * and clears the catalog selection.
 */
using ylands.gui;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class PlacingTool : Tool
    {
        private InputSink _editorSink;
        private IEditorObject _lastPlacedEditorObject;

        public PlacingTool(EditorCatalogEntry catalogEntry, GenesysEditor editor)
            : base(editor)
        {
            _editorSink = g.Placer;
            // Cancel removes this handler. The removal is what keeps a later PlacingTool from also
            // receiving this tool's callbacks.
            g.Placer.OnObjectPlacedInEditor += OnObjectPlaced;

            catalogEntry.SetForPlacingInEditor();
        }

        public void OnObjectPlaced(IEditorObject placedObject)
        {
            _lastPlacedEditorObject = placedObject;
            if (_editor.EditingGroupModeEnabled)
            {
                _editor.EditedGroup.Add(_lastPlacedEditorObject);
                Entity e = _lastPlacedEditorObject as Entity;
                if (e != null)
                {
                    EntityHighlight.USetHighlighted(e.Script, true);    
                }
            }
        }

        public override bool ProcessInput(FrameInput input)
        {
            _editorSink.ProcessInput(input);
            // Always reports the input as handled, so no other handler sees it while placing.
            return true;
        }

        internal override void Cancel()
        {
            g.Placer.OnObjectPlacedInEditor -= OnObjectPlaced;
            g.Placer.Disable(false, true);
          
            YGUIEditor.Instance.m_CatalogPanel.DeselectSelectedEntry();
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            return null;
        }

        internal override bool CanCancel()
        {
            // Cancelling is refused while the placer is in mouse rotation or mouse offset mode.
            return !(g.Placer.MouseRotationModeEnabled || g.Placer.MouseTranslationOffsetModeEnabled);
        }

        protected override bool ConfirmImpl()
        {
            return true;
        }
    }

}
