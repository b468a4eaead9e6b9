/*
 * Callback type that receives a unit state's new stage.
 */
using UnityEngine;

namespace ylands
{
    public delegate void UnitStateChangeListener(UnitStateStage newstage);
}
