/*
 * Keeps a trigger zone's shape child in step with its edit object and refreshes the selection
 * widgets after each change.
 */
using ylands.scripts;

namespace ylands;

using UnityEngine;


public class CEditTriggerZoneAspect : CEditGameLogicAspect
{
    private GameObject _triggerShape;
    private EditTriggerZoneBase _triggerZone;

    /// <summary>
    /// The zone and shape are set before base.Init because base.Init calls
    /// OnEditGameLogicObjectChanged, which uses both; a child named TriggerShape must exist.
    /// </summary>
    public override void Init(CEditGameLogicScript script)
    {
        _triggerZone = script._eglo as EditTriggerZoneBase;
        _triggerShape = transform.FindChild("TriggerShape").gameObject;
        _triggerShape.GetComponent<CEditTriggerZone>().Init(_triggerZone);

        base.Init(script);
    }

    public override void OnEditGameLogicObjectChanged()
    {
        _triggerZone.shape.UpdateGameObject(_triggerShape);
        
        CSelectionInWorld.Instance.UpdateWidgets();
    }

  
}
