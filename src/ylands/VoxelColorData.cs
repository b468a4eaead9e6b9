/*
 * Abstract serializable base that BiomeColors and VeinColorData both extend.
 */
using System;

namespace ylands
{
    [Serializable]
    [DataVersion(0)]
    public abstract class VoxelColorData
    {
        protected VoxelColorData()
        { }
    }
}
