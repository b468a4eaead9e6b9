using UnityEngine;
using Xunit;

public class BoltAndZlibTests
{
    [Fact]
    public void ZlibRoundTripRestoresTheBytes()
    {
        var data = new byte[4000];
        for (int i = 0; i < data.Length; i++)
            data[i] = (byte)(i % 50 < 40 ? 7 : i * 13);

        byte[] packed = FrameWork.ZlibMgr.GetResult(data, true);
        byte[] unpacked = FrameWork.ZlibMgr.GetResult(packed, false);

        Assert.True(packed.Length < data.Length / 2);
        Assert.Equal(data, unpacked);
    }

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
