/*
 * Keeps every energy network of a world by uid and settles the ones marked as changed. Networks
 * request settling through SettleFlowLater, and Simulate drains a swapped-out copy of that set, so
 * requests made while settling wait for the next call. New networks take ids from the world
 * allocator. Split-off networks take ids from blocks of 16 that the master reserves ahead and
 * replicates to clients, so both sides hand out the same ids when a split happens. Only the id
 * blocks are saved.
 */
using System.Collections.Generic;
using ylands.persistence;
using UnityEngine;

namespace ylands
{
    public sealed class EnergySimulation
    {
        private const int BinaryFormatVersion = 2;
        
        public readonly WorldData World; 

        private YuidAllocationBlock _uidBlock;
        
        private readonly Dictionary<Yuid, EnergyNetwork> _networks = new Dictionary<Yuid, EnergyNetwork>(128);
        
        
        /// <summary>
        /// Simulate swaps these two sets: one collects requests while the other is drained.
        /// </summary>
        private HashSet<Yuid> _netoworksToSimulate = new HashSet<Yuid>();
        private HashSet<Yuid> _netoworksToSimulate2= new HashSet<Yuid>();


        public EnergySimulation(WorldData world)
        {
            World = world;
        }

        /// <summary>
        /// Reserves 16 consecutive world uids as one block.
        /// </summary>
        private YuidAllocationBlock AllocateNextUidBlock()
        {
            return new YuidAllocationBlock( World._AllocateYuids(16),
                                            16);
        }
        
        public void SettleFlowLater(EnergyNetwork network)
        {
            _netoworksToSimulate.Add(network.Uid);
        }
        
        private List<YuidAllocationBlock> _uidBlockBuffer = new List<YuidAllocationBlock>();

        /// <summary>
        /// When the current block runs out, the first spare takes its place. The master then
        /// reserves a new spare and dispatches it so clients append the same block and stay in
        /// step. The uid is drawn from the block afterwards.
        /// </summary>
        public Yuid AllocateSplitNetworkUid()
        {
            Yuid allocated; 
            
            if (!_uidBlock.HasFree)
            {
                if (_uidBlockBuffer.Count > 0)
                {
                    _uidBlock = _uidBlockBuffer[0];
                    _uidBlockBuffer.RemoveAt(0);
                }
                else
                {
                    Debug.LogErrorFormat("no free sequential network id");
                }

                if (g.IsMaster)
                {
                    var newBlock = AllocateNextUidBlock();
                    _uidBlockBuffer.Add(newBlock);
                    
                    WorldUpdate.Dispatch(new WuAddAllocationBlock() {Block = newBlock});
                }
            }
            
            allocated = _uidBlock.AllocateIfHasFree();
            Debug.LogFormat("Allocate {0}, remaining {1}", allocated, _uidBlock.Remaining);
            return allocated;
        }
        
        private class WuAddAllocationBlock : WorldUpdate
        {
            public YuidAllocationBlock Block;

            /// <summary>
            /// Same layout as WriteBlock: the first free uid, then the remaining count.
            /// </summary>
            protected override void DoSerialize(ylands.persistence.BinarySerializer s)
            {
                s.Write(Block.PeekNext());
                s.Write(Block.Remaining);
            }

            protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
            {
                Block = new YuidAllocationBlock(new Yuid(d.ReadUInt()), d.ReadInt());
            }

            /// <summary>
            /// The client's current block is expected to be used up when a new spare arrives,
            /// matching the master. The world is told the block's start plus its remaining count; a
            /// block starting at 100 with 16 left reports 116.
            /// </summary>
            public override bool UpdateClientState(ClientGameState state)
            {
                var energy = g.World._energySimulation;
                
                if (energy._uidBlock.HasFree) 
                    Debug.LogErrorFormat("uid block out of sync: {0} remaining", energy._uidBlock.Remaining);
                
                g.World._energySimulation._uidBlockBuffer.Add(Block);
                
                var last = Block.PeekNext().Value + Block.Remaining;
                g.World._ClientNotifyUsedYuid((uint) (last));
                return false;
            }
        }

        public void DisposeNetwork(EnergyNetwork network)
        {
            var removed = _networks.Remove(network.Uid);
        }

        public EnergyNetwork FindNetwork(Yuid uid)
        {
            EnergyNetwork network;
            _networks.TryGetValue(uid, out network);
            return network;
        }

        /// <summary>
        /// Ids for new networks come straight from the world allocator, and the next uid value is
        /// synced while entities are being replicated.
        /// </summary>
        public Yuid AllocateNetworkId()
        {
            if (g.IsClient) 
                Debug.LogError("Creating network on client");
            
            Yuid uid = World._AllocateYuid();

            if (World._replicateEntities > 0)
            {
                WuSyncNextYuid.Fire(uid.Value);
            }
            return uid;
        }

        /// <summary>
        /// A newly created network is scheduled for settling right away.
        /// </summary>
        public EnergyNetwork GetOrCreateNetwork(Yuid uid)
        {
            var network = FindNetwork(uid);
            if (network == null)
            {
                network = new EnergyNetwork(this, uid);
                _networks[uid] = network;
                this.SettleFlowLater(network);
            }

            return network;
        }
        
        // Settle all networks, and their power flow
        public void Simulate(EnergyNetworkFlowContext overridingContext = null)
        {
            // tmp keeps the set being drained; SettleFlowLater calls made during settling go to
            // the other set and are handled on the next Simulate.
            var tmp = _netoworksToSimulate;
            Swapper.Swap(ref _netoworksToSimulate, ref _netoworksToSimulate2);  // prevent modification during iteration
            
            var e = tmp.GetEnumerator();
            while (e.MoveNext())
            {
                // Networks disposed since they were scheduled are skipped.
                if (_networks.TryGetValue(e.Current, out var network))
                {
                    if(overridingContext != null)
                        overridingContext.Network = network;

                    network.SettleFlow(overridingContext);
                }
            }
            // Emptied so it can collect requests after the next swap.
            tmp.Clear();
        }

        /// <summary>
        /// On the master, an empty current block is replaced and one spare is reserved, 32 ids in
        /// all.
        /// </summary>
        public void StartSimulation()
        {
            if (g.IsMaster && !_uidBlock.HasFree)
            {
                _uidBlock = AllocateNextUidBlock();
                _uidBlockBuffer.Add(AllocateNextUidBlock());
            }
        }

        public void StopSimulation()
        {
        }

        /// <summary>
        /// Saves the id blocks for split networks (the active one and the spares). Networks
        /// themselves are not written: ports name their network when they load, and each network
        /// is recreated and settled from its ports.
        /// </summary>
        public void SerializeToBinary(BinarySerializer bu, ObjectWriteContext context)
        {
            bu.Write(BinaryFormatVersion);
            WriteBlock(bu, _uidBlock);
            bu.Write(_uidBlockBuffer.Count);
            foreach (var block in _uidBlockBuffer)
                WriteBlock(bu, block);
        }

        /// <summary>
        /// Reads in the order SerializeToBinary writes: version, current block, spare count, then
        /// the spares.
        /// </summary>
        public void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context)
        {
            int version = bu.ReadInt();
            _uidBlock = ReadBlock(bu);
            _uidBlockBuffer.Clear();
            int count = bu.ReadInt();
            for (int i = 0; i < count; i++)
                _uidBlockBuffer.Add(ReadBlock(bu));
            ReadPastUnknownNetworkData(bu, version);
        }

        private static void WriteBlock(BinarySerializer bu, YuidAllocationBlock block)
        {
            bu.Write(block.PeekNext());
            bu.Write(block.Remaining);
        }

        private static YuidAllocationBlock ReadBlock(BinaryDeserializer bu)
        {
            return new YuidAllocationBlock(new Yuid(bu.ReadUInt()), bu.ReadInt());
        }

        private void ReadPastUnknownNetworkData(BinaryDeserializer bu, int formatVersion)
        {
            
        }
    }
}
