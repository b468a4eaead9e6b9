/*
 * Play-time particle effect. Init places a dummy entity at the edit object's position and rotation
 * and gives it a PlayParticleEffectGLModule holding the effect and the enabled flag. OnEnable
 * later switches that module on or off.
 */
using ylands.scripts;
using ylands.persistence;
using UnityEngine;

namespace ylands.scripts
{
    public partial class PlayParticleEffectGL: PlayGameLogicObject
    {
        private Entity dummyEntity;

        internal override void Init(WorldData worldData)
        {
            EditParticleEffectGL eglo = Eglo as EditParticleEffectGL;
            
            // With no particle set, no dummy is made, and OnEnable then returns without doing
            // anything.
            if (eglo.ParticleEffect.Particle != null)
            {
                //Create dummy entity
                Entity dummy = EntityUtility.CreateVariant(DummyGLEntityPrototype(),
                    EntityVariantDescriptor.Random, Eglo.Position, Quaternion.Euler(Eglo.EulerAngles));
                dummy.AddToWorld(worldData, null);
                dummyEntity = dummy;
                
                //Set effect
                PlayParticleEffectGLModule module = new PlayParticleEffectGLModule();
                dummy.AddModuleUnchecked(module);
                module.IsActive = eglo.enabled;
                module.ParticleEffect = eglo.ParticleEffect;
            }
            
        }

        public override  void OnEnable(bool enabled)
        {
            Debug.Log("ENABLE "+ Eglo.Position);
            if (dummyEntity == null)
                return;
            // Setting IsActive to the value it already has does nothing, so repeated calls send no
            // extra play or stop.
            PlayParticleEffectGLModule m = dummyEntity.GetModule<PlayParticleEffectGLModule>();
            m.IsActive = enabled;
        }

        /// <summary>
        /// The effect keeps its state on its dummy entity, so its data section is empty.
        /// </summary>
        protected override void DoSerialize(BinarySerializer bs)
        {
        }

        protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
        {
            return true;
        }

        public override void ResetToDefaultValues()
        {
            
        }
    }
}
