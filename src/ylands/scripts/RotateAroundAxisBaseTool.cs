/*
 * Base for rotating the selection around one pivot object. The constructor splits the selection
 * into the pivot object and the rest, and disables the others' active colliders. Cancel and
 * ConfirmImpl treat the pivot as rotation only, but the other objects as rotation plus position,
 * since they move when turned around the pivot. Cancel puts the pivots back from the committed E
 * values, and ConfirmImpl writes the pivot values into them.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.scripts.history;

namespace ylands.scripts
{
    public abstract class RotateAroundAxisBaseTool : Tool
    {
        protected IEditorObject _rotationPivotObject;
        private List<Collider> _disabledColliders = new List<Collider>();

        public RotateAroundAxisBaseTool(GenesysEditor editor, IEditorObject pivotObject)
            : base(editor)
        {
            _rotationPivotObject = pivotObject;
            _transformedObjects = new List<IEditorObject>();

            // Every selected object except the pivot is collected, so the pivot is never moved
            // twice.
            foreach (IEditorObject editorObject in editor.CurrentSelection())
            {
                if (editorObject == _rotationPivotObject)
                {
                    continue;
                }
                _transformedObjects.Add(editorObject);
            }

            DisableActiveColliders(_transformedObjects, _disabledColliders);
        }

        internal override void Cancel()
        {
            // Only the orientation is restored for the pivot object, because it turns in place.
            _rotationPivotObject.PivotEulerAngles = _rotationPivotObject.EGlobalOrientation;
            
            if (_editor.OnPositionChanged != null)
                _editor.OnPositionChanged(_rotationPivotObject);

            foreach (IEditorObject editorObject in _transformedObjects)
            {
                editorObject.PivotEulerAngles = editorObject.EGlobalOrientation;
                editorObject.PivotPosition = editorObject.EGlobalPosition;
                if (_editor.OnPositionChanged != null)
                    _editor.OnPositionChanged(editorObject);
            }

            EnableColliders(_disabledColliders);
        }

        internal override HistoryPoint CreateHistoryPoint()
        {
            List<HistoryAtomic> atomics = new List<HistoryAtomic>();
            // The pivot gets only a rotate record, and every other object gets rotate and move
            // records. Once ConfirmImpl has run, the E and pivot-local values are equal.
            atomics.Add(new RotateAtomic(_rotationPivotObject, _rotationPivotObject.EOrientation, _rotationPivotObject.PivotLocalEulerAngles));
            for (int i = 0; i < _transformedObjects.Count; i++)
            {
                atomics.Add(new RotateAtomic(_transformedObjects[i], _transformedObjects[i].EOrientation, _transformedObjects[i].PivotLocalEulerAngles));
                atomics.Add(new MoveAtomic(_transformedObjects[i], _transformedObjects[i].EPosition, _transformedObjects[i].PivotLocalPosition));
            }

            return new HistoryPoint("genesys.history.rotate", atomics);
        }

        protected override bool ConfirmImpl()
        {
            _rotationPivotObject.EOrientation = _rotationPivotObject.PivotLocalEulerAngles;
            
            foreach (IEditorObject editorObject in _transformedObjects)
            {
                editorObject.EOrientation = editorObject.PivotLocalEulerAngles;
                editorObject.EPosition = editorObject.PivotLocalPosition;
            }

            EnableColliders(_disabledColliders);

            return true;
        }
    }
}
