namespace ylands
{
    /// <summary>
    /// Fov for settings & debug menus
    /// </summary>
    public class CvarGfxFov : CvarBase<float, CvarGfxFov>
    {
        static CvarGfxFov()
        {
            // Default field of view, used by the settings and debug menus.
            Setup("graphics.camFOV", 50);
        }
    }
}
