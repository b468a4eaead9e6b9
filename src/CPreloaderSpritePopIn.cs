/*
 * Hides this object's sprite at start, then shows it after a random 0.5 to 1.5 second delay;
 * objects without a SpriteRenderer are left alone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CPreloaderSpritePopIn : MonoBehaviour {

	private IEnumerator Start()
	{
		var sr = GetComponent<SpriteRenderer>();
		if (sr == null)
			yield break;

		sr.enabled = false;
		yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
		sr.enabled = true;

	}
}
