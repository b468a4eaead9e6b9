/*
 * One world update carries both adding and removing a workstation upgrade item. FireAdd records
 * the target slot indices, while FireRemove stores -1 in both. On clients, UpdateClientState
 * applies the change through AddUpgradeUnchecked or RemoveUpgradeAtIndexUnchecked, then notifies
 * local listeners.
 */
using ylands.gui;

namespace ylands
{
    class WuWorkstationUpgradeMod : WorldUpdate
    {
        public Yuid WorkstationModule { get; private set; }

        public Yuid Item { get; private set; }

        /// <summary>
        /// A value of 0 or more means add at this upgrade index; -1 marks a removal.
        /// </summary>
        public int UpgradeIndex_Add { get; private set; }

        public int ItemIndex_Add { get; private set; }

        public static void FireAdd(WorkstationModule workstation, Item item, int upgradeIndex, int itemIndex)
        {
            Dispatch(new WuWorkstationUpgradeMod()
            {
                WorkstationModule = workstation.Uid,
                Item = item.Uid,
                UpgradeIndex_Add = upgradeIndex,
                ItemIndex_Add = itemIndex,
            });
        }

        public static void FireRemove(WorkstationModule workstation, Item upgrade)
        {
            Dispatch(new WuWorkstationUpgradeMod()
            {
                WorkstationModule = workstation.Uid,
                Item = upgrade.Uid,
                UpgradeIndex_Add = -1,
                ItemIndex_Add = -1,
            });
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            // Order must match DoDeserialize: two Yuids, read back as unsigned ints, then the two
            // indices.
            s.Write(WorkstationModule);
            s.Write(Item);
            s.Write(UpgradeIndex_Add);
            s.Write(ItemIndex_Add);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            WorkstationModule = new Yuid(d.ReadUInt());
            Item = new Yuid(d.ReadUInt());
            UpgradeIndex_Add = d.ReadInt();
            ItemIndex_Add = d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            // The workstation is looked up by Uid among in-world modules, and the item through the
            // world.
            var workstation = g.World._workstationSimulation.InWorldModules[WorkstationModule];
            var item = g.World.GetItem(Item);
            // With an empty item id nothing changes and no listeners are notified.
            if (Item != Yuid.Empty)
            {
                if (UpgradeIndex_Add >= 0)
                    workstation.AddUpgradeUnchecked(item, UpgradeIndex_Add, ItemIndex_Add);
                else
                {
                    // Removal locates the upgrade by matching the item reference, not by a stored
                    // index.
                    int i = workstation.Upgrades.FindIndex(x => x.Item == item);
                    workstation.RemoveUpgradeAtIndexUnchecked(i);
                }

                NotifyLocalListeners(state);
            }

            // Returns false on every path.
            return false;
        }
    }
}
