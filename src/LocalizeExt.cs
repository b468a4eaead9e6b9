/*
 * Lets a key string be translated in place through LanguageManager's shared instance.
 */
using ylands;

public static class LocalizeExt
{
    public static string LocalizeBase( this string baseKey, bool ignoreEditor = false )
    {
        return LanguageManager.Instance.GetTextValue( baseKey, ignoreEditor );
    }
}
