/*
 * Runs two daily game-time events for animals: a hunt roll that sends the nearest hunting-capable
 * animals after each player, and a reproduction pass that lets groups of same-prototype animals
 * spawn offspring. The constructor restores the attack chance and last-attack time from the
 * world's director data, looks up the global AI definition for every threshold, and registers both
 * handlers with the game time manager. The property setters write each change back into the
 * world's director data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands
{
    public class AIDirector
    {
        /// <summary>
        /// Both handlers iterate this manager's _activeAnimals, and reproduction spawns newborns
        /// through its UAddAnimal.
        /// </summary>
        CAnimalManager m_Manager;

        /// <summary>
        /// Elapsed game hours at the last hunt order; a new hunt is considered only when more than
        /// 20 hours have passed since then.
        /// </summary>
        float m_TimeOfLastAnimalAttack;
        /// <summary>
        /// Chance used once the first 24 hours are over; it resets to the minimum after a
        /// successful roll and grows after a failed one.
        /// </summary>
        float m_CurrentChanceOfAnimalAttack;
        GlobalAIDefinition m_Definition;

        public AIDirector(CAnimalManager manager)
        {
            m_Manager = manager;
            WorldData world = manager.World;
            m_TimeOfLastAnimalAttack = world._aiDirectorData.TimeOfLastAnimalAttack;
            m_CurrentChanceOfAnimalAttack = world._aiDirectorData.CurrentChanceOfAnimalAttack;

            // The definition chosen by the world settings ID supplies the start times, chances and
            // attacker counts used below.
            m_Definition = g.DB.GetGlobalAIDefinition(world.Settings.mGlobalAIDefinitionID);

            // Both handlers receive a float time argument that neither of them reads.
            CSingleton<CGameTimeManager>.Instance.RegisterGameDayTimePassedCallback(m_Definition.PredatorAttackStartTime, OnHuntingTimeStart);
            CSingleton<CGameTimeManager>.Instance.RegisterGameDayTimePassedCallback(m_Definition.ReproductionTime, OnReproductionTimeStart);
        }

        float CurrentChanceOfAnimalAttack
        {
            get
            {
                return m_CurrentChanceOfAnimalAttack;
            }
            set
            {
                m_CurrentChanceOfAnimalAttack = value;
                // The setter writes to g.GameState.World, while the constructor read from
                // manager.World.
                g.GameState.World._aiDirectorData.CurrentChanceOfAnimalAttack = value;
            }
        }

        float TimeOfLastAnimalAttack
        {
            get
            {
                return m_TimeOfLastAnimalAttack;
            }
            set
            {
                m_TimeOfLastAnimalAttack = value;
                g.GameState.World._aiDirectorData.TimeOfLastAnimalAttack = value;
            }
        }

        /// <summary>
        /// During the first 24 elapsed hours the first-night chance replaces the stored one. For
        /// example, at hour 10 PredatorFirstNightAttackChance is returned.
        /// </summary>
        float GetAttackChance()
        {
            float spawnTime = CSingleton<CGameTimeManager>.Instance.GameTimeElapsedHours;
            if (spawnTime < 24)
            {
                return m_Definition.PredatorFirstNightAttackChance;
            }
            else
            {
                return m_CurrentChanceOfAnimalAttack;
            }
        }

        /// <summary>
        /// Collects animals on the MaskUnits layer within 25 units that share this animal's
        /// prototype, skipping its own object. An animal hit through several colliders is listed
        /// more than once, but the caller's uid set counts it only once.
        /// </summary>
        List<Animal> GetNearAnimals(Animal animal)
        {
            List<Animal> animals = new List<Animal>();
            CAnimalScript animalScript;
            Animal otherAnimal;

            Collider[] overlaps = Physics.OverlapSphere(animal.Position, 25f, Constants.Instance.MaskUnits);
            foreach (var i in overlaps)
            {
                GameObject go = i.gameObject;
                if (go == animal.Script.gameObject) continue;

                CEntityScript script = go.GetComponent<CEntityScript>();
                if (script != null)
                {
                    animalScript = script as CAnimalScript;
                    if (animalScript != null)
                    {
                        otherAnimal = animalScript.Animal;
                        if (otherAnimal.Prototype.ID == animal.Prototype.ID)
                        {
                            animals.Add(otherAnimal);
                        }
                    }
                }
            }

            return animals;
        }

        public void OnReproductionTimeStart(float time)
        {
            Debug.Log("Reproduction START!!!");
            // Uids are claimed here so each animal belongs to at most one group; once counted as a
            // neighbour, it can neither start a group nor be counted again.
            HashSet<Yuid> analyzedAnimalUids = new HashSet<Yuid>();

            for (int i = 0; i < m_Manager._activeAnimals.Count; i++)
            {
                Animal animal = m_Manager._activeAnimals[i];

                if (analyzedAnimalUids.Contains(animal.Uid))
                    continue;

                analyzedAnimalUids.Add(animal.Uid);
                
                // The animal is claimed before this check, so one that is dead or within 40 units
                // of the player is still out of later groups.
                if (animal.PlayerDistance < 40 || animal.IsDead)
                    continue;
                
                List<Animal> nearAnimals = GetNearAnimals(animal);
                int nearAnimalCount = 0;

                foreach (Animal otherAnimal in nearAnimals)
                {
                    if (analyzedAnimalUids.Contains(otherAnimal.Uid))
                        continue;

                    // Neighbours are claimed and counted without the dead or player-distance
                    // checks.
                    nearAnimalCount++;
                    analyzedAnimalUids.Add(otherAnimal.Uid);
                }

                if (nearAnimalCount < 1)
                    continue;
                
                // For example, with a barrier of 4, three unclaimed neighbours allow the roll,
                // while zero or four or more skip it.
                if (nearAnimalCount >= animal.Prototype.Behaviour.Reproduction.OverpopulationBarrier)
                    continue;

                if (UnityEngine.Random.value < animal.Prototype.Behaviour.Reproduction.ReproductionProbability)
                {
                    // At most one newborn per group, placed one unit along world x from the
                    // animal.
                    Vector3 spawnPos = animal.Position + Vector3.right;
                    Debug.Log("Newborn: " + animal.Prototype.Name + " on " + spawnPos);
                    m_Manager.UAddAnimal(animal.Prototype.ID, EntityVariantDescriptor.Random, spawnPos, Quaternion.identity, false, false);
                }
            }
        }

        public void OnHuntingTimeStart(float time)
        {
            Debug.Log("Hunting player START!!!");
            
            // For example, last attack at hour 30 and now hour 45 gives 15, so nothing happens and
            // the chance stays unchanged.
            if (CSingleton<CGameTimeManager>.Instance.GameTimeElapsedHours - m_TimeOfLastAnimalAttack > 20f)
            {
                float attackChance = GetAttackChance();
                bool isReallyAttacked;

                // Hunt orders go out whether or not the roll succeeds; the payload flag carries
                // the result to the hunting state.
                if (UnityEngine.Random.value < attackChance)
                {
                    CurrentChanceOfAnimalAttack = m_Definition.PredatorMinAttackChance;
                    isReallyAttacked = true;
                }
                else
                {
                    // Increase chance of player attack for next night.
                    // If increase is less than min chance of player attack, set min.
                    // If increased value exceedes max chance, set max.
                    attackChance += m_Definition.PredatorAttackChanceIncreaseIfNoAttack;
                    // For example, 0.3 plus an increase of 0.1 with min 0.2 and max 0.35 becomes
                    // 0.35.
                    attackChance = Mathf.Max(m_Definition.PredatorMinAttackChance, attackChance);
                    attackChance = Mathf.Min(m_Definition.PredatorMaxAttackChance, attackChance);
                    CurrentChanceOfAnimalAttack = attackChance;

                    isReallyAttacked = false;
                }

                YStateHunting.HuntingTransitionPayload payload = new YStateHunting.HuntingTransitionPayload(isReallyAttacked);
                // Keyed by squared distance, so Values are ordered nearest first; the list is
                // cleared and refilled for each player.
                SortedList<float, Animal> huntAnimals = new SortedList<float, Animal>();

                foreach (Player player in g.Players)
                {
                    huntAnimals.Clear();

                    for (int j = 0; j < m_Manager._activeAnimals.Count; j++)
                    {
                        Animal animal = m_Manager._activeAnimals[j];
                        if (animal.Prototype.Behaviour.Hunting.CanHuntPlayer == false || animal.IsDead)
                            continue;

                        float dist = Vector3.SqrMagnitude(animal.Position - player.Position);
                        // SortedList.Add throws if two hunters have exactly the same squared
                        // distance to the player, so only the first of them is kept.
                        if (huntAnimals.ContainsKey(dist))
                            continue;
                        huntAnimals.Add(dist, animal);
                    }
                    
                    if (huntAnimals.Count > 0)
                    {
                        // The int overload excludes the maximum, so min 1 and max 3 give 1 or 2,
                        // then capped by the number of hunters found.
                        int attackersCount = UnityEngine.Random.Range(
                            m_Definition.PredatorAttackersMinCount,
                            m_Definition.PredatorAttackersMaxCount);
                        attackersCount = Mathf.Min(attackersCount, huntAnimals.Count);

                        Debug.Log("Hunters count: " + attackersCount + " Is really hunted: " + isReallyAttacked);

                        for (int j = 0; j < attackersCount; j++)
                        {
                            // The same animal can be ordered again for another player when it is
                            // among the nearest to several players.
                            huntAnimals.Values[j].Order(YFSM.Orders.Hunt, payload);
                            huntAnimals.Values[j].ModifyAggressivity(
                                huntAnimals.Values[j].Prototype.Behaviour.Aggressivity.HunterAggressivityModifier);
                        }

                        // The time is recorded even after a failed roll, whenever at least one
                        // hunter was ordered.
                        TimeOfLastAnimalAttack = CSingleton<CGameTimeManager>.Instance.GameTimeElapsedHours;
                    }
                }
            }
        }
    }
}
