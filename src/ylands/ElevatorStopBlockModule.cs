/*
 * Defines an elevator rail module that saves no state of its own. It registers itself with the
 * rail network manager once its game object is attached, so its collider can be tested against the
 * rails already placed.
 */
using System.Runtime.CompilerServices;
using ylands;

namespace ylands
{
	public class ElevatorStopBlockModule : ElevatorAbstractRail
	{
		public ElevatorStopBlockModule()
		{
		}
        
		public override void OnGoAttached()
        {
			ElevatorRailsManager.AddRailModule(this);
        }

		public override void DeserializeFromBinary(ylands.persistence.BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
		{
		}

		public override void SerializeToBinary(ylands.persistence.BinarySerializer s, ObjectWriteContext context)
		{
			
		}

		private const int BinaryFormatVersion = 0;

		public class ElevatorStopBlockFacet : EntityPrototypeFacet
        {
			public ElevatorStopBlockFacet()
            {
            }

			/// <summary>
			/// Builds a fresh module for each entity of this prototype, initialises it with
			/// all-zero arguments and adds it to the entity.
			/// </summary>
			public override void SetupInstance(Entity newObject)
			{
				ElevatorStopBlockModule elevatorStopBlockModule = new ElevatorStopBlockModule();
				elevatorStopBlockModule.Initialize(0, 0, 0f);
				newObject.AddModule(elevatorStopBlockModule);
			}
        }        
	}
}
