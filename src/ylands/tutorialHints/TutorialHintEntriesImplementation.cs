/*
 * Declares tutorial hint entries, each a class whose private constructor passes to
 * TutorialHintEntry a hint name, a second string and either a flag or an array of integer IDs. The
 * hint names match those that CGUIPanelTutorialHint passes to ShowHint, such as "ItemPicked",
 * "ItemFocused", "PlayerHit" and the panel-open names. Several entries share one name and differ
 * by their ID arrays, so one event can map to more than one entry.
 */
using UnityEngine;
using UnityEngine.UI;
using ylands.gui;
using ylands.tutorialHints;

namespace ylands.tutorialHints
{
    class THTutorialMoveZone : TutorialHintEntry
    {
        private THTutorialMoveZone() : base("Move", "Move", true) { }

    }

    class THFirstItemPickedAny : TutorialHintEntry
    {
        /// <summary>
        /// Shares the "ItemPicked" name with the energy-linker and digging entries, but passes a
        /// flag where they pass ID arrays.
        /// </summary>
        private THFirstItemPickedAny() : base("ItemPicked", "charpanel", true) { }

    }

    class THOpenCharPanel : TutorialHintEntry
    {
        /// <summary>
        /// Requested through YCanvasGUI.ShowHintDelayed when the character panel opens, not
        /// directly.
        /// </summary>
        private THOpenCharPanel() : base("OpenCharPanel", "charpanel", true) { }
    }

    class THOpenCrafting : TutorialHintEntry
    {
        private THOpenCrafting() : base("OpenCraftingPanel", "crafting", true) { }
    }

    class THOpenCatalog : TutorialHintEntry
    {
        private THOpenCatalog() : base("OpenCatalogPanel", "cube", true) { }
    }

    class THPlayerHit : TutorialHintEntry

    {
        private THPlayerHit() : base("PlayerHit", "wellbeing", true) { }
    }

    class THBoatEnteredFirstTime : TutorialHintEntry

    {
        /// <summary>
        /// The only entry here that passes false as its flag.
        /// </summary>
        private THBoatEnteredFirstTime() : base("sailingFirstTime", "sail", false) { }
    }

    class THShipFocused : TutorialHintEntry

    {
        /// <summary>
        /// Focus hints get the focused entity's prototype ID and name in the lookup; the array
        /// holds the IDs this entry lists.
        /// </summary>
        private THShipFocused() : base("ItemFocused", "sail", new int[] { 3978, 3964, 3916, 3915, 3917 }) { }
    }

    class THFirstItemPickedEnergyLinker : TutorialHintEntry

    {
        /// <summary>
        /// Its single ID, 3126, also appears in the energy focus list.
        /// </summary>
        private THFirstItemPickedEnergyLinker() : base("ItemPicked", "energy", new int[] { 3126 }) { }
    }

    class THEnergyObjFocused : TutorialHintEntry

    {
        private THEnergyObjFocused() : base("ItemFocused", "energy", new int[] { 3126, 2201, 3296, 2205, 2086 }) { }
    }

    class THDigging : TutorialHintEntry

    {
        private THDigging() : base("ItemPicked", "terrain", new int[] { 2712, 2976, 2358, 2449, 2358, 2449, 2369 }) { }
    }

    class THTutorialZoneTerrain : TutorialHintEntry
    {
        private THTutorialZoneTerrain() : base("terrain", "terrain", true) { }

    }
    class THAlchemyObjFocused : TutorialHintEntry

    {
        private THAlchemyObjFocused() : base("ItemFocused", "alchemy", new int[] { 612, 2228 }) { }
    }

    class THPlayerDied : TutorialHintEntry

    {
        /// <summary>
        /// Registered under the name "ItemsPossessed", so it answers to that name regardless of the
        /// class name.
        /// </summary>
        private THPlayerDied() : base("ItemsPossessed", "respawn", true) { }
    }

    class THTutorialPosHintCave : TutorialHintEntry
    {
        /// <summary>
        /// Uses a "TutYlandPosHint" name that no handler in CGUIPanelTutorialHint passes.
        /// </summary>
        private THTutorialPosHintCave() : base("TutYlandPosHintCave", "crafting", true) { }

    }

    class THTutorialPosHintEnergyCave : TutorialHintEntry
    {
        private THTutorialPosHintEnergyCave() : base("TutYlandPosHintCaveEnergy", "energy", true) { }

    }

    class THTutorialZoneTools : TutorialHintEntry
    {
        private THTutorialZoneTools() : base("Tools", "tools", true) { }

    }
}
