/*
 * Estimates how lit a world point is by summing the lights on player visuals and on terrain blocks
 * around the point, with the total capped at 1. Only enabled lights in active hierarchies count,
 * and only spot and point lights within range of the point. One scratch list of lights is reused
 * for every object.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
  public class LightUtils
  {
    /// <summary>
    /// Spot lights fall off linearly and point lights quadratically; other light types add nothing.
    /// For example, a point light with range 10 and intensity 2 at distance 5 adds (1 - 25/100) * 2
    /// = 1.5, while a spot light adds (1 - 0.5) * 2 = 1.
    /// </summary>
    private static float GetLightIntensity(
      GameObject gameObject,
      Vector3 worldPos,
      List<Light> scratchLights)
    {
      if ((UnityEngine.Object) gameObject == (UnityEngine.Object) null)
        return 0.0f;
      float intensity = 0.0f;
      scratchLights.Clear();
      gameObject.GetComponentsInChildren<Light>(scratchLights);
      for (int index = 0; index < scratchLights.Count; ++index)
      {
        Light scratchLight = scratchLights[index];
        if (scratchLight.enabled && scratchLight.gameObject.activeInHierarchy)
        {
          float distance = (scratchLight.transform.position - worldPos).magnitude;
          if ((double) distance < (double) scratchLight.range)
          {
            if (scratchLight.type == LightType.Spot)
              intensity += (float) (1.0 - (double) distance / (double) scratchLight.range) * scratchLight.intensity * 1f;
            else if (scratchLight.type == LightType.Point)
              intensity += (float) (1.0 - (double) distance * (double) distance / ((double) scratchLight.range * (double) scratchLight.range)) * scratchLight.intensity * 1f;
          }
        }
      }
      return intensity;
    }

    public static float GetLightIntensity(Vector3 worldPos)
    {
      float intensity = 0.0f;
      // Shared across all calls below; the private overload clears it before filling it for each
      // object.
      List<Light> scratchLights = StaticListInstance<Light>.ClearAndGet();
      for (int index = 0; index < g.Players.Count; ++index)
      {
        Player player = g.Players[index];
        if ((bool) (UnityEngine.Object) player.Script)
          intensity += LightUtils.GetLightIntensity(player.Script.Visuals.GetObjectInSlot(VisualSlot._BEGIN), worldPos, scratchLights);
      }
      WorldEngine engine = g.World.Engine;
      List<TerrainBlock> scratchBlocks = StaticListInstance<TerrainBlock>.ClearAndGet();
      // Samples the block at the point and the blocks at four diagonal offsets of 10 units in the
      // horizontal plane. AddIfNotPresent drops repeats and blocks without a script, so each
      // block's lights are counted once.
      LightUtils.AddIfNotPresent(scratchBlocks, engine.GetBlockFromWorldPosition(worldPos));
      LightUtils.AddIfNotPresent(scratchBlocks, engine.GetBlockFromWorldPosition(worldPos + new Vector3(10f, 0.0f, 10f)));
      LightUtils.AddIfNotPresent(scratchBlocks, engine.GetBlockFromWorldPosition(worldPos + new Vector3(10f, 0.0f, -10f)));
      LightUtils.AddIfNotPresent(scratchBlocks, engine.GetBlockFromWorldPosition(worldPos + new Vector3(-10f, 0.0f, 10f)));
      LightUtils.AddIfNotPresent(scratchBlocks, engine.GetBlockFromWorldPosition(worldPos + new Vector3(-10f, 0.0f, -10f)));
      for (int index = 0; index < scratchBlocks.Count; ++index)
        intensity += LightUtils.GetLightIntensity(scratchBlocks[index].Object, worldPos, scratchLights);
      // Overlapping lights can sum past 1; the result is capped there.
      return Mathf.Min(1f, intensity);
    }

    private static void AddIfNotPresent(List<TerrainBlock> blocks, TerrainBlock block)
    {
      if (block == null || !block.HasScript)
        return;
      for (int index = 0; index < blocks.Count; ++index)
      {
        // Blocks are treated as duplicates when their coordinates match.
        if (blocks[index].Coordinates == block.Coordinates)
          return;
      }
      blocks.Add(block);
    }
  }
}
