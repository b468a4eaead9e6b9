/*
 * Resizes the selection along one local axis of the pivot, chosen from the drag handle's
 * direction. The base class supplies each frame's world offset, which is turned into pivot-local
 * space. Its dominant component becomes a length change in meters, added to every object's
 * starting dimension and clamped at zero. Cancel restores the starting dimensions, and the history
 * point records start and end sizes per object.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts.history;
using ylands.scripts;

namespace ylands.scripts{
  public class ScaleOneAxis:ScaleOrTranslateToolBase {
    Axis m_scaledAxis;
    float[] m_originDimensions;
    Vector3 _oldScale=Vector3.zero;
    public ScaleOneAxis(Vector3 dragVector, Vector3 mouseOrigin, GenesysEditor editor) : base(dragVector, mouseOrigin, editor) 
    {
      var dragVectorForLocal = Quaternion.Inverse(Quaternion.Euler(m_pivotObject.EOrientation)) * dragVector;
      // The dominant local component of the handle direction picks the axis, and negated remembers
      // whether the handle points down that axis.
      m_scaledAxis = GetAxisFromVector(dragVectorForLocal);
      m_originDimensions = new float[_transformedObjects.Count];
      for (int i = 0; i < _transformedObjects.Count; i ++) {
        m_originDimensions[i] = _transformedObjects[i].GetDimension(m_scaledAxis);
      }
    }

    private bool negated;
    private Axis GetAxisFromVector(Vector3 vector)
    {
      // Ties fall through to Z. Example: (0,-1,0) gives Y with negated true.
      if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y) && Mathf.Abs(vector.x) > Mathf.Abs(vector.z))
      {
        negated = vector.x < 0;
        return Axis.X;
      }
      else if (Mathf.Abs(vector.y) > Mathf.Abs(vector.x) && Mathf.Abs(vector.y) > Mathf.Abs(vector.z))
      {
        negated = vector.y < 0;
        return Axis.Y;
      }

      negated = vector.z < 0;
      return Axis.Z;

    }
    private float GetAxisValue(Vector3 vector)
    {
      if (Mathf.Abs(vector.x) > Mathf.Abs(vector.y) && Mathf.Abs(vector.x) > Mathf.Abs(vector.z))
      {
        return vector.x;
      }
      else if (Mathf.Abs(vector.y) > Mathf.Abs(vector.x) && Mathf.Abs(vector.y) > Mathf.Abs(vector.z))
      {
        return vector.y;
      }
      return vector.z;
    }

    internal override void Cancel()
    {
      for (int i = 0; i < _transformedObjects.Count; ++i) {
        _transformedObjects[i].SetDimension(m_scaledAxis, m_originDimensions[i]);
        if (_editor.OnPositionChanged != null)
        {
          _editor.OnPositionChanged(_transformedObjects[i]);
        }
        if (_editor.OnScaleChanged != null)
        {
          _editor.OnScaleChanged(_transformedObjects[i]);
        }
      }
    }

    protected override bool ConfirmImpl()
    {
      // Returns true with no further work, since the dimensions are already set during the drag.
      return true;
    }

    internal override HistoryPoint CreateHistoryPoint() {
      List<HistoryAtomic> atomics = new List<HistoryAtomic>();
      for (int i = 0; i < _transformedObjects.Count; ++i) {
        atomics.Add(new ScaleAtomic(_transformedObjects[i], m_scaledAxis, m_originDimensions[i], _transformedObjects[i].GetDimension(m_scaledAxis)));
      }
      return new HistoryPoint("genesys.history.scale", atomics);
    }

    protected override void UpdateValuesByDeltaMeters(Vector3 delta) {
      var deltaForLocal = Quaternion.Inverse(Quaternion.Euler(m_pivotObject.EOrientation)) * delta;

      // Frames whose local offset equals the previous one are skipped, which avoids firing the
      // change callbacks again.
      if (_oldScale != deltaForLocal)
      {
        float value = GetAxisValue(deltaForLocal);
        if (negated)
        {
          // Flipping the sign for a negative-pointing handle makes dragging outward grow the
          // object.
          value = -value;
        }
        if (_editor.ScaleGrid.Enabled) {
          value = Tool.ClampToGrid(value, _editor.ScaleGrid.Size);
        }
        for (int i = 0; i < _transformedObjects.Count; ++i)
        {
          // The same change is added to each object's own start size. Example: a start of 2 and a
          // value of -3 clamp to 0.
          _transformedObjects[i].SetDimension(m_scaledAxis, Mathf.Max(0, m_originDimensions[i] + value));
          if (_editor.OnPositionChanged != null)
          {
            _editor.OnPositionChanged(_transformedObjects[i]);
          }
          if (_editor.OnScaleChanged != null)
          {
            _editor.OnScaleChanged(_transformedObjects[i]);
          }
        }
      }
      _oldScale = deltaForLocal;
    }
  }
}
