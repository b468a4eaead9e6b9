/*
 * Byte codes for event caching options; the values 1 to 3 carry obsolete attributes, so callers
 * are pointed to the room cache options instead.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum EventCaching : byte
    {        
        DoNotCache = 0,

        [System.Obsolete("Option MergeCache is not supported in PUN. Do not use!")]
        MergeCache = 1,

        [System.Obsolete("Option ReplaceCache is not supported in PUN. Use AddToRoomCache!")]
        ReplaceCache = 2,

        [System.Obsolete("Option RemoveCache is not supported in PUN. Do not use!")]
        RemoveCache = 3,

        AddToRoomCache = 4,

        AddToRoomCacheGlobal = 5,

        RemoveFromRoomCache = 6,

        RemoveFromRoomCacheForActorsLeft = 7,

        /// <summary>
        /// Slice options start at 10, leaving the values 8 and 9 unassigned.
        /// </summary>
        SliceIncreaseIndex = 10,

        SliceSetIndex = 11,
        
        SlicePurgeIndex = 12,

        SlicePurgeUpToIndex = 13
    }
}
