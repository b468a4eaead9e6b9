/*
 * The opposite of the creation step, for removed energy connections. Undo reconnects the stored
 * ports through the base helper, and redo disconnects them again. The port set comes from either
 * two ports or a list of editor objects.
 */
using System.Collections.Generic;

namespace ylands.scripts.history
{
    public class DeleteEnergyConnectionsAtomic :
        CreateDeleteEnergyConnectionsBaseAtomic
    {
        public DeleteEnergyConnectionsAtomic(
            EnergyNetworkPort port1,
            EnergyNetworkPort port2) : base(port1, port2)
        { }


        public DeleteEnergyConnectionsAtomic(List<IEditorObject> editorObjects) :
            base(editorObjects)
        { }


        public override void Undo()
        {
            this.ConnectEnergyPorts();
        }


        public override void Redo()
        {
            this.DisconnectEnergyPorts();
        }
    }
}
