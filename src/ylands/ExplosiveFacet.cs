/*
 * Prototype data that Explosive reads: explosion radius and damage.
 */
namespace ylands 
{
	public abstract class ExplosiveFacet : EntityPrototypeFacet
    {
        public float Radius;
        public int Damage;
    }
}
