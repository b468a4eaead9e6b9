/*
 * Checks small save helpers without the engine collection. An asset id written by BinarySerializer
 * comes back through the entity-id reader. VectorI3Comparison orders blocks by x, then y, then z.
 * A seeded shuffle can be repeated and keeps every item. Vector validity and dance emotes are
 * sorted into their cases.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands;
using ylands.persistence;
using Xunit;

public class SaveHelpersTests
{
    [Fact]
    public void EntityAssetIdIsReadAsWritten()
    {
        var s = new BinarySerializer();
        s.Write(new AssetID(1234));
        // The reader starts at offset 0 of the serializer's bytes, so it sees exactly the id just
        // written.
        var d = new BinaryDeserializer(s.Bytes, 0);
        Assert.Equal(new AssetID(1234), d.ReadAndUpgradeEntityAssetId(45));
    }

    [Fact]
    public void BlocksSortByXThenYThenZ()
    {
        var blocks = new List<VectorI3> { new VectorI3(1, 0, 0), new VectorI3(0, 2, 1), new VectorI3(0, 2, 0) };
        // (0,2,0) and (0,2,1) tie on x and y and are split by z. (1,0,0) comes last on x alone,
        // even though its y is smaller.
        blocks.Sort(new VectorI3Comparison());
        Assert.Equal(new VectorI3(0, 2, 0), blocks[0]);
        Assert.Equal(new VectorI3(0, 2, 1), blocks[1]);
        Assert.Equal(new VectorI3(1, 0, 0), blocks[2]);
    }

    [Fact]
    public void ShuffleKeepsItemsAndDependsOnlyOnSeed()
    {
        var a = Enumerable.Range(0, 20).ToList();
        var b = Enumerable.Range(0, 20).ToList();
        a.Shuffle(new FastRandom(7));
        b.Shuffle(new FastRandom(7));
        Assert.Equal(a, b);
        // Sorting the shuffled list gives back 0..19, which shows no item was lost or duplicated.
        Assert.Equal(Enumerable.Range(0, 20), a.OrderBy(x => x));
    }

    [Fact]
    public void NaNPositionIsNotValid()
    {
        Assert.True(new Vector3(1, 2, 3).IsValid());
        Assert.False(new Vector3(float.NaN, 0, 0).IsValid());
        Assert.True(PlayerEmote.DANCE_MOONWALK.IsDance());
        Assert.False(PlayerEmote.WAVE.IsDance());
    }
}
