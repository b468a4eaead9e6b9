/*
 * Turns the selection about the world up axis by pointing the pivot's flattened forward at where
 * the reticle ray hits terrain or buildings. Nothing happens until the mouse has moved far enough
 * from where the tool started. Each frame the pivot is turned, and the change in its forward since
 * the previous frame is applied to every object's position around the pivot. The resulting
 * positions go to the preview rather than staying on the objects. In surface-level mode each
 * preview position is dropped to the nearest ground or building point plus the height offset
 * recorded at start.
 */
using ylands.gui;
using UnityEngine;
using System.Collections.Generic;
using ylands.scripts;

namespace ylands.scripts{
  public class RotateAroundYAxisTool:RotateAroundAxisBaseTool {
    private Vector3 _rotationAxis;
    /// <summary>
    /// Height above the nearest terrain or building for each selected object at start, indexed like
    /// _transformedObjects, as is m_alignementParameters.
    /// </summary>
    private List<float> m_originHeights;
    private List<Tuple<bool, float>> m_alignementParameters;
    private Vector3 _originalForward;
    private const float MinMouseMoveToStartRotation = 20f;
    private bool _rotatingStarted;
    private Vector3 _originMousePosition;
    private List<Vector3> _newPositions=new List<Vector3>();
    public RotateAroundYAxisTool(GenesysEditor editor, IEditorObject pivot) : base(editor, pivot) {
      _rotationAxis = Vector3.up;
      _originMousePosition = _editor.LastValidMousePosition;
      _rotatingStarted = false;
      m_originHeights = new List<float>();
      m_alignementParameters = new List<Tuple<bool, float>>();

      _originalForward = _rotationPivotObject.PivotTransform.forward;
      // Flattening keeps the start direction horizontal, so angles are measured about the up axis
      // only.
      _originalForward.y = 0;
      bool alignToTerrain;
      float alignmentClamp;
      foreach (var editorObject in _transformedObjects) {
        m_originHeights.Add(TerrainUtil.GetNearestOffsetFromTerrainOrBuildings(editorObject.EGlobalPosition));
        editorObject.GetAlignementParameters(EditorObjectPlacerUtil.Instance, out alignToTerrain, out alignmentClamp);
        m_alignementParameters.Add(new Tuple<bool, float>(alignToTerrain, alignmentClamp));
      }
      // The cursor set here is reset in both Cancel and ConfirmImpl.
      SetCursor(YGUIEditor.Instance.RotateCursor);
    }

    internal override void Cancel()
    {
      base.Cancel();
      ResetCursor();
    }

    protected override bool ConfirmImpl() {
      var r = base.ConfirmImpl();
      ResetCursor();
      return r;
    }

    public override bool ProcessInput(FrameInput input) {
      if (!_rotatingStarted) {
        // Distance is compared in the same units as LastValidMousePosition; below 20 the frame is
        // ignored, so a plain click does not rotate.
        _rotatingStarted = (Vector3.Distance(_editor.LastValidMousePosition, _originMousePosition) >= MinMouseMoveToStartRotation);
        if (!_rotatingStarted) {
          return false; // wait to start (drag threshold)
        }
      }


      var ray = CGameModeManager.Instance.GetScreenRayFromReticle();
      RaycastHit hitInfo;
      if (Physics.Raycast(ray, out hitInfo, float.MaxValue, g.Constant.LayerTerrainOrBuildingMask)) {

        var currentForward = hitInfo.point - _rotationPivotObject.EGlobalPosition;
        currentForward.y = 0;

        if (_editor.RotationGrid.Enabled) {
          float angle = CTools.AngleSigned(_originalForward, currentForward, _rotationAxis);
          angle = Tool.ClampToGrid(angle, _editor.RotationGrid.Angle);
          // The snapped angle is measured from the original forward, so grid steps are relative to
          // the start orientation.
          currentForward = Quaternion.AngleAxis(angle, _rotationAxis) * _originalForward;
        }
        // Despite its name this holds the forward vector before this frame's turn, so angleDelta
        // below is only this frame's change.
        Vector3 originEulerAngles = _rotationPivotObject.PivotTransform.forward;

        _rotationPivotObject.PivotEulerAngles = Quaternion.LookRotation(currentForward).eulerAngles;

        float angleDelta = CTools.AngleSigned(originEulerAngles, _rotationPivotObject.PivotTransform.forward, _rotationAxis);

        _newPositions.Clear();
        for (int index = 0; index < _transformedObjects.Count; index ++) {
          var currentPosition = _transformedObjects[index].PivotPosition;
          _transformedObjects[index].PivotRotateAround(_rotationPivotObject.PivotTransform.position, _rotationAxis, angleDelta);
          Vector3 newPosition = _transformedObjects[index].PivotPosition;
          // Only the position is put back after measuring where it would end up; the new positions
          // are handed to the preview instead.
          _transformedObjects[index].PivotPosition = currentPosition;
          _newPositions.Add(newPosition);
        }
       

        if (_editor.CurrentVerticalMode == VerticalMode.SurfaceLevel) {
          for (int index = 0; index < _transformedObjects.Count; index++) {
            var newPosition = _newPositions[index];
            newPosition.y = _transformedObjects[index].PivotPosition.y;
            Vector3 hitNormal;
            var hitHeight = TerrainUtil.GetNearestTerraintOrBuildingPoint(newPosition, out hitNormal).y;
            AdjustAlignement(_transformedObjects[index], m_originHeights[index], m_alignementParameters[index], hitNormal);
            // Example: a recorded offset of 0.5 and a ground hit at y 12 place the object at 12.5.
            newPosition.y = hitHeight + m_originHeights[index];
            _newPositions[index]=newPosition;
          }
        }

        UpdatePreviewPosition(_transformedObjects, _newPositions, false);

        if (CGameModeManager.Instance.EditMode.Editor.OnPositionChanged != null)
        {
          CGameModeManager.Instance.EditMode.Editor.OnPositionChanged(_rotationPivotObject);
        }
      }
      return false;
    }
  }
}
