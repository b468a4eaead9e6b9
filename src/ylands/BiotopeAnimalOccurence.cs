namespace ylands
{
    [DataVersion(0)]
    public class BiotopeAnimalOccurence
    {
        // Animal Prototype that will be generated
        [SerializeAsReference]
        [ReferenceEditor]
        public EntityPrototype Animal;

        // How dense the animals are seeded
        public float Density;

        /// <summary>
        /// Group settings used when spawning this animal.
        /// </summary>
        public AnimalGroupDefinition[] GroupDefinitions;
    }
}
