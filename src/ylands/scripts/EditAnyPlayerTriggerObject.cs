/*
 * Trigger filter that matches any entity whose runtime type is Player.
 */
namespace ylands.scripts {
    [Script(Name = "Any player")]
    public sealed class EditAnyPlayerTriggerObject : EditTriggerObject {        
		internal override bool TestEntity(Entity entity) {
			return entity is Player;
        }


    }
}
