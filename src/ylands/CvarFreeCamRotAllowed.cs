namespace ylands
{
    /// <summary>
    /// Debugging menu usage for allowing free camera rotation
    /// </summary>
    public class CvarFreeCamRotAllowed : CvarBase<bool, CvarFreeCamRotAllowed>
    {
        static CvarFreeCamRotAllowed()
        {
            // Off by default. The third argument's meaning is defined by CvarBase.Setup.
            Setup("debug.freeCamRotEnabled", false, false);
        }
    }
}
