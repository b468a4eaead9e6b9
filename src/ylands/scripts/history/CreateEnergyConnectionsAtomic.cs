/*
 * A history step for newly created energy connections, built from two ports or a list of editor
 * objects. Undo disconnects the ports through the base helper, and redo connects them again.
 */
using System.Collections.Generic;



namespace ylands.scripts.history
{
    public class CreateEnergyConnectionsAtomic : CreateDeleteEnergyConnectionsBaseAtomic
    {
        public CreateEnergyConnectionsAtomic(List<IEditorObject> editorObjects)
            : base(editorObjects)
        {
        }

        public CreateEnergyConnectionsAtomic(EnergyNetworkPort port1, EnergyNetworkPort port2)
            : base(port1, port2)
        { }


        public override void Undo()
        {
            this.DisconnectEnergyPorts();
        }


        public override void Redo()
        {
            this.ConnectEnergyPorts();
        }
    }
}
