/*
 * Defines elevator modules that carry no persistent data of their own. Rails derive from an in-out
 * energy node whose flow settling does nothing, and the platform is a plain permanent module. Each
 * module type has a nested facet that creates it and attaches it to new entities. A rail registers
 * itself with ElevatorRailsManager when its GameObject is attached.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    public abstract class ElevatorAbstractRail : InOutEnergyNode
    {
        const int BinaryFormatVersion = 0;



        protected ElevatorAbstractRail() : base()
        {
        }



        /// <summary>
        /// Serialization is empty on both sides, so nothing is written and nothing is read, which
        /// keeps the two in step.
        /// </summary>
        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }

        /// <summary>
        /// Rail pieces and stop blocks have no ports, so no energy flows through them.
        /// </summary>
        public override void SettleFlow(EnergyNetworkFlowContext context)
        {
        }
    }

    public class ElevatorPlatformModule : PermanentModuleBase
    {
        public class ElevatorPlatformFacet : EntityPrototypeFacet
        {
            public override void SetupInstance(Entity newObject)
            {
                ElevatorPlatformModule ep = new ElevatorPlatformModule();
                newObject.AddModule(ep);
            }
        }

        public ElevatorPlatformModule() : base()
        {
        }

        const int BinaryFormatVersion = 0;

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }
    }

    public class ElevatorRailModule : ElevatorAbstractRail
    {
        public class ElevatorRailFacet : EntityPrototypeFacet
        {
            public override void SetupInstance(Entity newObject)
            {
                ElevatorRailModule r = new ElevatorRailModule();
                // Initialized with zero values before the module is added to the entity.
                r.Initialize(0, 0, 0f);
                newObject.AddModule(r);
            }
        }

        public ElevatorRailModule() : base()
        {

        }

        const int BinaryFormatVersion = 0;
     

        public override void OnGoAttached()
        {
            // Each call to this method registers the rail with the manager.
            ElevatorRailsManager.AddRailModule(this);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
        }
    }
}
