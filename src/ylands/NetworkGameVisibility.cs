/*
 * Visibility of a network game; LAN_AND_INTERNET is 3, numerically LAN | INTERNET.
 */
namespace ylands
{
    public enum NetworkGameVisibility
    {
        NONE = 0,
        LAN,
        INTERNET,
        LAN_AND_INTERNET
    }
}
