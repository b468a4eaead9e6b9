using UnityEngine;
using ylands.scripts;
using Xunit;

public class TriggerZoneTests
{
    // A 2 x 2 x 2 block turned 45 degrees about y: its corners reach sqrt(2) ~ 1.41 along x.
    static readonly OBB TurnedBlock = new OBB(new Bounds(Vector3.zero, new Vector3(2, 2, 2)), new Vector3(0, 45, 0));

    [Fact]
    public void TurnedBlockZoneSeesSpheresBySize()
    {
        var zone = new PlayTriggerZoneBlockOBB(TurnedBlock);

        Assert.True(zone.TestSphere(new Vector3(1.3f, 0, 0), 0.1f));
        Assert.False(zone.TestSphere(new Vector3(1.6f, 0, 0), 0.1f));
        Assert.False(zone.TestSphere(new Vector3(0, 1.2f, 0), 0.1f));
    }

    [Fact]
    public void SphereZoneSeesTurnedBlock()
    {
        Assert.True(new PlayTriggerZoneSphere(new Vector3(1.6f, 0, 0), 0.25f).TestOBB(TurnedBlock));
        Assert.False(new PlayTriggerZoneSphere(new Vector3(0, 1.5f, 0), 0.25f).TestOBB(TurnedBlock));
    }

    [Fact]
    public void BlocksOverlapByTheirSeparatingAxes()
    {
        var beside = new OBB(new Bounds(new Vector3(2.5f, 0, 0), new Vector3(2, 2, 2)), Vector3.zero);
        var touching = new OBB(new Bounds(new Vector3(2.3f, 0, 0), new Vector3(2, 2, 2)), Vector3.zero);

        Assert.False(OBB.TestIntersection(TurnedBlock, beside));
        Assert.True(OBB.TestIntersection(TurnedBlock, touching));
    }
}
