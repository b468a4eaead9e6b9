/*
 * An editor catalog item that pairs a prototype with a variant, a label, a name group length and
 * category flags. GetSlotGoKey chooses what a slot displays, and SetForPlacingInEditor gives the
 * placer the matching business logic. Both decide by testing the prototype's runtime type, and
 * both report a type they don't handle to CDebug.UnhandledCase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
    public struct EditorCatalogEntry
    {
        public IDataDefinition		Prototype;
        public string				LocalizedLabel;
        public EntityVariantDescriptor	Variant;
        public int					NameGroupLength;
        public EditorCatalogCategoryFlags Categories;

        public SlotGoKey GetSlotGoKey()
        {
            if(Prototype is EntityPrototype)
            {
                return SlotGoKey.FromEntityVariant(Prototype as EntityPrototype, Variant);
            }
            else if(Prototype is GameLogicPrototype)
            {
                // Game logic entries show their GUI prefab with default adornments and turn off
                // slot rotation. The variant is not used in this case.
                return new SlotGoKey((Prototype as GameLogicPrototype).GuiPrefab, default(PrefabAdornments))
                {
                    SlotRotationDisabled = true
                };
            }
            else if(Prototype is ItemPrototype)
            {
                return SlotGoKey.FromEntityVariant((Prototype as ItemPrototype).EntityPrototype, Variant);
            }
            else
            {
                CDebug.UnhandledCase(Prototype);
                return default(SlotGoKey);
            }
        }

        public void SetForPlacingInEditor()
        {
            // The general EntityPrototype case is tested last, so every more specific prototype
            // type listed above it is matched first.
            if(Prototype is AnimalPrototype)
            {
                g.Placer.Enable(new AnimalBusinessLogic(Prototype as AnimalPrototype, Variant));
            }
            else if(Prototype is VehiclePrototype)
            {
                g.Placer.Enable(new VehicleBusinessLogic(Prototype as VehiclePrototype, Variant));
            }
            else if(Prototype is GameLogicPrototype)
            {
                g.Placer.Enable(Prototype as GameLogicPrototype);
            }
            else if(Prototype is ItemPrototype)
            {
                EntityVariantId id = new EntityVariantId(Prototype.GetID(), Variant);
                Item itemToPickup = g.DB.GetItemVariantInstance(id);
                // If the database has no item for this prototype and variant, nothing is placed
                // and no error is reported.
                if(itemToPickup != null)
                {
                    g.Placer.Enable(new ItemBusinessLogic(itemToPickup, false));
                }
            }
            else if(Prototype is EntityPrototype)
            {
                g.Placer.Enable(new EntityBusinessLogic(Prototype as EntityPrototype, Variant, false));
            }
            else
            {
                CDebug.UnhandledCase(Prototype);
            }
        }
    }
}
