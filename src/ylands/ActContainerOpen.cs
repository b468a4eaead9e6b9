/*
 * Gates opening a container: CanPerform returns 0 or an error code, OnResult_Local turns that code
 * into the container panel or a warning, and ChangeWorldState records the acting player as the
 * container's user.
 */
namespace ylands
{
    public class ActContainerOpen : SingletonEntityActionBase<ActContainerOpen>
    {
        public const int EcLocked = 1;
        public const int EcInUse = 2;
        public override int CanPerform(Player player, ActionTarget target)
        {
            var cmc = target.Entity.GetModule<ContainerModule>();

            // Locked is tested before open, so a container that is both locked and open reports
            // EcLocked; the target must have a ContainerModule.
            if (cmc.IsLocked) return EcLocked;
            if(cmc.IsOpen) return EcInUse;

            return 0;
        }

        public override void OnResult_Local(int errorCode, Player player, ActionTarget target)
        {
            if (errorCode == 0)
            {
                var cmc = target.Entity.GetModule<ContainerModule>();
                if (cmc != null)
                    gui.g.CharPanel.ShowContainerPanel(cmc);
            }
            else if (errorCode == EcLocked)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.objectLocked"));
            }
            else if(errorCode == EcInUse)
            {
                gui.g.ShowWarning(LocalizeExt.LocalizeBase("general.somebodyElseIsUsingThat"));
            }
        }

        public override void ChangeWorldState(ActionExecution ae)
        {
            var cmc = ae.Target.Entity.GetModule<ContainerModule>();
            cmc._OpenBy(ae.Player);           
        }
    }
}
