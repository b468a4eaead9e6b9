/*
 * Trigger filter that never matches entities and matches plain GameObjects on the projectile
 * layer. CTriggerZone records those by instance ID and reports them with an empty entity id.
 */
using UnityEngine;

namespace ylands.scripts {
	[Script(Name = "Any projectile")]
	public sealed class EditProjectileTriggerObject : EditTriggerObject
	{
        public EditProjectileTriggerObject()
		{
		}
		internal override bool TestEntity (Entity entity)
		{
			return false;
    	}
        internal override bool TestNoEntityGameObject(GameObject gameObject)
        {
            if (gameObject.layer == g.Constant.LayerProjectile)
            {
                return true;
            }
            return (gameObject.layer == g.Constant.LayerProjectile);
        }
	}
}
