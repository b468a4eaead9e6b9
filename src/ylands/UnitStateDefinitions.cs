/*
 * Holds a clamped stat value and the static table of seven unit state definitions, each with three
 * stages listed from the highest lower limit down to 0. The static constructor builds the table,
 * links each stage back to its definition and scales each stage's per-second impact by 1/120.
 * GetResultStateStage maps a fill ratio to a stage by returning the first stage whose lower limit
 * the ratio reaches, so it relies on that ordering.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands {
	/// <summary>
	/// A value paired with its own upper bound; Current is meant to stay within 0..Max.
	/// </summary>
	public struct StatisticValue {
		public float Current;
		public float Max;

		public StatisticValue(float current, float max) {
			Current = current;
			Max = max;
		}

		public float Percentage{
			// Fill ratio, for example 25 of 100 gives 0.25.
			get {return Current/Max;}
			// Scales Max without clamping: 0.5 on a Max of 100 sets Current to 50.
			set {Current = Max * value;}
		}

		public void ModCurrentValue(float mod) {
			// Clamps the result, so 95 + 10 with a Max of 100 stays at 100, and 5 - 10 stops at 0.
			Current = Mathf.Clamp(Current + mod, 0, Max);
		}

		public void Reset() { Current = Max; }
	}
	



	public class UnitStateStage {
		public UnitStateDefinition State;
		public int Idx;
		public string Name;
		public float MinStateValue; 		// Lower limit of stage. This is used as percentage of whole range!
		public float StateValueImpact = 0;	// Impact of the state on body health per second

		public string TextOnInit;
	}

	public class UnitStateDefinition {
		public int ID;                          // Identifier for this state, used for serialization, etc.
		public string Name;                     // Name of the state
		public float BaseMaxValue;              // Max value of the state
		public UnitStateStage[] Stages;         // Different stages
		public bool ShowCurrentStage;
	}

	// One "static instance" for each different state definition
	public static class YUnitStateDefinitions {
		/// <summary>
		/// Works out to 1/1200, about 0.00083 per real second.
		/// </summary>
		public const float AUTOHEAL_MAX_HP_PER_REAL_SECOND = 1.0f/20.0f/60.0f;

		/// <summary>
		/// Each definition's ID equals its array index (0 to 6), so an ID can be passed as
		/// GetResultStateStage's stateidx. Where a middle stage's limit is 0.0001, as in
		/// HYPOTHERMIA and OVERHEAT, only a ratio of exactly 0 reaches the last stage.
		/// </summary>
		public static readonly UnitStateDefinition[] Values;
		static YUnitStateDefinitions() {
			// Setup each state definition
			Values = new[] {
				// BODY HEALTH
				new UnitStateDefinition() {
					// Stages must stay ordered by falling MinStateValue, or GetResultStateStage
					// picks the wrong one.
					ID = 0, Name = "BODY HEALTH", BaseMaxValue = 100.0f, ShowCurrentStage = true,
					Stages = new[] {
						new UnitStateStage {Idx = 0, Name = "HEALTHY", MinStateValue = 0.8f,
							StateValueImpact = 2.0f,  TextOnInit = "actor.states.notInjuredAnymore"},
						new UnitStateStage {Idx = 1, Name = "INJURED", MinStateValue = 0.5f,
							StateValueImpact = 1.0f,  TextOnInit = "actor.states.injured"},
						new UnitStateStage {Idx = 2, Name = "SERIOUSLY INJURED", MinStateValue = 0.0f,
							StateValueImpact = 0.5f,  TextOnInit = "actor.states.injuredSeriously"},
					},
				},
				// HUNGER
				new UnitStateDefinition() {
					ID = 1, Name = "HUNGER", BaseMaxValue = 100.0f, ShowCurrentStage = true,
					Stages = new[] {
						new UnitStateStage { Idx = 0, Name = "SATED", MinStateValue = 0.7f,
							StateValueImpact = -2.0f,  TextOnInit = "actor.states.notHungryAnymore"},
						new UnitStateStage {Idx = 1, Name = "HUNGRY", MinStateValue = 0.4f,
							StateValueImpact = -1.5f,  TextOnInit = "actor.states.hungry"},
						new UnitStateStage{Idx = 2, Name = "STARVING", MinStateValue = 0.0f,
							StateValueImpact = -5.0f,  TextOnInit = "actor.states.starving"},
					},
				},
				// THIRST
				new UnitStateDefinition() {
					ID = 2, Name = "THIRST", BaseMaxValue = 100.0f, ShowCurrentStage = true,
					Stages = new[] {
						new UnitStateStage {Idx = 0, Name = "HYDRATED", MinStateValue = 0.7f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.notThirstyAnymore"},
						new UnitStateStage {Idx = 1, Name = "THIRSTY", MinStateValue = 0.4f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.thirsty"},
						new UnitStateStage {Idx = 2, Name = "DEHYDRATED", MinStateValue = 0.0f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.dyingOfThirst"},
					},
				},
				// DIGESTION
				new UnitStateDefinition() {
					ID = 3, Name = "DIGESTION", BaseMaxValue = 100.0f, ShowCurrentStage = true,
					Stages = new[] {
						new UnitStateStage { Idx = 0, Name = "FINE", MinStateValue = 0.7f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.notSickAnymore"},
						new UnitStateStage { Idx = 1, Name = "SICK", MinStateValue = 0.4f,
							StateValueImpact = -5.0f, TextOnInit = "actor.states.sick"},
						new UnitStateStage { Idx = 2, Name = "POISONED", MinStateValue = 0.0f,
							StateValueImpact = -20.0f, TextOnInit = "actor.states.dyingOfSickness"},
					},
				},
				// HYPOTHERMIA
				new UnitStateDefinition() {
					ID = 4, Name = "HYPOTHERMIA", BaseMaxValue = 100.0f,
					Stages = new[] {
						new UnitStateStage { Idx = 0, Name = "COMFORTABLE", MinStateValue = 0.7f,
							StateValueImpact = 0.0f,   TextOnInit = "actor.states.notColdAnymore"},
						new UnitStateStage { Idx = 1, Name = "COLD", MinStateValue = 0.0001f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.cold"},
						new UnitStateStage { Idx = 2, Name = "FREEZING", MinStateValue = 0.0f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.freezing"},
					},
				},
				// OVERHEAT
				new UnitStateDefinition() {
					ID = 5, Name = "OVERHEAT", BaseMaxValue = 100.0f,
					Stages = new[] {
						new UnitStateStage {Idx = 0, Name = "COMFORTABLE", MinStateValue = 0.7f,
							StateValueImpact = 0.0f,   TextOnInit = "actor.states.notHotAnymore"},
						new UnitStateStage {Idx = 1, Name = "HOT", MinStateValue = 0.0001f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.feelingHot"},
						new UnitStateStage {Idx = 2, Name = "BURNING", MinStateValue = 0.0f,
							StateValueImpact = 0.0f,  TextOnInit = "actor.states.feelingExtremelyHot"},
					},
				},
				// SUFFOCATION
				new UnitStateDefinition() {
					ID = 6, Name = "SUFFOCATION", BaseMaxValue = 100.0f, ShowCurrentStage = true,
					Stages = new[] {
						new UnitStateStage {Idx = 0, Name = "COMFORTABLE", MinStateValue = 0.7f,
							StateValueImpact = -8 * 60.0f,  TextOnInit = "actor.states.notLowOnOxygenAnymore"},
						new UnitStateStage {Idx = 1, Name = "BREATHLESS", MinStateValue = 0.3f,
							StateValueImpact = -8 * 60.0f,  TextOnInit = "actor.states.lowOnOxygen"},
						new UnitStateStage {Idx = 2, Name = "SUFFOCATING", MinStateValue = 0.0f,
							StateValueImpact = -8 * 60.0f,  TextOnInit = "actor.states.suffocating"},
					},
				},
			};

			// Modify impacts
			// They should effect the actors values within 1 game second
			foreach(var def in Values) {
				// Runs after the array exists, because each stage needs its finished definition.
				foreach(var state in def.Stages) {
					// Back-reference from the stage to the definition that owns it.
					state.State = def;
					// Multiplies by 1/120, so SUFFOCATION's -8*60 = -480 becomes -4 and HEALTHY's
					// 2.0 becomes about 0.0167.
					state.StateValueImpact *= (1.0f / 60.0f) * 0.5f; // 0.5s sim second => 1 ingame second
				}
			}

		}

		/// <summary>
		/// For example, HUNGER at 0.5 skips SATED (0.7) and returns HUNGRY (0.4).
		/// </summary>
		public static UnitStateStage GetResultStateStage(int stateidx, float percentage) {
			UnitStateStage[] stages = Values[stateidx].Stages;

			for(int i=0; i<stages.Length; ++i) {
				if(stages[i].MinStateValue <= percentage) {
					return stages[i];
				}
			}

			// Every last stage has a limit of 0, so this is reached only for a negative or NaN
			// ratio.
			return stages[0];
		}
	}
}
