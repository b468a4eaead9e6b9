/*
 * Play-time state of an event listener: counts how often it has fired, saves that count, and
 * limits firing by the edit object's enabled flag and EventCount.
 */
using ylands.scripts;

namespace ylands.scripts;

using persistence;

public class PlayEventListener : PlayGameLogicObject
{
    int _eventListenedCount;

    public override void ResetToDefaultValues()
    {
        _eventListenedCount = 0;
        
    }

    public EditEventListener EventListener => _eglo as EditEventListener;


    protected override void DoSerialize(BinarySerializer bs)
    {
        bs.Write(_eventListenedCount);
    }

    protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
    {
        _eventListenedCount = bd.ReadInt();
        return true;
    }
    
    /// <summary>
    /// Does not check CanTrigger; each call counts and runs the actions.
    /// </summary>
    internal void Trigger(PlayScenarioScripts playScenarioScripts, Entity yObject)
    {
        _eventListenedCount++;
        
        playScenarioScripts.ExecuteActions(EventListener.Actions, yObject);
    }
    
    internal bool CanTrigger()
    {
        if (!EventListener.enabled)
        {
            return false;
        }
        
        // Values of -1 or less mean no limit; EventCount 3 allows counts 0, 1 and 2 and blocks at
        // 3, and 0 blocks every trigger.
        if (EventListener.EventCount > -1)
        {
            //REPEAT
            if (EventListener.EventCount <= _eventListenedCount)
            {
                return false;
            }
        }
        return true;
    }
}
