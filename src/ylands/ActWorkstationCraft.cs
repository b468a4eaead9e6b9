/*
 * Handles interaction with a workstation entity. The world-changing step finds the recipe that
 * produces the entity's workstation and fires a learn-recipe update for the player. The local
 * result step opens the GUI panel chosen by the workstation's GuiType. OneTimePerTypeInitialize
 * builds the workstation-to-recipe map once per type, and it must run before ChangeWorldState,
 * which reads the map without a null check.
 */
using System.Collections.Generic;
using ylands.gui;

namespace ylands
{
    public class ActWorkstationCraft : YAction
    {
        public ActWorkstationCraft() { }

        public override ActionTargetFlags AllowedTargets { get { return ActionTargetFlags.ENTITY; } }

        /// <summary>
        /// Keyed by workstation definition. When several recipes produce the same workstation, the
        /// last one in DB.Recipes wins because the indexer overwrites earlier entries.
        /// </summary>
        static Dictionary<Workstation, Recipe> _workstationToRecipe;

        public override void ChangeWorldState(ActionExecution ai)
        {
            var player = ai.Player;

            if (!player.IsAlive || ai.Target.Entity.World == null)
                return;

            var module = ai.Target.Entity.GetModule<WorkstationModule>();
            if (module == null)
                return;

            Recipe recipe;
            // A workstation that no recipe produces has no entry, so nothing is learned.
            if (!_workstationToRecipe.TryGetValue(module.Model, out recipe))
                return;

            WuLearnRecipe.Fire(player, recipe);
        }

        static void OpenGUIPanel(WorkstationModule module)
        {
            switch (module.Model.GuiType)
            {
                case Workstation.GUIType.Default:
                    gui.g.CharPanel.ActiveWorkstation = module;
                    gui.g.PanelManager.ShowPanel(gui.g.CharPanel);
                    break;
                case Workstation.GUIType.PotionMaking:
                    gui.g.YCanvasGUI.PotMakingPanel.EnableForWorkstation(module);
                    break;
                case Workstation.GUIType.ColorDying:
                    gui.g.PanelManager.ShowPanel(gui.g.YCanvasGUI.ColorizationPanel);
                    break;
            }
        }

        public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
        {
            // A nonzero errorCode means the action failed, so no panel opens.
            if (errorCode != 0
                || !player.IsAlive || target.Entity.World == null)
                return;

            WorkstationModule module = target.Entity.GetModule<WorkstationModule>();
            if (module == null)
                return;

            OpenGUIPanel(module);
        }

        protected override void OneTimePerTypeInitialize()
        {
            _workstationToRecipe = new Dictionary<Workstation, Recipe>();
            foreach (var recipe in DB.Recipes)
            {
                var facet = recipe.EntityProduct?.GetFacet<WorkstationFacet>();
                if (facet != null)
                {
                    _workstationToRecipe[facet.WorkstationDefinition] = recipe;
                }
            }
        }

        public static ActWorkstationCraft Instance { get; private set; }
        public override void OnBeginPlay()
        {
            base.OnBeginPlay();
            Instance = this;
        }
    }
}
