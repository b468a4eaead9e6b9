/*
 * Trigger filter that matches any entity whose runtime type is Animal or derives from it.
 */
namespace ylands.scripts {
    [Script(Name = "Any animal")]
    public sealed class EditAnyAnimalTriggerObject : EditTriggerObject {
        internal override bool TestEntity(Entity entity) {
            return entity is Animal;
        }
    }
}
