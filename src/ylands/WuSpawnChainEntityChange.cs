/*
 * World update that replaces an entity with the entity of a transition's target link. Fire runs
 * where the event was handled: it may drop loot, applies the change locally with replication off,
 * then dispatches this update with the old entity ID and the transition index. Receivers replay
 * the change by finding the old entity and calling Apply. Apply builds the new entity and carries
 * over HP, name, version and some modules. It then destroys the old entity and either puts the new
 * one back into storage or spawns it for clients.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = System.Object;

namespace ylands
{
    internal class WuSpawnChainEntityChange : WorldUpdate
    {
        public Yuid OldEntityId;
        public int TransitionIndex;

        public static void Fire(SpawnChainBehaviorModule data, int transitionIndex, Object transitionInstigator)
        {
            var tr = data.Link.Transitions[transitionIndex];
            var tr2 = tr.Transition;
            Entity oldE = data.Object;

            if (tr2.SpawnDrop)
            {
                // damage source spawn, otherwise spawn loot
                Player  player = null;
                // Loot is credited to a player only for the died transition when a player caused
                // it; otherwise no player is passed.
                if (tr.Name == "_int.died" && transitionInstigator is Player)
                    player = (Player)transitionInstigator;

                EntityUtility.DropAssociatedLoot(oldE.Prototype.SourceElements, oldE, player, true, DamageCause.WRATH_OF_ADMIN);
            }

            Yuid oldId = oldE.Uid;

            // Apply runs with replication off; other peers get the change only through the update
            // dispatched below.
            g.World._ToggleReplication(false);
            Apply(oldE, data, tr2);
            g.World._ToggleReplication(true);

            
            Dispatch(new WuSpawnChainEntityChange { OldEntityId = oldId, TransitionIndex = transitionIndex });
        }

        public static void Apply(Entity entity, SpawnChainBehaviorModule data, SpawnChainTransition transition)
        {
            Entity newEntity = null;

            ReplaceStoredEntityDelegate handler = null;
            // The storage replacer is taken before the old entity is destroyed, so the new entity
            // can take its place.
            var storage = entity.Storage;
            if (storage != null)
                handler = storage.GetStoredObjectReplacer(entity);

            if (transition.Target != null)
            {
                // The module is pointed at the target link first because CreateScLink builds the
                // new entity from it, reusing the old Uid.
                data.Link = transition.Target;
                newEntity = EntityUtility.CreateScLink(
                    data,
                    entity.Position,
                    entity.Orientation,
                    entity.Uid);

                // if we specified to retain hp, clamp remaining hp to new max
                if (transition.RetainHp)
                    newEntity._SetProperty((int)EntityProperties.HP, Mathf.Clamp(entity.HP, 0, newEntity.MaxHP));

                if (entity.NameTr != entity.NameOrigin)
                    newEntity.SetName(entity.NameTr);

                // Both entities get the next version, so 4 becomes 5, and the byte wraps from 255
                // to 0.
                newEntity.Version =  entity.Version = (byte)(entity.Version + 1);
            }

            // Particles play even when there is no target and the entity is only removed.
            if (transition.Particles.IsValid)
                EffectUtility.ParticlesLocal(entity.Position, transition.Particles, particleScale: EntityUtility.GetParticleEffectScale(entity, 1));

            if (newEntity != null)
            {
                // Modules are moved before the old entity is destroyed, so they survive it.
                SwitchEntityModules(entity, newEntity);
                entity.RemoveModule(data);
            }

            if (transition.Fade && entity.Script)
            {
                EntityUtility.CreateFadeOutProxy(entity.GO);
            }

            // The destroy goes through the local dispatcher rather than the current one.
            WorldUpdateDispatcher.PushCurrent(LocalUpdateDispatcher.Instance);
            g.DestroyEntity(entity, true);
            WorldUpdateDispatcher.PopCurrent();

            if (newEntity != null)
            {
                /* NOTE: we need to re-attach the entity to the storage info and handle
                 the case where the entity cannot be stored in the new entity. This
                 can be the case for things like if the entity can store "bigger" objects
                 than the new entity, for example a crate with a full space and a deed
                 can have switched to a rock without a deed (previously flag would be
                 combined and rock could have full space while having a deed placed inside)
                */

                bool replaced = false;
                if (handler != null)
                {
                    WorldUpdateDispatcher.PushCurrent(LocalUpdateDispatcher.Instance);
                    replaced = handler(newEntity);
                    WorldUpdateDispatcher.PopCurrent();
                }

                // If the storage took the new entity, it is added with that storage; otherwise it
                // is spawned for clients and fades in if the transition fades.
                newEntity.AddToWorld(g.World, replaced ? storage : null);

                if (!replaced)
                {
                    EntityActivationFlags flags = EntityActivationFlags.None;
                    if (transition.Fade)
                        flags |= EntityActivationFlags.Fade;

                    WuEntityCreate.SpawnClientEntity(newEntity, flags);
                }
            }
        }

        protected override void DoSerialize(ylands.persistence.BinarySerializer s)
        {
            // The field order must match DoDeserialize.
            s.Write(OldEntityId);
            s.Write(TransitionIndex);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer d)
        {
            OldEntityId = new Yuid(d.ReadUInt());
            TransitionIndex = d.ReadInt();
        }

        public override bool UpdateClientState(ClientGameState state)
        {
            var entity = g.World.GetEntity(OldEntityId);
            var data = entity != null ? entity.GetModule<SpawnChainBehaviorModule>() : null;

            if (data != null)
            {
                // The transition is taken from the link that the entity's prototype belongs to, so
                // the index matches only if that is the same link Fire used.
                var transitions = entity.Prototype.ParentLink.Transitions;
                var tr = transitions[TransitionIndex].Transition;
                Apply(entity, data, tr);
            }

            else
                Debug.LogErrorFormat("Transitioning missing entity {0} to {1}", OldEntityId, TransitionIndex);

            return false;
        }

        /// <summary>
        /// Moves the old entity's workstation, energy node and sign post modules onto the new
        /// entity so their state carries over.
        /// </summary>
        public static void SwitchEntityModules(Entity entity, Entity newEntity)
        {
            // Remove and attach modules from old to new entity

            {
                var oldWsm = entity.GetModule<WorkstationModule>();
                if (oldWsm != null)
                {
                    // The new entity's own workstation only supplies its crafting time multiplier
                    // and is then removed, leaving the old module in its place.
                    var newWsm = newEntity.GetModule<WorkstationModule>();

                    // copy parameter modifier
                    oldWsm.CraftingTimeMultiplier = newWsm.CraftingTimeMultiplier;

                    // remove the other module without destroying it
                    newEntity.RemoveModule(newWsm);

                    // OnGoRemoved runs before the move, the same as for the energy node below.
                    oldWsm.OnGoRemoved();
                    entity.RemoveModule(oldWsm);
                    newEntity.AddModule(oldWsm);
                }
            }

            {
                var oldEnm = entity.GetModule<EnergyNetworkNode>();
                if (oldEnm != null)
                {
                    // The new entity's own node is dropped so that only the moved node remains.
                    newEntity.RemoveModule(newEntity.GetModule<EnergyNetworkNode>());
                    oldEnm.OnGoRemoved();
                    entity.RemoveModule(oldEnm);
                    newEntity.AddModule(oldEnm);
                }
            }

            {
                var sign = entity.GetModule<SignPostModule >();
                if (sign != null)
                {
                    // The sign post is moved without removing any sign post the new entity already
                    // has.
                    entity.RemoveModule(sign);
                    newEntity.AddModule(sign);
                }
            }

        }
    }
}
