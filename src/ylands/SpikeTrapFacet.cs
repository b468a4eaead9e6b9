/*
 * Holds spike-trap prototype data. SpikeTrapModule copies Versatile, Damage and StatusEffects into
 * CSpikeTrap on the master.
 */
namespace ylands
{
  public class SpikeTrapFacet : EntityPrototypeFacet
  {
    public override void SetupInstance(Entity newObject)
    {
      SpikeTrapModule trap = new SpikeTrapModule();
      newObject.AddModule(trap);
    }
    public bool Versatile;

    public int Damage;
    public UnitStatusEffect[] StatusEffects;
  }
}
