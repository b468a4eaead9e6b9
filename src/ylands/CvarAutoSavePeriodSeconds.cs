/*
 * Registers the float setting gameplay.autosave.periodSeconds with a default of 180.
 */
namespace ylands
{
    public class CvarAutoSavePeriodSeconds : CvarBase<float, CvarAutoSavePeriodSeconds>
    {
        static CvarAutoSavePeriodSeconds()
        {
            Setup("gameplay.autosave.periodSeconds", 180f, true);
        }
    }
}
