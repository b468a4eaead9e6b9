using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The rendering systems as the engine runs them each frame: a hit leaves a pooled decal (as a ranged
// weapon's hit does) and the camera's decal renderer puts the decals in its view into its command buffer.
[Collection("Engine")]
public class RenderingTests
{
    [Fact]
    public void DecalsInTheCamerasViewAreDrawnEachFrame()
    {
        var prefab = new GameObject("Hole");
        prefab.SetActive(false);
        prefab.AddComponent<Decal>().Materials = new[] { new Material((Shader)null) };
        var manager = new GameObject("DecalManager").AddComponent<DecalManager>();
        manager.DecalPoolDescriptors = new[] { new DecalPoolDesc { Prefab = prefab, Capacity = 2 } };
        var renderer = new GameObject("Main Camera", typeof(Camera)).AddComponent<DecalRenderer>();
        renderer.CubeMesh = new Mesh();
        try
        {
            EngineLoop.Step(0.02f);
            Decal decal = DecalManager.Instance.SpawnDecal(0, new Vector3(0f, 0f, 10f), Vector3.back);
            EngineLoop.Step(0.02f);
            var buffer = (CommandBuffer)typeof(DecalRenderer).GetField("_commandBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer);

            // The render targets, then one draw.
            Assert.Equal(3, buffer.sizeInBytes);

            decal.transform.position = new Vector3(0f, 0f, -10f);
            EngineLoop.Step(0.02f);

            Assert.Equal(0, buffer.sizeInBytes);
        }
        finally
        {
            Object.DestroyImmediate(renderer.gameObject);
            Object.DestroyImmediate(manager.gameObject);
            Object.DestroyImmediate(prefab);
        }
    }

    // A pooled decal taken again while it still shows (a full pool) starts its fade anew from that hit.
    [Fact]
    public void ReusedDecalFadesFromItsNewHit()
    {
        var prefab = new GameObject("Hole");
        prefab.SetActive(false);
        Decal hole = prefab.AddComponent<Decal>();
        hole.Materials = new[] { new Material((Shader)null) };
        hole.FadeAfterSeconds = 1f;
        var manager = new GameObject("DecalManager").AddComponent<DecalManager>();
        manager.DecalPoolDescriptors = new[] { new DecalPoolDesc { Prefab = prefab, Capacity = 1 } };
        try
        {
            EngineLoop.Step(0.02f);
            Decal decal = DecalManager.Instance.SpawnDecal(0, Vector3.zero, Vector3.back);
            for (int i = 0; i < 8; i++) EngineLoop.Step(0.1f);
            Assert.Same(decal, DecalManager.Instance.SpawnDecal(0, Vector3.zero, Vector3.back));
            for (int i = 0; i < 9; i++) EngineLoop.Step(0.1f);

            Assert.True(decal.gameObject.activeSelf, "the decal faded out by its first hit's clock");
            Assert.Equal(1f, decal.Alpha);
        }
        finally
        {
            Object.DestroyImmediate(manager.gameObject);
            Object.DestroyImmediate(prefab);
        }
    }
}
