/*
 * Carries an entity together with a boolean visibility flag as one value-type event.
 */
namespace ylands
{
  using UnityEngine;

  public struct EntityVisibilityChangeEvent
  {
    public Entity Entity;
    public bool Visibile;

    public EntityVisibilityChangeEvent(Entity entity, bool visibile)
    {
      Entity = entity;
      Visibile = visibile;
    }
  }
}
