/*
 * Editor-facing prototype data for vehicles: speed limits, optional default helm and anchor-lever
 * prototypes, and cached default parts. New builds a Vehicle, whose Initialize calls
 * CreateDefaultSubEntities to put a fresh variant of each cached part on the vehicle's surface
 * list. The property count comes from Vehicle.VehicleProperties._COUNT.
 */
using System;
using UnityEngine;
using ylands.gui;
using ylands.persistence;

namespace ylands
{
	//===============================================================================================
	public class VehiclePrototype : UnitPrototype
	{
		//===============================================================================================
		//###<< Variables Declaration >>###
		
		[Editor(Group = "Motion")]
		public float MaxSpeed = 0;
		
		[Editor(Group = "Motion")]
		public float MinSpeed = 0;
		
		[ReferenceEditor(Optional = true, Name = "DefaultHelm")]
		[SerializeAsReference]
		public EntityPrototype DefaultHelm = null;
		
		[ReferenceEditor(Optional = true, Name = "DefaultAnchorLever")]
		[SerializeAsReference]
		public EntityPrototype DefaultAnchorLever = null;

		public struct CachedPartData
		{
			public EntityPrototype Entity;
			public Vector3 LocalPosition;
			public Quaternion LocalOrientation;
		};
		/// <summary>
		/// Null when there are no default parts; CreateDefaultSubEntities then adds nothing.
		/// </summary>
		protected CachedPartData[] _defaultParts;

		//===============================================================================================
		//###<< Methods >>###
		public PrefabReference prefab { get { return WorldPrefabs[0]; } }

		//===============================================================================================
		public override Entity New()
		{
			return new Vehicle();
		}
		
		protected override Int32 PropertyCount
		{
			get { return (Int32) Vehicle.VehicleProperties._COUNT; }
		}

		private static ylands.persistence.XmlCodec GetCustomXmlCodec()
		{
			return BuildEntityXmlCodec(typeof(VehiclePrototype));
		}


		//===============================================================================================
		public void CreateDefaultSubEntities(Vehicle vehicle)
		{
			//-----------------------------------------------------------------------------------------
			if (this._defaultParts == null) {
				return;
			}

			for (int i = 0; i < this._defaultParts.Length; i++)
			{
				// Each part gets a random variant at its cached local pose. Entities are only
				// listed here; Vehicle.OnGOAssigned and AddToWorld later give them game objects
				// and world entries.
				Entity entity = EntityUtility.CreateVariant(
					this._defaultParts[i].Entity,
					EntityVariantDescriptor.Random,
					this._defaultParts[i].LocalPosition,
					this._defaultParts[i].LocalOrientation);

				vehicle.ObjectsOnSurface.Add(entity);
			}
		}
	}
}
