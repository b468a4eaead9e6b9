using System;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Describes what a bait attracts and how far it reaches. Every entity built from this
	/// prototype gets a BaitModule.
	/// </summary>
	public class BaitFacet : EntityPrototypeFacet
	{
		public override void SetupInstance(Entity newObject)
		{
			newObject.AddModuleUnchecked(new BaitModule());
		}

		/// <summary>
		/// Omnivores match both bait types. For example, a Carnivore bait accepts Carnivore and
		/// Omnivore animals but rejects a Herbivore, and any other type value matches nothing.
		/// </summary>
		public bool TestAnimal(Animal animal)
		{
			switch (this.Type)
			{
			case BaitFacet.BaitType.Carnivore:
				return animal.Prototype.ConsumptionClass == AnimalPrototype.ConsumptionClasification.Carnivore || animal.Prototype.ConsumptionClass == AnimalPrototype.ConsumptionClasification.Omnivore;
			case BaitFacet.BaitType.Herbivore:
				return animal.Prototype.ConsumptionClass == AnimalPrototype.ConsumptionClasification.Herbivore || animal.Prototype.ConsumptionClass == AnimalPrototype.ConsumptionClasification.Omnivore;
			default:
				return false;
			}
		}

		public float Radius;

		public BaitFacet.BaitType Type;

		public enum BaitType
		{
			Carnivore,
			Herbivore
		}
	}
}
