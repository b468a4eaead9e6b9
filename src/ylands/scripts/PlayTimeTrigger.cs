/*
 * Fires a time trigger's actions after a first delay and then after each repeat delay, counting
 * the fires. Elapsed time and count are saved, so a loaded game resumes partway through a wait.
 */
using ylands.scripts;

namespace ylands.scripts;

using persistence;

using UnityEngine;

public class PlayTimeTrigger : PlayGameLogicObject
{
    float elapsedTime = 0;
    uint triggeredCount = 0;

    public EditTimeTrigger TimeTrigger => _eglo as EditTimeTrigger;

    public override void ResetToDefaultValues()
    {
        elapsedTime = 0;
        triggeredCount = 0;
    }


    protected override void DoSerialize(BinarySerializer bs)
    {
        bs.Write(elapsedTime);
        bs.Write(triggeredCount);
    }

    /// <summary>
    /// Reads in the order DoSerialize writes: time, then count.
    /// </summary>
    protected override bool DoDeserialize(BinaryDeserializer bd, int version, ObjectReadContext context)
    {
        elapsedTime = bd.ReadFloat();
        triggeredCount = bd.ReadUInt();
        return true;
    }

    internal override bool HasUpdate()
    {
        return true;
    }

    internal override void Update()
    {
        var tt = TimeTrigger;

        // RepeatCount 2 lets counts 0, 1 and 2 fire, three times in all; a negative RepeatCount
        // never stops it.
        if (Eglo.enabled && (triggeredCount <= tt.RepeatCount || tt.RepeatCount < 0))
        {
            // The first wait uses Time and later ones use RepeatTime; each may count game hours or
            // real seconds, and any other kind adds no time.
            switch (triggeredCount == 0 ? tt.Time.kind : tt.RepeatTime.kind)
            {
                case EditTime.Kind.GameHours:
                    elapsedTime += YTime.GameDt;
                    break;
                case EditTime.Kind.RealTimeSeconds:
                    elapsedTime += YTime.RealDt;
                    break;
            }

            if ((triggeredCount == 0 && elapsedTime >= tt.Time.duration) ||
                (triggeredCount != 0 && elapsedTime >= tt.RepeatTime.duration))
            {
                // Actions run with no entity. Subtracting the duration keeps the overshoot: with a
                // 5 second wait and 5.3 elapsed, the next wait starts at 0.3. At most one fire
                // happens per Update.
                g.PlayScripts.ExecuteActions(TimeTrigger.Actions, null);
                if (triggeredCount == 0)
                    elapsedTime -= tt.Time.duration;
                else
                    elapsedTime -= tt.RepeatTime.duration;
                triggeredCount++;
            }
        }
    }
}
