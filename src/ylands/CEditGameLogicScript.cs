/*
 * Links an edit-time game logic object to every aspect component under this object, inactive ones
 * included, and forwards each change notification to all of them.
 */
using ylands.scripts;

namespace ylands;

using UnityEngine;
public class CEditGameLogicScript: MonoBehaviour
{
  public EditGameLogicObject _eglo;
  private CEditGameLogicAspect[] _aspects;

  public virtual void Init(EditGameLogicObject eglo)
  {
      _eglo = eglo;
      
      _aspects =GetComponentsInChildren<CEditGameLogicAspect>(true);

      for (int i = 0; i < _aspects.Length; i++)
      {
          _aspects[i].Init(this);
      }
  }
  
  /// <summary>
  /// _aspects is filled only by Init, so this must run after Init.
  /// </summary>
  public void OnEditGameLogicObjectChanged()
  {
      for (int i = 0; i < _aspects.Length; i++)
      {
          _aspects[i].OnEditGameLogicObjectChanged();
      }
  }
}
