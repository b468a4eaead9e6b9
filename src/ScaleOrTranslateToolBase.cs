/*
 * Drags the current selection along one world-space axis and turns mouse movement into a world
 * offset for subclasses. The constructor records the selection, the pivot's screen position, the
 * axis's on-screen direction and the starting world point. Each ProcessInput projects the mouse
 * onto that screen direction and casts a camera ray through the projected point. It finds where
 * that ray meets the axis line through the pivot and passes the offset from the start point to
 * UpdateValuesByDeltaMeters. Any move or turn of the camera since construction cancels the tool.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts;
using System;using ylands.gui; namespace ylands.scripts{
  public abstract class ScaleOrTranslateToolBase:Tool {
    private Vector3 m_screenDragVector;
    private Vector3 m_screenObjectOrigin;
    protected Vector3 m_worldStartDragPos;
    protected Vector3 m_worldCurrentDragPos;
    protected Vector3 m_worldDragVector;
    protected IEditorObject m_pivotObject;
    /// <summary>
    /// One entry per selected object, in the same order as _transformedObjects, so an index into
    /// one list matches the other.
    /// </summary>
    protected List<Tuple<bool, float>> m_alignementParameters;

    private Vector3 _initCameraRotation;
    private Vector3 _initCameraPosition;


    public ScaleOrTranslateToolBase(Vector3 dragVector, Vector3 mouseOrigin, GenesysEditor editor):base(editor) 
    {
      m_worldDragVector = dragVector;
      m_pivotObject = editor.CurrentSelectionPivot();
      _transformedObjects = new List<IEditorObject>();
      m_alignementParameters = new List<Tuple<bool, float>>();
      bool alignToTerrain;
      float alignmentClamp;
      foreach (var editorObject in editor.CurrentSelection())
      {
        _transformedObjects.Add(editorObject);
        editorObject.GetAlignementParameters(EditorObjectPlacerUtil.Instance, out alignToTerrain, out alignmentClamp);
        m_alignementParameters.Add(new Tuple<bool, float>(alignToTerrain, alignmentClamp));
      }
        
      // The screen-space values must be set before GetWorldPositionFromMouse runs below, since it
      // projects the mouse onto them.
      m_screenObjectOrigin = g.Camera.WorldToScreenPoint(m_pivotObject.EGlobalPosition);
      m_screenDragVector = g.Camera.WorldToScreenPoint(m_pivotObject.EGlobalPosition + dragVector) - m_screenObjectOrigin;
      // Depth is dropped before normalizing, so the drag direction is a unit vector in the screen
      // plane alone.
      m_screenObjectOrigin.z = 0F;
      m_screenDragVector.z = 0F;
      m_screenDragVector.Normalize();
      m_worldStartDragPos = GetWorldPositionFromMouse(mouseOrigin);
      // The camera pose is recorded so ProcessInput can cancel the drag if the view changes.
      _initCameraRotation = g.CameraMgr.activeCameraTr.eulerAngles;
      _initCameraPosition = g.CameraMgr.activeCameraTr.position;
    }

    protected Vector3 GetWorldPositionFromMouse(Vector3 mousePosition)
    {
      // The mouse is scaled by the resolution-scale value before it is compared with the screen
      // positions stored by the constructor.
      mousePosition *= CvarGfxScreenResolutionScale.Value;
      var pointInDragWay = GetProjectedPointOnScreenDragVector(mousePosition);
      var ray = g.Camera.ScreenPointToRay(pointInDragWay);
      Vector3 intersection;
      if (IntersectionPoint(ray.origin, ray.direction, m_pivotObject.EGlobalPosition, m_worldDragVector, out intersection))
      {
        return intersection;
      }
      Debug.LogError("There was no intersection");
      // When the ray is parallel to the axis, the pivot's own position is used as the drag point.
      return m_pivotObject.EGlobalPosition;
    }

    protected virtual Vector3 GetWorldPosition() {
      return GetWorldPositionFromMouse(_editor.LastValidMousePosition);
    }

    public override bool ProcessInput(FrameInput input)
    {
      // A changed camera pose would make the stored screen origin and direction stale, so the tool
      // is cancelled and true is returned.
      if (_initCameraRotation != g.CameraMgr.activeCameraTr.eulerAngles || _initCameraPosition != g.CameraMgr.activeCameraTr.position) {
        _editor.ToolManager.CancelCurrentTool();
        return true;
      }
      var worldPosition = GetWorldPosition();
      m_worldCurrentDragPos = worldPosition;
      DebugUtil.DrawWireCross(worldPosition, 0.3F, Color.magenta);
      // The offset is always taken from the starting point, not from the last frame, so subclasses
      // apply it to the values saved at construction.
      var delta = worldPosition - m_worldStartDragPos;

      UpdateValuesByDeltaMeters(delta);
      return false;
    }

    protected abstract void UpdateValuesByDeltaMeters(Vector3 delta);

    public Vector3 GetProjectedPointOnScreenDragVector(Vector3 point)
    {
      var A = m_screenObjectOrigin;
      var AB = m_screenDragVector;
      var AC = point - A;
      var DotProduct = Vector3.Dot(AC, AB);

      // AB is unit length, so the dot product is the distance along it. Example: origin (100,100),
      // direction (1,0) and mouse (150,130) give (150,100).
      return A + AB * DotProduct;
    }

    private bool IntersectionPoint(Vector3 line1Point, Vector3 line1Direction, Vector3 line2Point, Vector3 line2Direction, out Vector3 intersection)
    {
      line1Point += UnityEngine.Random.value * 50.0f * line1Direction;
      line2Point += UnityEngine.Random.value * 50.0f * line2Direction;
      intersection = Vector3.zero;
      Vector3 line1Closest = Vector3.zero;
      Vector3 line2Closest = Vector3.zero;
      float a = Vector3.Dot(line1Direction, line1Direction);
      float b = Vector3.Dot(line1Direction, line2Direction);
      float e = Vector3.Dot(line2Direction, line2Direction);

      // d equals the squared length of the cross product of the two directions, so it is near zero
      // only for parallel lines.
      float d = a * e - b * b;

      //lines are not parallel
      if (Mathf.Abs(d) > 0.0001f)
      {

        Vector3 r = line1Point - line2Point;
        float c = Vector3.Dot(line1Direction, r);
        float f = Vector3.Dot(line2Direction, r);

        // s and t place the mutually closest points on each line. The returned intersection is
        // their midpoint, so skew lines that never meet still yield a point.
        float s = (b * f - c * e) / d;
        float t = (a * f - c * b) / d;

        line1Closest = line1Point + line1Direction * s;
        line2Closest = line2Point + line2Direction * t;

        intersection = (line1Closest + line2Closest) * 0.5f;
        return true;
      }

      return false;
    }
  }
}
