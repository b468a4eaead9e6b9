/*
 * States are bits, so they combine: SearchingLan with ConnectedToMaster gives 0x5.
 */
using System;

namespace ylands.mp
{
    [FlagsAttribute]
    public enum SessionBrowserStates
    {
        None = 0x0,
        SearchingLan = 0x1,
        ConnectingToMaster = 0x2,
        ConnectedToMaster = 0x4,
        RefreshingSessionList = 0x8
    }
}
