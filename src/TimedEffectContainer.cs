/*
 * Unity component that holds a public list of TimedEffect entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class TimedEffectContainer : MonoBehaviour
{
	public List<TimedEffect> Effects;
}
