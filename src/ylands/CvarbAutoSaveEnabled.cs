/*
 * Registers the boolean setting gameplay.autosave.enable, which defaults to true.
 */
namespace ylands
{
    public class CvarbAutoSaveEnabled : CvarBase<bool, CvarbAutoSaveEnabled>
    {
        static CvarbAutoSaveEnabled()
        {
            Setup("gameplay.autosave.enable", true, true);
        }
    }

}
