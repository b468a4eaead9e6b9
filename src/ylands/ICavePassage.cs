/*
 * Describes a cave passage running from a start point to an end point, with radii and height
 * ratios set by integer id and count getters for each.
 */
using UnityEngine;

namespace ylands
{
    public interface ICavePassage
    {
        Vector3 StartPoint { get; set; }
        Vector3 EndPoint { get; set; }
        int GetRadiusesCount();
        void SetRadius(int radiusId, float radius);

        int GetHeightRatiosCount();
        void SetHeightRatio(int ratioId, float ratio);
        float GetHeightRatio(int ratioId);

        /// <summary>
        /// One overload also takes a start shape and a structure passage; the other takes only the
        /// passage shape and random generator.
        /// </summary>
        void SetParameters(CaveStructurePassageShape structurePassageShape, CavePassage startShape, CaveStructurePassage caveStructurePassage, FastRandom rnd);
        void SetParameters(CaveStructurePassageShape structurePassageShape, FastRandom rnd);
    }
}
