using System;
using UnityEngine;
using Xunit;
using ylands;

// Where a new player comes ashore when the scenario has no spawn point: TerrainUtil walks out from
// the island's centre to the beach and turns the player to face the centre.
[Collection("Engine")]
public class SpawnPositionTests
{
    // A round island: 30 high at its centre, sinking 1 per 10 world units outwards (heights are
    // sampled at world / 0.75).
    sealed class RoundIsland : HeightMapGenerator
    {
        public override float GetRealHeight(float x, float z) { return 30f - new Vector2(x, z).magnitude * 0.75f / 10f; }
        public override void GetRealHeight(LibNoise.ModuleInput input, LibNoise.ModuleOutput output, ref LibNoise.ModuleComputeContext context) { throw new NotSupportedException(); }
        public override void GetHeight(Vector3[] input, float[] output, int start, int end) { throw new NotSupportedException(); }
        public override void GetHeight(LibNoise.ModuleInput input, LibNoise.ModuleOutput output, ref LibNoise.ModuleComputeContext context) { throw new NotSupportedException(); }
        public override float GetHeight(int worldX, int worldZ) { throw new NotSupportedException(); }
        public override float GetHeight(float worldX, float worldZ) { throw new NotSupportedException(); }
        public override LibNoise.IModule ShapeNoise { get { throw new NotSupportedException(); } }
        public override LibNoise.IModule HeightNoise { get { throw new NotSupportedException(); } }
    }

    [Fact]
    public void NewPlayerLandsOnTheBeachFacingTheIsland()
    {
        Vector3 rotation;
        Vector3 position = TerrainUtil.GetBeachPositionAndRotation(new RoundIsland(), new YlandSettings { mSeed = "beach" }, out rotation);

        // Just above the sea (level 0, with its 1.5 margin), about 285 units out.
        Assert.InRange(position.y, 0.5f, 3.5f);
        Assert.InRange(new Vector2(position.x, position.z).magnitude, 250f, 300f);
        Vector3 facing = Quaternion.Euler(rotation) * Vector3.forward;
        Assert.True(Vector3.Dot(facing, new Vector3(-position.x, 0f, -position.z).normalized) > 0.99f);
    }
}
