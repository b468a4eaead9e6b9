/*
 * Tells whether a flush came from a terrain modification or from fluid flow.
 */
using UnityEngine;

public enum FlushInfoOrigin 
{
	
	TerrainModification,
	
	FluidFlow
}
