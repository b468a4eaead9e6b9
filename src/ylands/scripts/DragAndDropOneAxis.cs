/*
 * Editor tool that moves the selected objects along one drag axis, snapping the pivot to the
 * translation grid when enabled. The constructor builds a grid helper when working in world
 * coordinates with the grid on, and turns off the moved objects' active colliders. Cancel restores
 * each object's stored EPosition and EOrientation, while ConfirmImpl copies the current pivot
 * values into them. Both destroy the grid helper and re-enable the colliders. CreateHistoryPoint
 * records a move from EPosition to the current position, so it gives a real move only before
 * ConfirmImpl overwrites EPosition.
 */
using System.Collections.Generic;
using UnityEngine;
using ylands;

using ylands.scripts.history;

namespace ylands.scripts
{
	public class DragAndDropOneAxis : ScaleOrTranslateToolBase
	{
		private GameObject m_gridParent;
		private Vector3 m_gridNormal;
		private float m_gridSize;
		List<Vector3> _newPositions = new List<Vector3>();
		/// <summary>
		/// Colliders turned off for the drag, kept so they can be turned back on.
		/// </summary>
		private List<Collider> _disabledColliders = new List<Collider>();

		public DragAndDropOneAxis(Vector3 dragVector, Vector3 mouseOrigin, GenesysEditor editor)
			: base(dragVector, mouseOrigin, editor)
		{
			if (editor.SelectionWidgetCoordinateSystem == CoordinateSystem.World &&
				editor.TranslationGrid.Enabled)
			{
				m_gridParent = new GameObject("Grid parent");
				// Grid visuals hang under one parent so that Cancel and ConfirmImpl can remove
				// them all with a single Destroy.
				GridUtil.CreateGridGameObjects(m_gridParent, editor.TranslationGrid.Size);

				m_gridSize = editor.TranslationGrid.Size;
				UpdateGridNormal();
				GridUtil.UpdateCrossGizmosEditor(m_pivotObject.PivotTransform.position, m_gridNormal, m_gridParent, m_gridSize, Vector3.zero, Quaternion.identity, false);
			}
			else
			{
				m_gridParent = null;
			}

			Tool.DisableActiveColliders(_transformedObjects, _disabledColliders);
		}

		protected override Vector3 GetWorldPosition()
		{
			return GetWorldPositionFromMouse(_editor.LastValidMousePosition);
		}

		/// <summary>
		/// The grid lies flat unless the drag is mostly vertical; then it stands upright, facing
		/// whichever horizontal axis the camera looks along more. A camera forward of (0.8, -0.3,
		/// 0.5) picks right.
		/// </summary>
		private void UpdateGridNormal()
		{
			m_gridNormal = Vector3.up;
			if (Mathf.Abs(m_worldDragVector.y) > 0.5f)
			{
				Vector3 forward = g.CameraMgr.activeCameraTr.forward;
				if (Mathf.Abs(forward.x) > Mathf.Abs(forward.z))
				{
					m_gridNormal = Vector3.right;
				}
				else
				{
					m_gridNormal = Vector3.forward;
				}
			}
		}

		internal override void Cancel()
		{
			for (int i = 0; i < _transformedObjects.Count; ++i)
			{
				// Puts both position and orientation back and notifies listeners for each object.
				_transformedObjects[i].PivotLocalPosition = _transformedObjects[i].EPosition;
				_transformedObjects[i].PivotLocalEulerAngles = _transformedObjects[i].EOrientation;

				if (_editor.OnPositionChanged != null)
					_editor.OnPositionChanged(_transformedObjects[i]);
			}

			if (m_gridParent)
			{
				UnityEngine.Object.Destroy(m_gridParent);
			}

			Tool.EnableColliders(_disabledColliders);
		}

		internal override HistoryPoint CreateHistoryPoint()
		{
			List<HistoryAtomic> atomics = new List<HistoryAtomic>();

			for (int i = 0; i < _transformedObjects.Count; ++i)
			{
				atomics.Add(new MoveAtomic(_transformedObjects[i], _transformedObjects[i].EPosition, _transformedObjects[i].PivotLocalPosition));
			}
			return new HistoryPoint("genesys.history.move", atomics);
		}

		protected override bool ConfirmImpl()
		{
			for (int i = 0; i < _transformedObjects.Count; ++i)
			{
				_transformedObjects[i].EPosition = _transformedObjects[i].PivotLocalPosition;
				_transformedObjects[i].EOrientation = _transformedObjects[i].PivotLocalEulerAngles;
			}

			if (m_gridParent !=  null)
			{
				UnityEngine.Object.Destroy(m_gridParent);
			}

			Tool.EnableColliders(_disabledColliders);

			return true;
		}

		protected override void UpdateValuesByDeltaMeters(Vector3 delta)
		{
			if (_editor.TranslationGrid.Enabled)
			{
				if (_editor.SelectionWidgetCoordinateSystem == CoordinateSystem.World)
				{
					// Use pivot position because we are setting EPosition of all objects to pivot
					if (Mathf.Abs(m_worldDragVector.x) > 0.5f)
					{
						// Snaps the pivot's target x and turns it back into a delta, so the pivot
						// lands on the grid while the others shift by the same amount and keep
						// their offsets; the off-axis components are zeroed.
						float val = Tool.ClampToGrid(m_pivotObject.EGlobalPosition.x + delta.x, _editor.TranslationGrid.Size);
						delta.x = val - m_pivotObject.EGlobalPosition.x;
						delta.y = 0;
						delta.z = 0;
					}
					else if (Mathf.Abs(m_worldDragVector.y) > 0.5f)
					{
						float val = Tool.ClampToGrid(m_pivotObject.EGlobalPosition.y + delta.y, _editor.TranslationGrid.Size);
						delta.y = val - m_pivotObject.EGlobalPosition.y;
						delta.x = 0;
						delta.z = 0;
					}
					else if (Mathf.Abs(m_worldDragVector.z) > 0.5f)
					{
						float val = Tool.ClampToGrid(m_pivotObject.EGlobalPosition.z + delta.z, _editor.TranslationGrid.Size);
						delta.z = val - m_pivotObject.EGlobalPosition.z;
						delta.y = 0;
						delta.x = 0;
					}
				}
				else
				{
					// Outside world space only the drag length is snapped and the direction is
					// kept; a zero delta stays zero.
					float mag = delta.magnitude;
					mag = Tool.ClampToGrid(mag, _editor.TranslationGrid.Size);
					// normalized is implemented in a weird way, better to multiply instead of using '/'
					delta = delta.normalized * mag;
				}
			}

			// Rebuilt on each call with one target per transformed object, in the same order.
			_newPositions.Clear();
			for (int i = 0; i < _transformedObjects.Count; ++i)
			{
				_newPositions.Add(_transformedObjects[i].EGlobalPosition + delta);
			}
			UpdatePreviewPosition(_transformedObjects, _newPositions, false);

			if (m_gridParent)
			{
				UpdateGridNormal();
				// The grid sits a tenth of a cell behind the pivot along the normal, for example
				// 0.1 for a grid size of 1.
				GridUtil.UpdateCrossGizmosEditor(m_pivotObject.PivotPosition - m_gridNormal * m_gridSize * 0.1f, m_gridNormal, m_gridParent, m_gridSize, Vector3.zero, Quaternion.identity, false);
			}
		}
	}
}
