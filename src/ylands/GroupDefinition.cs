/*
 * Describes animal groups as a size range and a set of substitutions. Each substitution names an
 * animal prototype with a Vector2 percentage and VectorI2 size bounds.
 */
using ylands.persistence;
using UnityEngine;

namespace ylands
{
	[DataVersion(0)]
	public class AnimalSubstitutionInGroup
	{
        [SerializeAsReference, ReferenceEditor]
        public EntityPrototype animal;
        public Vector2 percentage;
        public VectorI2 sizeBounds;

        /// <summary>
        /// Defaults are size bounds 0 to 99 and a percentage pair of 0.25 and 0.5.
        /// </summary>
        public AnimalSubstitutionInGroup() {
            sizeBounds = new VectorI2(0,99);
            percentage = new Vector2(0.25f, 0.5f);
        }
    }

    [DataVersion(0)]
    public class AnimalGroupDefinition
    {
        public int minSize;
        public int maxSize;
        public AnimalSubstitutionInGroup[] substitutions;
    }
}
