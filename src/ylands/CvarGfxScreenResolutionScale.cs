namespace ylands
{
    /// <summary>
    /// Scale of the rendering resolution against the window's; screen positions of world points
    /// are divided by it to meet the UI.
    /// </summary>
    public class CvarGfxScreenResolutionScale : CvarBase<float, CvarGfxScreenResolutionScale>
    {
        static CvarGfxScreenResolutionScale()
        {
            Setup("graphics.screenResolutionScale", 1f);
        }
    }
}
