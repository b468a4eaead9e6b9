/*
 * Base module for entities that blow up. Explode is called directly or on the internal died event;
 * it sets Exploded and starts a coroutine on the entity's script. After an optional delay, the
 * coroutine finds the entity's position, passes it to ExplosiveManager with the facet's radius and
 * damage, and then disintegrates the entity.
 */
using UnityEngine;
using System.Collections;

namespace ylands 
{    
    public abstract class Explosive : PermanentModuleBase
    {
        public ExplosiveFacet Facet { get; set; }
        public bool Exploded { get; set; }
        public Player Owner { get; set; }

        public abstract void Simulate(float dtReal);

        private const float CHAIN_REACTION_TIMEOUT = 0.003f;



		public void Explode(Entity instigator, bool immediately)
		{
			if(Entity != null && Entity.World != null)
			{
				if(Exploded == false)
				{
					// Set before the coroutine starts, so a repeated call, for example during a
					// chain of explosions, does nothing.
					Exploded = true;

					if(immediately == true)
					{
						Entity.Script.StartCoroutine(ExplodeCoro(instigator, 0.0f));
					}else
					{						
						Entity.Script.StartCoroutine(ExplodeCoro(instigator, 0.2f));
					}
				}
			}
		}			
		
		public override bool HandleEvent(string type, object data)
		{
			if(type == "_int.died")
			{	
				
				// Death takes the delayed 0.2 s path, with the damage source as instigator.
				Explode((data as DamageInstance).Source, false);

                return true;
			}

            return false;
		}
		
		private IEnumerator ExplodeCoro(Entity instigator, float delay)
		{
			if(delay > 0.0f)
			{
				yield return YieldersUtil.WaitForSeconds(delay);
			}

			if(Entity != null && Entity.World != null)
			{				
				Vector3 position = new Vector3();
				
				if(Entity.Transform != null)
				{
					position = Entity.Transform.position;				
				}else if(Entity.Storage != null)
				{
					position = Entity.Storage.Transform.position;				
				}
				
				// A zero vector means neither a transform nor a storage was found, and the
				// explosion is skipped.
				if(position != new Vector3())
				{
					ExplosiveManager.Explode(Entity.World._explosiveSimulation, position, Facet.Radius, Facet.Damage, instigator,ExplosionParticle.ParticleType.Explosion);
					Entity.UDisintegrate(instigator);
				}			
			}			
		}               		
    }
}
