using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BoltCommandTests
{
    // The generated command metas, registered as the networking start registers them, make
    // commands whose result properties keep what is written, clamped to their wire ranges.
    [Fact]
    public void RegisteredMountCommandCarriesItsResult()
    {
        BoltInternal.BoltNetworkInternal_User.EnvironmentSetup();

        Assert.NotNull(MountCommand.Create());
        var result = new MountCommand().Result;

        result.Position = new Vector3(1f, 2f, 3f);
        result.SpeedCategoryIndex = 12;
        Assert.Equal(new Vector3(1f, 2f, 3f), result.Position);
        Assert.Equal(8, result.SpeedCategoryIndex);
    }
}
