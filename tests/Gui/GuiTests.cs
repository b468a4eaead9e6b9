using System.Reflection;
using ylands;
using Xunit;

public class GuiTests
{
    [Fact]
    public void ResetBringsReadTutorialHintsBack()
    {
        typeof(GameConfig).GetMethod("RuntimeInitializeOnLoad", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        var hints = TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null);
        Assert.Single(hints);
        hints[0].MarkAsRead();
        Assert.Empty(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));

        TutorialHintEntryProcessor.ResetHintReadState();

        Assert.Single(TutorialHintEntryProcessor.GetHintEntry("OpenCraftingPanel", AssetID.INVALID, null));
    }
}
