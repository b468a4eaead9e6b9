/*
 * A container contract: add, remove and reposition animals, and query by sphere or box into a list
 * the caller supplies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
	public interface IAnimalStructure
	{
		void Add(Animal animal);

		void Remove(Animal animal);

		void UpdatePosition(Animal animal);

		bool SphereCast(Vector3 center, float radius, List<Animal> result);

		bool BoxCast(Bounds bounds, List<Animal> result);
	}
}
