/*
 * Chooses between a dynamic and a static shadow map for light shafts.
 */
using UnityEngine;


public enum LightShaftsShadowmapMode
{
	Dynamic,
	Static,
}
