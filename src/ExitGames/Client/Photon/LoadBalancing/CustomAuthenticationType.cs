/*
 * Byte-valued authentication kinds; None sits at 255, apart from the low values.
 */
namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum CustomAuthenticationType : byte
    {
        Custom = 0,
        
        Steam = 1,
        
        Facebook = 2,

        None = 255
    }
}
