/*
 * Eyedropper. It shows its own cursor, and on confirm it turns the focused entity or game-logic
 * object into a catalog entry. It then starts placing a new copy with the same orientation.
 * ProcessInput does nothing, so picking happens only through confirm. With nothing focused, the
 * confirm fails and the tool stays active.
 */
using ylands.gui;
using ylands.scripts.history;

namespace ylands.scripts
{
    public class EyeDropTool : Tool
    {
        public EyeDropTool(GenesysEditor editor) : base(editor)
        {
            SetCursor(YGUIEditor.Instance.EditorCursorEyeDrop);
        }

        public override bool ProcessInput(FrameInput input)
        {
            return false;
        }

        internal override void Cancel()
        {
            ResetCursor();
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            return null;
        }

        protected override bool PopToolAfterConfirm()
        {
            return false;
        }

        protected override bool ConfirmImpl()
        {
            if (CEditorFocus.Instance.Focused != null)
            {
                EditorCatalogEntry entry;
                if (CEditorFocus.Instance.Focused is Entity)
                {
                    entry = GetEntityCatalogEntry(CEditorFocus.Instance.Focused as Entity);
                }
                else
                {
                    entry = GetGameLogicCatalogEntry(CEditorFocus.Instance.Focused as EditGameLogicObject);
                }
                _editor.StartPlacing(entry);
                // Runs after StartPlacing, so the placer already exists when the picked
                // orientation is given to it.
                g.Placer.InitPlacingWithRotation(CEditorFocus.Instance.Focused.EOrientation);
                ResetCursor();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Game-logic entries keep only the prototype, with a default variant and an empty label.
        /// </summary>
        private EditorCatalogEntry GetGameLogicCatalogEntry(EditGameLogicObject editGameLogicObject)
        {
            return new EditorCatalogEntry
            {
                Prototype = editGameLogicObject.Prototype,
                Variant = default(EntityVariantDescriptor),
                LocalizedLabel = string.Empty,
                Categories = EditorCatalogCategoryFlags.GAME_LOGIC
            };
        }

        private EditorCatalogEntry GetEntityCatalogEntry(Entity entity)
        {
            EntityPrototype protoReference = entity.Prototype;
            ItemPrototype item = protoReference.GetFacet<ItemPrototype>();
            EditorCatalogEntry entry = new EditorCatalogEntry
            {
                Prototype = protoReference,
                LocalizedLabel = string.Empty
            };
            if (item != null)
            {
                // Items are placed through their item facet. The animal and vehicle categories are
                // set only for objects that have no item facet.
                entry.Prototype = item;
            }
            else if (protoReference is AnimalPrototype)
            {
                entry.Categories = EditorCatalogCategoryFlags.CREATURES;
            }
            else if (protoReference is VehiclePrototype)
            {
                entry.Categories = EditorCatalogCategoryFlags.VEHICLES;
            }
            // The variant is copied from the picked entity in every branch, so the new copy
            // matches its appearance.
            entry.Variant = EntityUtility.GetVariantDescriptor(entity);
            return entry;
        }
    }
}
