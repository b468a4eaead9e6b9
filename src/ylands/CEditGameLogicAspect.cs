/*
 * Base for editor components that redraw when their game logic object changes; Init stores the
 * owning script, then runs the first refresh at once.
 */
using ylands.scripts;

namespace ylands;

using UnityEngine;

public abstract class CEditGameLogicAspect: MonoBehaviour
{
    protected CEditGameLogicScript _script = null;

    public virtual void Init(CEditGameLogicScript script)         
    {
        _script = script;
        OnEditGameLogicObjectChanged();      
    }
    
    public abstract void OnEditGameLogicObjectChanged();
}
