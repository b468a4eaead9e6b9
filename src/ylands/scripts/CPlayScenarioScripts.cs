/*
 * Coroutine host that waits until a player can respawn, checking every tenth of a second, then
 * fires the respawn.
 */
using UnityEngine;
using System.Collections;

namespace ylands.scripts;

public class CPlayScenarioScripts : MonoBehaviour
{
    public IEnumerator RespawnWhenPossible(Player player)
    {
        Debug.Log("SHOW DEATH CAUSE  - RespawnWhenPossible");
        
        while (!player.CanRespawn() && player.AwaitingRespawn())
        {
            yield return YieldersUtil.WaitForSeconds(0.1f);
        }

        // The loop also ends when the player stops awaiting respawn; in that case nothing fires
        // unless respawn has become possible.
        if (player.CanRespawn())
        {
            WuPlayerCharacterRespawn.Fire(player);
        }
    }
}
