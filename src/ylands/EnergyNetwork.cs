/*
 * Groups energy nodes into networks and keeps each network's graph consistent as links are made
 * and broken. Connect merges the smaller network into the larger one and directs flow along the
 * new link. RemoveNode and SeverPortConnection cut links, undirect the pass-through chains those
 * links fed, and split the network into connected components, with each split-off part getting a
 * fresh network. SettleFlow then visits nodes in dependency order, inputs before the nodes they
 * feed. Every graph change ends by asking the simulation to settle the network later, and static
 * scratch collections are shared by all networks, so these methods must not run nested or
 * concurrently.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace ylands
{
    /// <summary>
    /// Carries per-settle options down to every node and connection SettleFlow; Network stays
    /// writable so the simulation can point one shared context at each network in turn.
    /// </summary>
    public sealed class EnergyNetworkFlowContext
    {
        public EnergyNetwork         Network;
        public readonly bool         SkipSideEffects;
        
        public EnergyNetworkFlowContext(EnergyNetwork network = null, bool skipSideEffects = false)
        {
            Network         = network;
            SkipSideEffects = skipSideEffects;
        } 
    }
    
    public sealed class EnergyNetwork
    {
        public readonly EnergySimulation         Simulation;
        public readonly Yuid                     Uid;
        public readonly List<EnergyNetworkNode>  Nodes = new List<EnergyNetworkNode>(32);
        
        /// <summary>
        /// Default context used by SettleFlow when no override is passed; it is built once in the
        /// constructor and points at this network.
        /// </summary>
        private readonly EnergyNetworkFlowContext _flowContext;
        
        // Pre-allocated lists

        private class ReusableSimulationContext
        {
            /// <summary>
            /// One instance is shared by all networks, and GetClear empties it before returning it,
            /// so a SettleFlow started inside another would wipe the outer queue and counts.
            /// </summary>
            private static readonly ReusableSimulationContext _instance = new ReusableSimulationContext();
            
            public Queue<EnergyNetworkNode>                     NodeQueue = new Queue<EnergyNetworkNode>(128);
            /// <summary>
            /// Remaining count of unsettled upstream links for each node that is still waiting;
            /// nodes with no connected inputs never get an entry.
            /// </summary>
            public Dictionary<EnergyNetworkNode, int>           Node2Int  = new Dictionary<EnergyNetworkNode, int>(128);
            
            public static ReusableSimulationContext GetClear()
            {
                _instance.NodeQueue.Clear();
                _instance.Node2Int.Clear();
                return _instance;
            }
        }
                
                
        public EnergyNetwork(EnergySimulation simulation, Yuid uid)
        {
            Simulation = simulation;
            Uid      = uid;
            _flowContext = new EnergyNetworkFlowContext(this);
        }

        /// <summary>
        /// Linear scan over Nodes comparing owner entity uids; returns the first match, or null
        /// when none matches.
        /// </summary>
        public EnergyNetworkNode GetNodeByYuid(Yuid uid)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].Owner.Uid == uid) return Nodes[i];
            }

            return null;
        }
        
        /// <summary>
        /// Kahn-style topological order: a node is settled only after every node feeding one of its
        /// connected input ports. Example: with A out→B in and B out→C in, A has 0 deps (queued), B
        /// has 1 and C has 1; settling A settles the A–B connection and drops B to 0, so B is
        /// queued, then C follows. Nodes on a directed cycle never reach 0 and are not settled.
        /// </summary>
        public void SettleFlow(EnergyNetworkFlowContext overridingContext = null)
        {
            // An override replaces the network's own context; Simulate sets the override's Network
            // to this network beforehand.
            EnergyNetworkFlowContext ctx = overridingContext ?? _flowContext;
            var reusableContext = ReusableSimulationContext.GetClear();
            
            var nodeQueue       = reusableContext.NodeQueue;
            var nodesDepCount   = reusableContext.Node2Int;
            
            // Setup the simulation     
            // Put all nodes without dependent nodes into the Queue
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                var node     = Nodes[i];
                int numDeps = 0;
                
                for (int u = 0; u < node.Ports.Length; u++)
                {
                    // Only connected ports acting as inputs count; undirected links (no function
                    // bit) never hold a node back.
                    if (node.Ports[u].IsConnected && node.Ports[u].Function == EnergyNetworkPortFlags.FunctionInput) 
                        numDeps++;
                }
                
                if (numDeps == 0)   nodeQueue.Enqueue(node);
                else                nodesDepCount[node] = numDeps;
            }
            
            // Settle the power flow sequentially
            while (nodeQueue.Count > 0)
            {
                var node = nodeQueue.Dequeue();
                node.SettleFlow(ctx);
                
                // decrease dep count of all dependents
                for (int i = 0; i < node.Ports.Length; i++)
                {
                    var port    = node.Ports[i];
                    if(!port.IsConnected) continue;
                    
                    // Input ends are skipped because the upstream node settles that connection
                    // from its output end; a link with no function is settled from both ends.
                    var function = port.Function;
                    if (function == EnergyNetworkPortFlags.FunctionInput) 
                        continue;

                    // Propagate simulation - Trigger the child, complement to the networknodes SettleFlow     
                    if (port.Function == EnergyNetworkPortFlags.FunctionInput) continue; //normal, no flow
                    port.Connection.SettleFlow(ctx);
                    
                    // Only an output link hands a dependency to the far node, whose input port was
                    // counted during setup.
                    if (port.Function == EnergyNetworkPortFlags.FunctionOutput )
                    {
                        EnergyNetworkNode node2     = port.ConnectedPort.Node;
                        int              depCount   = nodesDepCount[node2];
                        
                        depCount--;

                        // At zero the entry is removed, so the dictionary holds only nodes still
                        // waiting.
                        if (depCount == 0)
                        {
                            nodeQueue.Enqueue(node2);
                            nodesDepCount.Remove(node2);
                        }
                        else
                        {
                            nodesDepCount[node2] = depCount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the node list and drops this network from the simulation's dictionary; the nodes
        /// themselves keep whatever Network reference they hold.
        /// </summary>
        public void Dispose()
        {
            // return all nodesv
            this.Nodes.Clear();
            
            Simulation.DisposeNetwork(this);
        }

        /// <summary>
        /// Static scratch storage shared by every network: far ends cut by RemoveNode, ports cut by
        /// SeverPortConnection, the chain walked by UndirectNetworkFlow, component labels or visit
        /// marks, and the loop-check stack.
        /// </summary>
        private static List<EnergyNetworkPort> _portScratchRemove = new List<EnergyNetworkPort>();
        private static List<EnergyNetworkPort> _portScratch2 = new List<EnergyNetworkPort>();
        private static List<EnergyNetworkPort> _portScratch = new List<EnergyNetworkPort>();
        private static Dictionary<EnergyNetworkNode, int> _scratchMap = new Dictionary<EnergyNetworkNode, int>();
        
        private static Stack<EnergyNetworkNode> _nodeStack = new Stack<EnergyNetworkNode>();

        /// <summary>
        /// Detaches a node: its links are cut, the chains they directed are undirected, the network
        /// is split if it may have fallen apart, and a settle is scheduled.
        /// </summary>
        public void RemoveNode(EnergyNetworkNode node)
        {
            bool removed = this.Nodes.Remove(node);
            
            // An emptied network is disposed at once, and the port loop below is skipped.
            if (Nodes.Count == 0)
            {
                // network remains empty
                Dispose();
                return;
            }
            
            // If at most one link was removed, the rest is assumed to stay connected. Several
            // links, or any universal link, force the component search.
            bool connectedToAllOutputPorts = true;
            bool connectedToAllInputPorts  = true;
            bool connectedToUniversalPorts = false;
            
            // disconnect ports
            _portScratchRemove.Clear();
            for (int i = 0; i < node.Ports.Length; i++)
            {
                var port = node.Ports[i];
                if (port.IsConnected)
                {
                    // disconnect
                    _portScratchRemove.Add(port.ConnectedPort);
                    // ConnectedPort is read just above because ClearConnection nulls Connection on
                    // both ends, after which the far port can no longer be reached.
                    ClearConnection(port.Connection);
                    switch (port.Function)
                    {
                        case EnergyNetworkPortFlags.FunctionInput:  
                            connectedToAllInputPorts = false;  
                            break;
                        case EnergyNetworkPortFlags.FunctionOutput:
                            connectedToAllOutputPorts = false;
                            break;
                        case EnergyNetworkPortFlags.None:   
                            connectedToUniversalPorts = true; // can cause cycle
                            break;
                    }
                }
            }
            
            // Each recorded far port starts a walk that strips function bits along its
            // pass-through chain, so a later connection can direct that chain afresh.
            for (int i = 0; i < _portScratchRemove.Count; i++)
            {
                UndirectNetworkFlow(_portScratchRemove[i], _portScratch);
            }
            

            // Example: a node linking X on one port and Y on another leaves 2 recorded far ports,
            // so X and Y may now be apart and the search runs.
            if (_portScratchRemove.Count > 1 || connectedToUniversalPorts)
            {
                // split flow
                SplitToNetworksByComponents();
            }
            
            // Scheduled even when nothing was cut, so the remaining nodes are settled again on the
            // next Simulate.
            Simulation.SettleFlowLater(this);
        }

        /// <summary>
        /// Destroys the visual and unlinks both ports, zeroing their power; the connection object
        /// keeps its Port1 and Port2 references.
        /// </summary>
        private static void ClearConnection(EnergyNetworkConnection connection)
        {
            // diconnect
            connection.DestroyVisual();
            connection.Port1.Connection = null;
            connection.Port1.Power      = 0;
            connection.Port2.Connection = null;
            connection.Port2.Power      = 0;
        }

        /// <summary>
        /// Cuts every link on the port, or on all ports sharing its transform when severeAliased is
        /// true, then undirects the touched chains, splits the network into components and
        /// schedules a settle.
        /// </summary>
        public static void SeverPortConnection(EnergyNetworkPort port, bool severeAliased = true)
        {
            _portScratch2.Clear();
            if (severeAliased)
            {
                port.CollectAliasedPorts(_portScratch2);
            }
            else
            {
                _portScratch2.Add(port);
            }
            
            // Get all connected ports
            for (int i = 0; i < _portScratch2.Count; i++)
            {
                // Unconnected ports are dropped by swapping in the last element; i-- makes sure
                // the swapped-in port is checked too.
                if (!_portScratch2[i].IsConnected)
                {
                    _portScratch2.RemoveAtViaEndSwap(i);
                    i--;
                }
            }


            // Get the other side of the connections too
            int end = _portScratch2.Count;
            // end is fixed before the loop so the far ports appended here are not treated as near
            // ports. Example: two connected aliased ports give end 2 and a list of 4 afterwards.
            for (int i = 0; i < end; i++)
            {
                var p           = _portScratch2[i];
                var connection  = p.Connection;
                var otherPort   = connection.GetOtherPort(p);
                _portScratch2.Add(otherPort);
                ClearConnection(connection);
            }

            // Cutting links leaves node membership unchanged, so this is still the port's own
            // network.
            EnergyNetwork network = port.Node.Network;

            // Undirecting and splitting happen only when something was cut; the settle below is
            // scheduled either way.
            if (_portScratch2.Count > 0)
            {
                // Unlink them
                for (int i = 0; i < _portScratch2.Count; i++)
                {
                    UndirectNetworkFlow(_portScratch2[i], _portScratch);
                }
                
                network.SplitToNetworksByComponents();
            }
            
            network.Simulation.SettleFlowLater(network);
        }

        public static void Connect(EnergyNetworkPort port1, EnergyNetworkPort port2, EnergyNetworkConnection connection)
        {
            connection.Port1            = port1;
            connection.Port2            = port2;

            port1.Connection            = connection;
            port2.Connection            = connection;

            if (connection.ShouldHaveVisual)
            {
                connection.CreateVisual();
            }

            // Do network stuff            
            // Assign all nodes of the other network to this one
            EnergyNetwork mynetwork     = port1.Node.Network;
            EnergyNetwork otherNetwork  = port2.Node.Network;
            
            // Merging walks only the smaller node list. Example: joining a 3-node network to a
            // 10-node one moves the 3 nodes and disposes their old network.
            if (otherNetwork != mynetwork)
            {
                // Always join smaller into larger, to not O(N^2)
                if (otherNetwork.Nodes.Count > mynetwork.Nodes.Count)
                {
                    var sw = otherNetwork;
                    otherNetwork    = mynetwork;
                    mynetwork       = sw;
                }
                
                // _AssignToNetwork appends each node to the surviving network without removing it
                // here; Dispose then clears the old list and drops the old network from the
                // simulation.
                int count = otherNetwork.Nodes.Count;
                for (int i = 0; i < count; i++)
                {
                    otherNetwork.Nodes[i]._AssignToNetwork(mynetwork);
                }

                otherNetwork.Dispose();
            }

            
            // Directs the new link and the pass-through chains beyond it before the settle
            // scheduled below.
            DirectNetworkFlow(connection);
            mynetwork.Simulation.SettleFlowLater(mynetwork);
        }

        /// <summary>
        /// Propagates input/output functions along a chain. Starting at the undirected end of the
        /// link, each port takes the complement of the far port's function, its paired port on the
        /// same node takes the complement of that, and the walk crosses the paired port's link and
        /// repeats. Example: far port Output makes current Input, and its paired port becomes
        /// Output before the walk moves to the next link. The walk stops at a node with no paired
        /// port or with an unconnected paired port.
        /// </summary>
        public static void DirectNetworkFlow(EnergyNetworkConnection connection)
        {
            EnergyNetworkPortFlags pfun1 = connection.Port1.Function;
            EnergyNetworkPortFlags pfun2 = connection.Port2.Function;
            
            if((pfun1 ^ pfun2) == EnergyNetworkPortFlags.FunctionBitsInOut) return; // Skip of edge already directed
            if((pfun1 | pfun2) == 0 ) return; // Both are indetermined currently, wait for a fix (anything will become in- or output)

            EnergyNetworkPort current   = null;
            // Port2 is the one changed when Port1 already has a function, and also when both carry
            // the same function.
            if (pfun1 != 0)
            {
                current = connection.Port2;
            }
            else
            {
                current = connection.Port1;
            }


            while (true)
            {
                // current port

                var other                   = connection.GetOtherPort(current);

                // The whole Flags value is passed; AssignPortComplementFunction masks it down to
                // the function bits.
                var complementFunction      = other.Flags;
            
                AssignPortComplementFunction(current, complementFunction);

                // can continue paired port?
                EnergyNetworkPort continuationPort = current.Node.GetPairedPort(current);

                if (continuationPort != null)
                {
                    AssignPortComplementFunction(continuationPort, current.Function);

                    if (continuationPort.IsConnected)
                    {
                        // loop                     
                        connection  = continuationPort.Connection;
                        current     = connection.GetOtherPort(continuationPort);
                    }
                    else
                    {
                        break;
                    }
                }
                else break;
            }
        }
        
        /// <summary>
        /// Clears function bits and power along a pass-through chain of universal-type ports,
        /// following each port to its paired port and across that port's link; portScratch gathers
        /// the chain before any flags are cleared.
        /// </summary>
        public static void UndirectNetworkFlow(EnergyNetworkPort port, List<EnergyNetworkPort> portScratch)
        {
            portScratch.Clear();
            while (true)
            {
                // Type equals TypeUniversal only when all of its bits are set; any other port type
                // ends the walk.
                if (port.Type != EnergyNetworkPortFlags.TypeUniversal) return;
                
                portScratch.Add(port);
                EnergyNetworkPort continuationPort = port.Node.GetPairedPort(port);
                portScratch.Add(continuationPort);
                if (continuationPort.IsConnected)
                {
                    port = continuationPort.ConnectedPort;
                }
                else
                {
                    break;
                }
            }

            for (int i = 0; i < portScratch.Count; i++)
            {
                portScratch[i].Flags &= ~(EnergyNetworkPortFlags.FunctionBitsInOut); // void out both function flags
                portScratch[i].Power = 0;   
                portScratch[i].DebugCheckPortFunctionFlags();   
            }
        }
        
        /// <summary>
        /// Only ORs in the function bit opposite to complementFunction and never clears bits, so
        /// the port is expected to have no function yet. Example: a complement of Output sets
        /// Input.
        /// </summary>
        private static void AssignPortComplementFunction(EnergyNetworkPort port, EnergyNetworkPortFlags complementFunction)
        {
            port.Flags |= (~complementFunction & EnergyNetworkPortFlags.FunctionBitsInOut);
            port.DebugCheckPortFunctionFlags();
        }

        /// <summary>
        /// When this network gets split in multiple pieces, handle the networks accordingly.
        /// </summary>
        private void SplitToNetworksByComponents()
        {
            // Labels every node with a component index starting at 0; component 0 stays in this
            // network.
            int numSubgraphs = DfsExtractComponents(Nodes, _scratchMap);
            
            if (numSubgraphs == 1) return; // just remove ports, graph is intact 

            // Allocate new networks
            for (int subIdx = 1; subIdx < numSubgraphs; subIdx++)
            {
                // always start from idx 0 because the graph component search is conducted from the start
                // and we always remove found components from the original network
                
                Yuid    netId = g.World._energySimulation.AllocateSplitNetworkUid();
                // Each extra component gets its own network, and GetOrCreateNetwork also schedules
                // that network for settling.
                var     net     = Simulation.GetOrCreateNetwork(netId);

                // n advances only past nodes that stay; after an end-swap removal, the node moved
                // into slot n is checked next.
                int n = 0;
                while (n < Nodes.Count)
                {
                    var node = Nodes[n];
                    if (_scratchMap[node] != subIdx)
                    {
                        n++;
                        continue;
                    }
                    
                    // remove node for old network
                    Nodes.RemoveAtViaEndSwap(n);
                    
                    // assign node to new network
                    node._AssignToNetwork(net);
                }

            }
        }

        /// <summary>
        /// Numbers connected components in list order: the first unlabeled node starts component n,
        /// and everything reachable from it through connected ports, in either direction, gets the
        /// same n. Returns the component count, which is 0 for an empty list.
        /// </summary>
        private static int DfsExtractComponents(List<EnergyNetworkNode> nodes, Dictionary<EnergyNetworkNode, int> outNodeToComponent)
        {
            int n = 0;
            
            outNodeToComponent.Clear();
            
            for (int i = 0; i < nodes.Count; i++)
            {
                if(!outNodeToComponent.ContainsKey(nodes[i]))
                {
                    DfsExtractComponentsRec(nodes[i], outNodeToComponent, n);
                    n++;
                }
            }

            return n;
        }

        /// <summary>
        /// Recursive, so its depth grows with the length of the longest path it explores.
        /// </summary>
        private static void DfsExtractComponentsRec(EnergyNetworkNode node, Dictionary<EnergyNetworkNode, int> nodeToComponent, int component)
        {
            nodeToComponent[node] = component;
            for (int u = 0; u < node.Ports.Length; u++)
            {
                if (!node.Ports[u].IsConnected) continue;
                
                    
                var nextNode = node.Ports[u].ConnectedPort.Node;
                if (!nodeToComponent.ContainsKey(nextNode))
                {
                    DfsExtractComponentsRec(nextNode, nodeToComponent, component);
                }
            }
        }

        /// <summary>
        /// Predicts if a connection between these ports would result in a cycle in the graph.
        /// </summary>
        public static bool ConnectionResultsInLoop(EnergyNetworkPort port1, EnergyNetworkPort port2)
        {
            // Nodes in different networks share no links yet, so a new link between them cannot
            // close a cycle.
            if (port1.Node.NetworkUid != port2.Node.NetworkUid) return false;
            
            EnergyNetworkNode start, end;
            
            // start and end are chosen so the new link would carry flow from start to end; when
            // neither port has a function, the order is arbitrary.
            if (port1.Function == EnergyNetworkPortFlags.FunctionOutput ||
                port2.Function == EnergyNetworkPortFlags.FunctionInput)
            {
                start   = port1.Node;
                end     = port2.Node;
            }
            else if (port1.Function == EnergyNetworkPortFlags.FunctionInput ||
                     port2.Function == EnergyNetworkPortFlags.FunctionOutput)
            {
                start   = port2.Node;
                end     = port1.Node;
            }
            else
            {
                start = port1.Node;
                end = port2.Node;
            }

            // Searches forward from end along output and undirected links. Reaching start means a
            // path end → start exists, which the new start → end link would close into a cycle. In
            // _scratchMap, 1 marks a pushed node and 2 a visited node, but only presence is
            // tested.
            _scratchMap.Clear();
            _nodeStack.Clear();
            _scratchMap[end] = 1;
            _nodeStack.Push(end);
            while (_nodeStack.Count > 0)
            {
                // Depth-first search
                var node    = _nodeStack.Pop();
                _scratchMap[node] = 2;
                
                for (int i = 0; i < node.Ports.Length; i++)
                {
                    var port = node.Ports[i];
                    if (port.IsConnected)
                    {
                        switch (port.Function)
                        {
                            case EnergyNetworkPortFlags.FunctionInput: continue;
                            case EnergyNetworkPortFlags.FunctionOutput:
                            case EnergyNetworkPortFlags.None: 
                                var connectedPortNode = port.Connection.GetOtherPort(port).Node;
                                if (connectedPortNode == start) return true;
                                
                                if (!_scratchMap.ContainsKey(connectedPortNode))
                                {
                                    _scratchMap[connectedPortNode] = 1;
                                    _nodeStack.Push(connectedPortNode);
                                }
                                break;
                        }
                        

                    }
                }
            }
            
            
            return false;
        }
    }

    /// <summary>
    /// Link between two ports; subclasses supply the settling and the visual.
    /// </summary>
    public abstract class EnergyNetworkConnection
    {
        public EnergyNetworkPort Port1;
        public EnergyNetworkPort Port2;

        /// <summary>
        /// True only when both owning entities currently have a game object.
        /// </summary>
        public bool ShouldHaveVisual => Port1.Node.Owner.GO && Port2.Node.Owner.GO;
        
        /// <summary>
        /// Returns Port1 for any port that is not Port1, including a port that is not on this link.
        /// </summary>
        public EnergyNetworkPort GetOtherPort(EnergyNetworkPort port)
        {
            return Port1 == port ? Port2 : Port1;
        }

        public abstract void SettleFlow(EnergyNetworkFlowContext contextl);
        
        public abstract void DestroyVisual();
        public abstract void CreateVisual();
        public abstract void UpdateVisualPosition();

        /// <summary>
        /// True when one end is an input and the other an output.
        /// </summary>
        public bool IsDirected => (Port1.Function ^ Port2.Function) == EnergyNetworkPortFlags.FunctionBitsInOut;
    }
}
