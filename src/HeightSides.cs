/*
 * Selects between the bottom and top side, with BOTTOM as zero.
 */
using UnityEngine;


public enum HeightSides { BOTTOM, TOP }
