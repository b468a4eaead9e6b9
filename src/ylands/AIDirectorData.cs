/*
 * Tracks the time of the last animal attack and the current attack chance.
 */
using UnityEngine;

namespace ylands {
	public struct AIDirectorData {
		public float TimeOfLastAnimalAttack;
		public float CurrentChanceOfAnimalAttack;
	}
	
}
