/*
 * Trigger filter that matches any entity whose prototype has an ItemPrototype facet, whatever the
 * entity's runtime type.
 */
namespace ylands.scripts {
	[Script(Name = "Any item")]
    public class EditAnyItemTriggerObject : EditTriggerObject
	{
        public EditAnyItemTriggerObject()
		{
		}
		internal override bool TestEntity (Entity entity)
		{
			return (entity.Prototype.GetFacet<ItemPrototype> () != null);
    	}
	}
}
