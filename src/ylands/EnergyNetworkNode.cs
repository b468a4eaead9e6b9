/*
 * Turns an entity module into a node of an energy network. A node joins a network when added to
 * the world, reusing a network uid it already holds or allocating a new one. On removal it leaves
 * the network, which cuts its links through EnergyNetwork.RemoveNode. When the game object
 * appears, each port gets its transform and angle constraint from the EnergyPortScript and
 * connection visuals are built; when the object goes, the visuals are destroyed but the links
 * stay. Subclasses provide the ports, generated energy and per-node settling, and GetPairedPort
 * says which ports pass flow through.
 */
using System.Collections.Generic;
using UdpKit;
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    [OneSubclassPerPrototype(typeof(EntityEnergyNetworkNodeDesignation))]
    public abstract class EntityEnergyNetworkNodeDesignation : EntityPrototypeFacet
    {
        protected EntityEnergyNetworkNodeDesignation()
        {
        }
    }
    
    public abstract class EnergyNetworkNode : PermanentModuleBase
    {
        public readonly Vector3     PORT_SIZE    = new Vector3(0.4f, 0.4f, 0.4f);
        
        public float                EnergyUsed;
        public float                EnergyNeeded;
        
        public EnergyNetworkPort[]  Ports;
        
        public EnergyPortScript     PortScript;
        
        public abstract float       EnergyGenerated { get; }
        
        public Entity Owner => Entity;

        /// <summary>
        /// NetworkUid is kept apart from Network because it can be valid before any network object
        /// is attached, and _RemoveFromNetwork uses it as the membership test.
        /// </summary>
        public EnergyNetwork        Network { get; private set; }

        public Yuid                  NetworkUid { get; private set; }
        
        public abstract void SettleFlow(EnergyNetworkFlowContext context);
        
        public abstract EnergyNetworkPort GetPortFromInOutIndex(bool output, int index);

        /// <summary>
        /// Runs only while no network object is attached.
        /// </summary>
        public override void OnAddedToWorld()
        {
            if (Network == null)
            {
                var simulation = Owner.World._energySimulation;
                // A uid already set is reused so the node rejoins that network, and
                // GetOrCreateNetwork builds the network if the simulation lacks it.
                var networkUid = NetworkUid;
                if (!networkUid.IsValid) networkUid = simulation.AllocateNetworkId();
                var network    = simulation.GetOrCreateNetwork(networkUid);
                _AssignToNetwork(network);
            }
        }

        public override void OnRemovedFromWorld()
        {
            _RemoveFromNetwork();
        }

        /// <summary>
        /// Appends the node to the new network's list without removing it from a previous one;
        /// Connect and SplitToNetworksByComponents take care of the old list themselves.
        /// </summary>
        public void _AssignToNetwork(EnergyNetwork network)
        {
            this.Network    = network;
            NetworkUid      = network.Uid;
            this.Network.Nodes.Add(this);
        }
        
        /// <summary>
        /// Does nothing when the node holds no valid uid. RemoveNode runs while Network is still
        /// set and may dispose or split the network.
        /// </summary>
        public void _RemoveFromNetwork()
        {
            if (NetworkUid.IsValid)
            {
                this.Network.RemoveNode(this);
                NetworkUid = Yuid.Empty;
                this.Network = null;
            }
        }

        /// <summary>
        /// Rebuilds the visuals of connected ports so they follow the moved node.
        /// </summary>
        public override void OnRelocateOrReorient()
        {
            // Adapt visuals to positions
            for (int i = 0; i < Ports.Length; i++)
            {
                if (Ports[i].IsConnected)
                {
                    Ports[i].Connection.DestroyVisual();
                    Ports[i].Connection.CreateVisual();
                }
            }
        }

        /// <summary>
        /// Pass-through hook that returns the port on this node carrying flow on from the given
        /// one, or null. DirectNetworkFlow and UndirectNetworkFlow walk chains through it.
        /// </summary>
        public virtual EnergyNetworkPort GetPairedPort(EnergyNetworkPort port)
        {
            return null;
        }
        
        /// <summary>
        /// Returns one entry per port in port order, with null for an unconnected port;
        /// SetPortConnections expects the same order.
        /// </summary>
        public List<EnergyNetworkConnection> GetPortConnections()
        {
            var portConnections = new List<EnergyNetworkConnection>();
            for (int i = 0; i < Ports.Length; i++)
            {
                portConnections.Add(Ports[i].Connection);
            }

            return portConnections;
        }

        /// <summary>
        /// Used to reattach port connections, as these connections are not directly (!) accessible from the node,
        /// but from the ports.
        /// </summary>
        /// <param name="connections"></param>
        public void SetPortConnections(List<EnergyNetworkConnection> connections)
        {
            // Only the ports' Connection fields are set; the connections' own Port1/Port2, visuals
            // and network membership are left alone. connections needs at least Ports.Length
            // entries.
            for (int i = 0; i < Ports.Length; i++)
            {
                Ports[i].Connection = connections[i];
            }
        }
        public override void OnGoAttached()
        {
            PortScript = Owner.GO.GetComponent<EnergyPortScript>();
            // Without an EnergyPortScript the ports keep no transforms and no visuals are built.
            if (!PortScript)
            {
                Debug.LogErrorFormat("Fixme: Missing EnergyPortScript on {0} or remove energy facet from", Owner.Prefab.Name, Owner.Prototype);
                return;
            }

            for (int i = 0; i < Ports.Length; i++)
            {
                // The same angle constraint from the script is given to every port.
                Ports[i].Constraint = PortScript._angleConstraint;
            }
            OnGoAdded_SetupPorts(Ports, PortScript.Ports);
        }

        public override void OnGoRemoved()
        {
            OnGoRemoved_ClearPorts(Ports);
            PortScript = null;
        }

        public virtual void OnFocusChanged(bool focus)
        {
        }

        protected void OnGoAdded_SetupPorts(EnergyNetworkPort[] ports, Transform[] locations)
        {
            if (ports.Length != locations.Length)
            {
                Debug.LogErrorFormat("model x go port count missmatch {0} x {1} on {2}", 
                    ports.Length, locations.Length, Entity);
            }

            // If the counts differ, only the ports that have a matching location are set up.
            for (int i = 0; i < Mathf.Min(ports.Length, locations.Length); i++)
            {
                ports[i].Transform = locations[i];

                EnergyNetworkPort port = ports[i];
                // A visual appears only once both ends have game objects, so whichever end
                // attaches second builds it.
                if (port.IsConnected && port.Connection.ShouldHaveVisual)
                {
                    port.Connection.CreateVisual();
                }
            }
        }
        
        /// <summary>
        /// Binds ports to the node; MyIndex is the array position that EnergyPortId stores, so port
        /// order must stay stable.
        /// </summary>
        protected static void SetupPorts(EnergyNetworkNode self, params EnergyNetworkPort[] ports)
        {
            self.Ports = ports;
            for (int i = 0; i < self.Ports.Length; i++)
            {
                self.Ports[i].Node     = self;
                self.Ports[i].MyIndex  = i;
            }
        }
        
        
        /// <summary>
        /// Destroys visuals only; the links and network membership stay.
        /// </summary>
        protected static void OnGoRemoved_ClearPorts(EnergyNetworkPort[] ports)
        {
            for (int i = 0; i < ports.Length; i++)
            {
                if(ports[i].IsConnected)
                {
                    ports[i].Connection.DestroyVisual();
                }
            }
        }
        
        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            _SetParentAndPropertyBufferOffset(parent, ref propertyBufferOffset, 0);
        }
    }
}
