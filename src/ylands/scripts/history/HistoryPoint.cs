/*
 * Groups the atomic operations of one user action under a localization name key, so undo and redo
 * treat them as a single step. Undo runs the atomics in reverse order and redo runs them in
 * forward order. Each call is wrapped so that a failing atomic is logged and the rest still run.
 * After either pass, any combined meshes holding moved or rotated objects are dissolved, listeners
 * are told those objects' positions changed, and the meshes are recombined. Virtual start and end
 * hooks let subclasses run code around each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ylands.persistence;

namespace ylands.scripts.history
{
    public class HistoryPoint
    {
        /// <summary>
        /// These are name keys for the kinds of history point. ToString returns whichever key the
        /// constructor received.
        /// </summary>
        public const string MovePointNameKey = "genesys.history.move";
        public const string RotatePointNameKey = "genesys.history.rotate";
        public const string ScalePointNameKey = "genesys.history.scale";
        public const string ChangeEgloPointNameKey = "genesys.history.changeEglo";

        public const string DeletePointNameKey = "genesys.history.delete";
        public const string CreatePointNameKey = "genesys.history.create";

        public const string TerraformPointNameKey = "genesys.history.terraform";

        public const string ConnectEnergyPointNameKey = "genesys.history.connectEnergy";
        public const string DisconnectEnergyPointNameKey = "genesys.history.disconnectEnergy";

        private string m_nameKey;
        private List<HistoryAtomic> m_atomics;

        public HistoryPoint(string nameKey, HistoryAtomic atomic)
        {
            m_nameKey = nameKey;
            m_atomics = new List<HistoryAtomic>();
            m_atomics.Add(atomic);
        }

        /// <summary>
        /// The list is stored as given, not copied.
        /// </summary>
        public HistoryPoint(string nameKey, List<HistoryAtomic> atomics)
        {
            m_nameKey = nameKey;
            m_atomics = atomics;
        }

        protected virtual void UndoStart()
        {

        }

        protected virtual void UndoEnd()
        {

        }

        protected virtual void RedoStart()
        {

        }

        protected virtual void RedoEnd()
        {

        }

        public void Undo()
        {
            UndoStart();

            // Reverse order undoes later steps first. For example, a create followed by a move is
            // undone by moving back before deleting.
            for (int i = m_atomics.Count - 1; i >= 0; i--)
            {
                try
                {
                    m_atomics[i].Undo();
                }
                catch (Exception e)
                {
                    // Only the stack trace is logged and the loop goes on, so the remaining
                    // atomics still run.
                    Debug.LogError(e.StackTrace);
                }
                
            }

            // Dissolving happens after every atomic has run, so the recombine below works from the
            // final positions.
            DissolveMeshes();

            CombinedMeshManager combinedMeshManager = g.World.Engine.GetCombinedMeshManager();
            combinedMeshManager.RecombineDissolved();
            combinedMeshManager.CombineAll();

            UndoEnd();
        }

        void DissolveMeshes()
        {
            // Only move and rotate atomics contribute here. The HashSet keeps an object that was
            // touched by several atomics from being listed twice.
            HashSet<IEditorObject> movedObjects = new HashSet<IEditorObject>();
            foreach (var atomic in m_atomics)
            {
                if (atomic is MoveAtomic)
                {
                    movedObjects.Add((atomic as MoveAtomic).EditorObject.EditorObject);
                }
                else if (atomic is RotateAtomic)
                {
                    movedObjects.Add((atomic as RotateAtomic).EditorObject.EditorObject);
                }
            }

            CombinedMeshManager mgr = ylands.g.World.Engine.GetCombinedMeshManager();
            // The Entities() of every moved object are flattened into one list and passed in a
            // single call.
            var allEntityList = new List<Entity>(movedObjects.SelectMany(x => x.Entities()));
            mgr.DissolveContainingMeshes(allEntityList);

			UpdateSelectionAndRelationLines(movedObjects.ToList());
		}

        private void UpdateSelectionAndRelationLines(List<IEditorObject> eobjects)
        {
            foreach ( IEditorObject editorObject in eobjects )
            {
                // The null check skips notification when no listener is attached.
                if (ylands.g.Editor.OnPositionChanged != null)
                {
                    ylands.g.Editor.OnPositionChanged.Invoke(editorObject);
                }
            }
        }

        public void Redo()
        {
            RedoStart();

            for (int i = 0; i < m_atomics.Count; i++)
            {
                try
                {
                    m_atomics[i].Redo();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.StackTrace);
                }
            }

            DissolveMeshes();

            CombinedMeshManager combinedMeshManager = g.World.Engine.GetCombinedMeshManager();
            combinedMeshManager.RecombineDissolved();
            combinedMeshManager.CombineAll();

            RedoEnd();
        }

        public override string ToString()
        {
            return m_nameKey;
        }
    }
}
