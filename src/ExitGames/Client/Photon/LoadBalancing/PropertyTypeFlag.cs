using System;


namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// Test members with a bitwise AND: GameAndActor (3) &amp; Actor (2) is nonzero, while None (0)
    /// matches nothing.
    /// </summary>
    [Flags]
    public enum PropertyTypeFlag : byte
    {
        /// <summary>
        /// Use to get no properties at all.
        /// </summary>
        None = 0,

        /// <summary>
        /// Flag to get Room properties.
        /// </summary>
        Game = 0x01,

        /// <summary>
        /// Flag to get Actor properties, also known as PlayerProperties.
        /// </summary>
        /// <remarks>Actor is synonym for "a player".</remarks>
        Actor = 0x02,

        /// <summary>
        /// Combines Game and Actor properties with binary OR (|).
        /// </summary>
        /// <remarks>Actor is synonym for "a player".</remarks>
        GameAndActor = Game | Actor
    }
}
