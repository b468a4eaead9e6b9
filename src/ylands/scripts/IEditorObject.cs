/*
 * One interface through which the editor handles objects of each EditorObjectType. Transforms go
 * through a pivot, and an object's content can be written to and read back from a byte array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ylands.scripts
{
    //! Interface for all selectable, transformable Unity objects in the scene (editor)
    public interface IEditorObject
    {
        string NameTr { get; }

        uint Uid { get; }

        EditorObjectType Type { get; }

        void Delete();

        void SetLayers(int layer);

        void SetLayers(int[] layer);

        int[] GetLayers();

        /// <summary>
        /// The pivot is itself an IEditorObject, so the same members apply to it.
        /// </summary>
        IEditorObject PivotObject { get; }

        Transform PivotTransform { get; }

        Vector3 PivotPosition { get; set; }

        Vector3 PivotEulerAngles { get; set; }

        Vector3 PivotLocalPosition { get; set; }

        Vector3 PivotLocalEulerAngles { get; set; }

        void PivotRotateAround(Vector3 point, Vector3 rotationAxis, float deltaAngle);

        Bounds GetVisualbounds();

        bool AllowUsingWhenAskew { get; }

        /// <summary>
        /// Returns a sequence, so one editor object may yield no entity, one or many.
        /// </summary>
        IEnumerable<Entity> Entities();

        void SetInitPosition(Vector3 initPosition);

        void SetInitOrientation(Vector3 initOrientation);

        Vector3 EOrientation { get; set; }

        Vector3 EPosition { get; set; }

        Vector3 EGlobalOrientation { get; set; }

        Vector3 EGlobalPosition { get; set; }

        bool IsScalable(Axis axis);

        float GetDimension(Axis axis);
        void SetDimension(Axis axis, float value);

        bool EEnabled { get; set; }

        string EName { get; set; }

        /// <summary>
        /// Both results come back as out parameters, which each implementation must assign before
        /// returning.
        /// </summary>
        void GetAlignementParameters(EditorObjectPlacerUtil placerUtil, out bool alignToTerrain, out float alignmentClamp);

        void CollectActiveColliders(List<Collider> outColliders);

        void OpenEditWindow();

        void EmitChange();

        /// <summary>
        /// Pairs with RestoreContentOfObject, which takes a byte array of the same form back.
        /// </summary>
        byte[] StoreContentOfObject();

        void RestoreContentOfObject(byte[] data);

        IEditorObject Clone();

        void AddRelationsToList(List<EditorObjectRelation> relations);
    }
}
