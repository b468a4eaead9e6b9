/*
 * Physics-side trigger component for a play trigger zone; it runs the touched actions on the
 * touching entity, subject to the zone's CanTrigger limit.
 */
using ylands;

namespace ylands.scripts;

using UnityEngine;

public class CPlayTriggerZone : CTriggerZone
{
    PlayTriggerZone _playTriggerZone;

    /// <summary>
    /// PlayTriggerZone.Start parents and places this object before calling Init.
    /// </summary>
    public void Init(PlayTriggerZone playTriggerZone)
    {
        _playTriggerZone = playTriggerZone;
        _playTriggerZone.EditTriggerZone.shape.InitPlayGameObject(gameObject);
        _touchEntitiesLastFrame = null; // to force re-evaluation
        _editTriggerZone = _playTriggerZone.EditTriggerZone;
    }

    protected override void OnTrigger(EditScriptAction[] editScriptActions, Yuid entityID,
        EditorTriggerEvent triggerEvent)
    {
        
        // An empty action list returns before counting, so it never uses up the zone's repeat
        // limit.
        if (editScriptActions.Length == 0)
        {
            return;
        }

        if (!_playTriggerZone.CanTrigger())
        {
            return;
        }
        
        Entity playerEntity = g.World.GetEntity(entityID);

        // Counts on the shared zone, so these triggers and movement-based ones draw from the same
        // repeatCount.
        _playTriggerZone.triggerCount++;

        g.GameState.World._scenarioData.ExecuteActions(editScriptActions, playerEntity);
    }
}
