/*
 * Entity module that replaces its item with another item after it has spent enough time at a high
 * enough temperature, as set by its HeatInteraction Model. It registers with the world's
 * HeatSimulation when its game object attaches. On removal it unregisters, detaches from its heat
 * sources and drops its particle. Heat sources and the simulation's periodic tick call UpdateHeat,
 * which adds up time above the threshold, rereads the hottest source and schedules the next check.
 * Once the time is exceeded, the master replaces the entity with the product.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.persistence;

namespace ylands {

    public class HeatReactorModule : EntityModule
    {

        private const int BinaryFormatVersion = 1;

        /// <summary>
        /// Kept up to date by created and destroyed events. The highest Temperature among these
        /// sources sets _temperature.
        /// </summary>
        public List<HeatSourceModule> HeatSources = new List<HeatSourceModule>();
        /// <summary>
        /// Seconds spent at or above Model.Temperature, summed across UpdateHeat calls and saved
        /// with the module.
        /// </summary>
        public float _elapsedTransitionTime;
        /// <summary>
        /// Real time of the last evaluation; the gap up to the next call is added to
        /// _elapsedTransitionTime.
        /// </summary>
        public float _lastEvalTime;
        
        public HeatInteraction Model;

        public int _temperature;
        /// <summary>
        /// When set, the simulation's tick calls UpdateHeat once real time reaches this value; null
        /// means no timed check is pending.
        /// </summary>
        public float? _nextUpdateTime;
        private PrefabReference _currentParticlePrefab;
        private GameObject _particleGo;

        public Entity Entity { get; set; }

        public override void OnAttach(Entity parent, ref int propertyBufferOffset) {
            Entity = parent;
        }

        public override void OnGoAttached() {
            Entity.World._heatSimulation.AddHeatReactor(this);
        }

        public override void OnGoRemoved() {
            Entity.World._heatSimulation.UnregisterHeatReactor(this);
            // Each source drops this reactor before the list is cleared.
            for(int i = 0; i < HeatSources.Count; i++) {
                HeatSources[i].RemoveReactor(this);
            }
            HeatSources.Clear();
            // Requests no particle, which destroys a shown particle while the entity still has a
            // game object.
            SynchronizeLocalParticleState(default(PrefabReference));
        }

        public override bool HandleEvent(string name, object data) {
            // On despawn the module removes itself; the event is never reported as handled.
            if(name == "_int.despawned") {
                WuRemoveModule.Fire(Entity, this);
            }
            return false;
        }

        /// <summary>
        /// Created and destroyed events edit the source list first. Any other type, such as the
        /// simulation's intensity-changed dummy, only re-evaluates the reactor.
        /// </summary>
        public void UpdateHeat(HeatEvent he) {
            switch(he.Type) {
                case HeatEventType.HEAT_SOURCE_DESTROYED: {
                    // Removing a source that is not in the list is only logged.
                    if(!HeatSources.Remove(he.Source)) {
                        Debug.LogError("invalid heat source remove: " + he.Source + " from " + Entity);
                    }
                    break;
                }
                case HeatEventType.HEAT_SOURCE_CREATED: {
                    if(HeatSources.IndexOf(he.Source) == -1) {
                        HeatSources.Add(he.Source);
                    } else {
                        Debug.LogError("duplicate heat source add: " + he.Source + " to " + Entity);
                    }
                    break;
                }
            }
            // This check uses the temperature from the previous evaluation, before the sources are
            // reread below, so the time spent hot since _lastEvalTime is credited.
            if(_temperature >= Model.Temperature) {
                _elapsedTransitionTime += YTime.Real - _lastEvalTime;
                // Only the master spawns the product and destroys the entity. For example, with
                // Time 10, elapsed 8 and 3 s since the last evaluation, the total reaches 11,
                // which is above 10, so the item changes.
                if(g.IsMaster && _elapsedTransitionTime > Model.Time) {
                    int count = 1;
                    Item item = Entity.GetModule<Item>();
                    // The product keeps the stack count; an entity that is not an item yields one
                    // product.
                    if(item != null) {
                        count = item.Count;
                    } else {
                        Debug.LogError("heat interaction on a non-item entity");
                    }
                    ItemPrototype product = Model.Product;
                    Entity ent = EntityUtility.CreateItemWorldRep(product, EntityVariantDescriptor.Random, count, Entity.Position, Entity.Orientation);
                    g.SpawnStaticEntity(new SpawnJob(ent), true);
                    g.DestroyEntity(Entity, true);
                    // Returns early because the entity is being destroyed.
                    return;
                }
            }
            // 20 is the floor, so a reactor with no sources, or only cooler ones, reads 20.
            _temperature = 20;
            for(int i = 0; i < HeatSources.Count; i++) {
                _temperature = Mathf.Max(HeatSources[i].Temperature, _temperature);
            }
            PrefabReference particle = default(PrefabReference);
            _nextUpdateTime = null;
            if(_temperature >= Model.Temperature) {
                // max is the wait until the change is due. It is shortened to the particle delay
                // while the particle is not yet shown. For example, Time 10, ParticleDelay 4 and
                // elapsed 1 give min(9, 3) = 3 s.
                float max = Model.Time - _elapsedTransitionTime;
                if(Model.Particle.IsValid) {
                    if(_elapsedTransitionTime >= Model.ParticleDelay) {
                        particle = Model.Particle;
                    } else {
                        max = Mathf.Min(max, Model.ParticleDelay - _elapsedTransitionTime);
                    }
                }
                // Below the threshold this stays null and the reactor is not rescheduled.
                _nextUpdateTime = max + YTime.Real;
            }
            SynchronizeLocalParticleState(particle);
            _lastEvalTime = YTime.Real;
            if(_nextUpdateTime != null) {
                // Puts the reactor back into the active set, so Simulate calls UpdateHeat again
                // after _nextUpdateTime.
                Entity.World._heatSimulation._activeReactors.Add(this);
            }
        }

        private void SynchronizeLocalParticleState(PrefabReference particleToShow) {
            // Nothing happens when the requested particle is already the current one.
            if(_currentParticlePrefab.Equals(particleToShow))
                return;
            // Without a game object the request is not recorded, so a later call tries again.
            if(Entity.GO) {
                if(_particleGo) {
                    Object.Destroy(_particleGo);
                    _particleGo = null;
                }
                if(particleToShow.IsValid) {
                    _particleGo = Object.Instantiate(particleToShow.Prefab);
                    _particleGo.transform.parent = Entity.Transform;
                    // Sits 0.1 above the entity origin.
                    _particleGo.transform.localPosition = Vector3.zero + Vector3.up * 0.1f;
                    _particleGo.transform.localScale = Vector3.one;
                }
                _currentParticlePrefab = particleToShow;
            }
        }

        /// <summary>
        /// Field order must match DeserializeFromBinary; Model is stored by its ID.
        /// </summary>
        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context) {
            s.Write(Model.ID);
            s.Write(_elapsedTransitionTime);
            s.Write(_lastEvalTime);
            s.Write(_temperature);
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int formatVersion) {
            // Looks up the interaction in the database by the saved ID.
            Model = g.DB.GetHeatInteraction(new AssetID(s.ReadInt()));
            _elapsedTransitionTime = s.ReadFloat();
            _lastEvalTime = s.ReadFloat();
            _temperature = s.ReadInt();
        }

    }

}
