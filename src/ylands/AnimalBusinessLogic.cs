/*
 * Places an animal prototype with a chosen variant through the placer. In play it fires a place
 * command at the preview position and rotation. In the editor it creates the animal directly, adds
 * it to the world, records a history point, assigns its game object and selects it. Cycling
 * variants rewrites Variant, and when the game mode has a player character it pushes the new
 * prototype and variant pair into the active hotbar slot so the hotbar matches the placer.
 */
using UnityEngine;
using ylands.scripts;

namespace ylands
{
    public class AnimalBusinessLogic : PlacerBusinessLogic
    {
        public AnimalPrototype Animal;
        public EntityVariantDescriptor Variant;

        /// <summary>
        /// Animals are placed freely: not snapped to the build grid, not treated as building
        /// material, and not allowed to hang in the air.
        /// </summary>
        public AnimalBusinessLogic(AnimalPrototype proto, EntityVariantDescriptor variant)
        {
            Animal = proto;
            Variant = variant;
            
            BuildInGrid = false;
            BuildingMaterial = false;
            CanHangInTheAir = false;
        }

        public override void FireControlCommands()
        {
            CmdPlaceAnimal.Fire(Animal, Variant, Placer.PreviewPosition, Placer.PreviewRotation);
        }

        public override IEditorObject PlaceInEditor()
        {
            var animal = ylands.Animal.Create(Animal.ID, Placer.PreviewPosition, Placer.PreviewRotation, Variant);
            animal.AddToWorld(g.GameState.World, null);
            AddPlacedEditorObjectHistoryPointToEditor(animal);
            
            animal.UAssignGO();
            g.Editor.SetSelection(animal, false);
            g.Placer.ObjectPlaced(Placer.PreviewPosition, Placer.PreviewRotation);
            return animal;
        }

        public override PlacerBusinessLogic CycleNextVariation()
        {
            return CycleVariation(true);
        }

        public override PlacerBusinessLogic CyclePrevVariation()
        {
            return CycleVariation(false);
        }

        private PlacerBusinessLogic CycleVariation(bool forward)
        {
            // The new variant is derived from the current one, the number of world prefabs and
            // whether colour variants exist; the flag picks next or previous.
            Variant =
                CycleEntityVariant(Variant, Animal.WorldPrefabs.Length,
                    Animal.HasColorVariants, forward);

            var slotData = new HotbarSlotData(Animal, Variant);
            if (CGameModeManager.Instance.HasPlayerCharacterForm())
            {
                CmdHotbarSet.Fire(slotData, g.Player.GetActiveHotbarSlotIndex(), false, false);
            }

            return this;
        }

        public override bool HasVariations
        {
            // A random variant reports no variations, so cycling is not offered while it is
            // selected.
            get { return !Variant.IsRandom && EntityHasVariantions(Animal); }
        }

        public override GameObject CreatePlacedPrefab()
        {
            return CreateEntityObject(Animal, Variant);

        }

        public override string GetLocalizedName()
        {
            return Animal.NameTr;
        }
    }
}
