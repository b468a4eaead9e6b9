/*
 * Reuses the selection tool's picking to report chosen objects through a callback, without
 * selecting them. The single-pick constructor limits what can be focused by mode. Invalid picks
 * are reported as null or filtered out of a list. Every confirm or cancel path sends exactly one
 * callback and resets focus to all objects. Cancelling reports null or an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts
{
    public class PickingTool : SelectionTool
    {
        public enum Mode
        {
            OnlyEntities = 0,
            All = 1,
            OnlyGameLogics = 2
        }

        private System.Action<IEditorObject> m_OnSinglePickDone;
        private System.Action<List<IEditorObject>> m_OnMultiplePickDone;
        private Mode m_Mode;

        public PickingTool(GenesysEditor editor, GenesysView view, System.Action<IEditorObject> OnSinglePickDone, Mode mode)
            : base(editor, view, false)
        {
            m_OnSinglePickDone = OnSinglePickDone;
            m_Mode = mode;
            CEditorFocus.Instance.Focusable = TranslatePickingMode(mode);
        }

        /// <summary>
        /// This constructor leaves m_Mode at its default value 0, which is OnlyEntities, and does
        /// not change CEditorFocus.Focusable.
        /// </summary>
        public PickingTool(GenesysEditor editor, GenesysView view, System.Action<List<IEditorObject>> OnMultiplePickDone)
            : base(editor, view, true)
        {
            m_OnMultiplePickDone = OnMultiplePickDone;
        }

        /// <summary>
        /// Any unknown mode value falls back to All.
        /// </summary>
        private CEditorFocus.Mode TranslatePickingMode(Mode mode)
        {
            switch (mode)
            {
                case Mode.All:
                    return CEditorFocus.Mode.All;
                case Mode.OnlyEntities:
                    return CEditorFocus.Mode.OnlyEntities;
                case Mode.OnlyGameLogics:
                    return CEditorFocus.Mode.OnlyGameLogics;
                default:
                    return CEditorFocus.Mode.All;
            }
        }

        protected override void OnSelectedObjectChoosed(IEditorObject selectedObject)
        {
            // An object outside the mode is reported as no pick, not ignored, so the caller still
            // receives a callback.
            if (!IsEditorObjectValidInCurrentMode(selectedObject))
            {
                selectedObject = null;                
            }

            if (_multiselectionEnabled)
            {
                List<IEditorObject> selection = new List<IEditorObject>();
                if (selectedObject != null)
                {
                    selection.Add(selectedObject);
                } 
         
                // In multi-pick mode a single pick arrives as a one-element list, or as an empty
                // list if it was rejected.
                m_OnMultiplePickDone.Invoke(selection);
            }
            else m_OnSinglePickDone(selectedObject);

            CEditorFocus.Instance.Focusable = CEditorFocus.Mode.All;
        }

        internal override void Cancel()
        {
            base.Cancel();
            
            if (_multiselectionEnabled)
            {
                List<IEditorObject> selectedObjects = new List<IEditorObject>();
                m_OnMultiplePickDone.Invoke(selectedObjects);
            }
            else m_OnSinglePickDone(null);
          
            CEditorFocus.Instance.Focusable = CEditorFocus.Mode.All;
        }
     
        private bool IsEditorObjectValidInCurrentMode(IEditorObject editorObject)
        {
            switch(m_Mode)
            {
                case Mode.All:
                    return true;
                case Mode.OnlyEntities:
                    return editorObject is Entity;
                case Mode.OnlyGameLogics:
                    return editorObject is EditGameLogicObject;
                default:
                    return false;
            }
        }

        protected override void OnSelectedObjectsChoosed(IEditorObject pivotObject, List<IEditorObject> selectedObjects)
        {
            // The loop runs backwards so RemoveAt does not shift elements that have not been
            // checked yet. The caller's list is changed in place.
            for (int i = selectedObjects.Count - 1; i >= 0; --i)
            {
                if (!IsEditorObjectValidInCurrentMode(selectedObjects[i]))
                {
                    selectedObjects.RemoveAt(i);
                }
            }
            
            m_OnMultiplePickDone.Invoke(selectedObjects);
            CEditorFocus.Instance.Focusable = CEditorFocus.Mode.All;
        }
    }
}
