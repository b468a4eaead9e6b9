/*
 * Facet that reserves one property slot (Mathf.Max(0, 1) is 1) and does no instance setup.
 */
using ylands.scripts;
using UnityEngine;

namespace ylands;

public class DummyGLFacet : EntityPrototypeFacet
{
    public override int ReservedPropertyCount => Mathf.Max(0, 1);

    public override void SetupInstance(Entity newObject) { }
}
