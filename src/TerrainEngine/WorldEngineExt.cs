/*
 * Extension methods that find a terrain block on a WorldEngine from a world position. The first
 * converts the position to block coordinates through engine.Informations and looks them up
 * directly. The second scans every block and compares only x and z.
 */
using UnityEngine;

namespace TerrainEngine
{
  public static class WorldEngineExt
  {
    /// <summary>
    /// Given a world position, attempts to retrieve the column-block containing that position.
    /// </summary>
    public static TerrainBlock GetBlockFromWorldPosition(this WorldEngine engine, Vector3 WorldPosition)
    {
      var info = engine.Informations;
      var coordinates = info.GetBlockFromWorldPosition(WorldPosition);
      return engine.GetBlockFromCoordinates(coordinates);
    }

    public static TerrainBlock GetVerticalBlockObject(this WorldEngine engine, Vector3 position)
    {
      var info = engine.Informations;
      var coordinates = info.GetBlockFromWorldPosition(position);

      var enumerator = engine.GetBlockEnumerator();
      for(; enumerator.MoveNext(); ) {
        var it = enumerator.Current;
        var it_coord = it.Coordinates;
        // The y coordinate is ignored, so this returns the first block in the column in whatever
        // order the enumerator yields them.
        if(coordinates.x == it_coord.x && coordinates.z == it_coord.z) return it;
      }

      // Reached when no enumerated block shares the position's x and z.
      return null;
    }
  }
}
