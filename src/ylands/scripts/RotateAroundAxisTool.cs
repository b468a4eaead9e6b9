/*
 * Rotates the selection about one gizmo axis while the reticle sweeps around the pivot. The
 * reticle ray hits the plane through the pivot, with the axis as normal, once at the start and
 * again on each frame. The signed angle between the two pivot-to-hit vectors, optionally snapped
 * to the rotation grid, is applied to the pivot and to every selected object. Each frame starts
 * again from the objects' committed global transform, so the angle is never added twice. A warning
 * is shown when an object that may not be used askew ends up tilted.
 */
using UnityEngine;
using ylands.gui;
using ylands.scripts;

namespace ylands.scripts{
  public class RotateAroundAxisTool:RotateAroundAxisBaseTool {
    private Vector3 _rotationAxis;
    private Vector3 _planeNormal;
    private Vector3 _planePoint;
    private Vector3 _originCircleVector;
    public CWidgetAxes.AxisType AxisType;
    public Vector3 ClickPositon;
    private float _deltaAngle;
    public System.Action<float,Vector3> OnRotationUpdate=(a,b)=>{ };
    public RotateAroundAxisTool(Vector3 rotationAxis,GenesysEditor editor,CWidgetAxes.AxisType axistype,Vector3 hitposition):base(editor,editor.CurrentSelectionPivot()){
      AxisType=axistype;
      _rotationAxis=rotationAxis;
      _planePoint=editor.CurrentSelectionPivot().EGlobalPosition;
      _planeNormal=rotationAxis;
      // Removing the hit's component along the normal drops it onto the plane; this assumes
      // rotationAxis has unit length.
      var hittoplane=hitposition-Vector3.Dot(hitposition-_planePoint, _planeNormal)*_planeNormal;
      ClickPositon =hittoplane;
      _originCircleVector = GetCircleVector();
    }
    
    private Vector3 GetCircleVector()
    {
      var ray = CGameModeManager.Instance.GetScreenRayFromReticle();
      Vector3 planePoint = _planePoint;
      Vector3 planeNormal = _planeNormal;
      Vector3 p;
      if (LinePlaneIntersection(
          out p, ray.origin, ray.direction, planeNormal, planePoint
        ))
      {
        return p - planePoint;
      }
      // When the reticle ray runs parallel to the plane, up is used as the circle vector.
      return Vector3.up;
    }

    public override bool ProcessInput(FrameInput input)
    {
      Vector3 circleVector = GetCircleVector();
      // The angle is measured from the vector saved in the constructor, so it is the total
      // rotation since the drag began.
      _deltaAngle = CTools.AngleSigned(_originCircleVector, circleVector, _planeNormal);
      if (_editor.RotationGrid.Enabled) {
        _deltaAngle = Tool.ClampToGrid(_deltaAngle, _editor.RotationGrid.Angle);
      }
      _rotationPivotObject.PivotEulerAngles =  (Quaternion.AngleAxis(_deltaAngle, _planeNormal) * Quaternion.Euler(_rotationPivotObject.EGlobalOrientation)).eulerAngles;

      if (_editor.OnPositionChanged != null)
      {
        _editor.OnPositionChanged(_rotationPivotObject);
      }
            if (OnRotationUpdate != null) 
            {
                OnRotationUpdate(_deltaAngle,_planeNormal);
            }

      var askewChecker = CheckAskew(_rotationPivotObject);

      for (var i = 0; i < _transformedObjects.Count; i++)
      {
        // Resetting the pivot to the global transform first makes PivotRotateAround apply the
        // total angle once, not on top of last frame's preview.
        _transformedObjects[i].PivotPosition = _transformedObjects[i].EGlobalPosition;
        _transformedObjects[i].PivotEulerAngles = _transformedObjects[i].EGlobalOrientation;

        _transformedObjects[i].PivotRotateAround(_rotationPivotObject.PivotPosition, _rotationAxis, _deltaAngle);
        if (_editor.OnPositionChanged != null)
        {
          _editor.OnPositionChanged(_transformedObjects[i]);
        }
        askewChecker = askewChecker && CheckAskew(_transformedObjects[i]);
      }

      // CheckAskew returns true when not askew, so the warning shows when any object is
      // tilted.
      if (!askewChecker) {
        ylands.gui.g.ShowWarning(g.LangManager.GetTextValue("machines.generalwarning.placedaskew"));
      }
      return false;
    }

    private bool CheckAskew(IEditorObject rotatedObject)
    {
      if (!rotatedObject.AllowUsingWhenAskew)
      {
        // Euler angles lie in 0..360, so they are mapped to -180..180 and a small negative tilt
        // counts like an equal positive one.
        if (Mathf.Abs(Mathf.DeltaAngle(0f, rotatedObject.PivotEulerAngles.x)) > 5f || Mathf.Abs(Mathf.DeltaAngle(0f, rotatedObject.PivotEulerAngles.z)) > 5f) {
          return false; // object is askew
        }
      }

      return true;
          }

    /// <summary>
    /// Get the intersection between a line and a plane. 
    /// If the line and plane are not parallel, the function outputs true, otherwise false.
    /// </summary>
    public static bool LinePlaneIntersection(out Vector3 intersection,
      Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
    {

      intersection = Vector3.zero;

      // Both vectors are normalized, so length is the distance along the line. Example: point
      // (0,10,0), direction (0,-2,0) and a plane with normal up through the origin give -10 / -1 =
      // 10 and the intersection (0,0,0).
      lineVec.Normalize();
      planeNormal.Normalize();

      float length;
      float dotNumerator = Vector3.Dot((planePoint - linePoint), planeNormal);
      float dotDenominator = Vector3.Dot(lineVec, planeNormal);

      //line and plane are not parallel
      if (Mathf.Abs(dotDenominator) >= Mathf.Epsilon)
      {
        // A negative length is kept, so a plane behind the line point still counts as a hit.
        length = dotNumerator / dotDenominator;
        Vector3 newVector = lineVec * length;
        intersection = linePoint + newVector;
        return true;
      }
      return false;
    }
  }
}
