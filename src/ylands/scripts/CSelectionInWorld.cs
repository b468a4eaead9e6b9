/*
 * Shows a translate, rotate or scale gizmo on the editor's selection pivot. OIAwake subscribes to
 * editor and edit-mode events and creates one widget object per type. The handlers for selection,
 * widget type, coordinate system and character form changes update the current pivot or type, and
 * ShowNewWidget then parents the matching widget to the pivot or hides it. OIDestroy unsubscribes
 * the same handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using Base.Assets;

namespace ylands.scripts
{
    public class CSelectionInWorld : CSingleton<CSelectionInWorld>, IOrderlyInitialized
    {
        /// <summary>
        /// Taken from the edit mode in OIAwake, so a mode with an edit mode must be current at that
        /// point.
        /// </summary>
        private GenesysEditor m_Editor;

        private List<GameObject> m_SelectionGizmos;

        private IEditorObject m_currentPivot;

        /// <summary>
        /// Index into m_Widgets and m_WidgetAxes; None means no widget is shown.
        /// </summary>
        private SelectionPivotWidget m_currentWidgetType;
        private GameObject[] m_Widgets;
        private CWidgetAxes[] m_WidgetAxes;

        public void OIAwake()
        {
            // All setup runs only when SingletonInit succeeds for this instance.
            if (SingletonInit(this, true, true))
            {
                m_Editor = CGameModeManager.Instance.EditMode.Editor;
                m_Editor.OnSelectionChanged += OnSelectionChanged;
                m_Editor.OnSelectionWidgetChanged += OnSelectionWidgetChanged;
                m_Editor.OnWidgetCoordinateSystemChanged += OnWidgetCoordinateSystemChanged;
                CGameModeManager.Instance.EditMode.OnFormChange += OnCharacterFormChanged;
                m_SelectionGizmos = new List<GameObject>();

                // Both arrays are indexed by enum value. The loop below assumes None is index 0
                // and the three widget types fill indices 1 to 3.
                m_Widgets = new GameObject[4];
                m_Widgets[(int)SelectionPivotWidget.None] = null;
                m_Widgets[(int)SelectionPivotWidget.Translation] = Object.Instantiate(AssetManager.Instance
                    .Load<GameObject>("Prefabs/Editor/Position"));
                m_Widgets[(int)SelectionPivotWidget.Rotation] = Object.Instantiate(AssetManager.Instance
                    .Load<GameObject>("Prefabs/Editor/Rotation"));
                m_Widgets[(int)SelectionPivotWidget.Scale] = Object.Instantiate(AssetManager.Instance
                    .Load<GameObject>("Prefabs/Editor/Scale"));

                m_WidgetAxes = new CWidgetAxes[4];
                for (int i = 1;
                    i < m_WidgetAxes.Length;
                    i++) // Omitting [0], which represents widget type None, that has no widget
                {
                    m_Widgets[i].SetActive(false);
                    m_WidgetAxes[i] = m_Widgets[i].GetComponent<CWidgetAxes>();
                    // Scale axes always use the object's own frame; the other two widgets follow
                    // the editor's coordinate setting.
                    if (i == (int)SelectionPivotWidget.Scale)
                    {
                        m_WidgetAxes[i].LocalCoordinateSystem = true;
                    }
                    else
                    {
                        m_WidgetAxes[i].LocalCoordinateSystem =
                            (m_Editor.SelectionWidgetCoordinateSystem == CoordinateSystem.Object);
                    }
                }

                m_currentWidgetType = SelectionPivotWidget.None;
            }
        }

        private void OnWidgetCoordinateSystemChanged(CoordinateSystem cs) {
            for (int i = 1; i < m_WidgetAxes.Length; i++) {
                // Scale is skipped, so it stays local whichever system is chosen.
                if(i != (int)SelectionPivotWidget.Scale) {
                    m_WidgetAxes[i].LocalCoordinateSystem = (cs == CoordinateSystem.Object);
                }
            }
        }

        private void OnSelectionWidgetChanged(SelectionPivotWidget newWidgetType)
        {
            if (m_currentWidgetType != SelectionPivotWidget.None)
            {
                // The old widget is hidden and parented back under this object, so it is not left
                // attached to the previous pivot.
                GameObject oldWidget = m_Widgets[(int)m_currentWidgetType];
                oldWidget.SetActive(false);
                oldWidget.transform.parent = transform;
            }

            m_currentWidgetType = newWidgetType;
            ShowNewWidget();
        }

        private void ShowNewWidget()
        {
            if (m_currentPivot == null)
            {
                // With no pivot, the current widget is moved to the scene root and hidden.
                if (m_currentWidgetType != SelectionPivotWidget.None)
                {
                    m_Widgets[(int)m_currentWidgetType].transform.parent = null;
                    m_Widgets[(int)m_currentWidgetType].SetActive(false);
                }

                return;
            }
            if (m_currentWidgetType == SelectionPivotWidget.None)
            {
                return;
            }
            GameObject newWidget = m_Widgets[(int)m_currentWidgetType];
            CWidgetAxes newWidgetAxes = m_WidgetAxes[(int)m_currentWidgetType];

            if (m_currentWidgetType == SelectionPivotWidget.Scale)
            {
                // Axes 0 to 2 are enabled from the pivot's IsScalable, read again on every call.
                for (int i = 0; i < 3; i++)
                {
                    newWidgetAxes.EnableAxis(i, m_currentPivot.IsScalable((Axis) i));
                }
            }

            if (newWidget != null)
            {
                // As a child at local origin the widget sits on the pivot and follows it.
                newWidget.transform.parent = m_currentPivot.PivotTransform;
                newWidget.transform.localPosition = Vector3.zero;
                newWidget.SetActive(true);
            }
        }

        private void OnSelectionChanged(IEditorObject newPivot, List<IEditorObject> newSelection)
        {
            // Only a new pivot causes an update; changes to the rest of the selection do not.
            if (newPivot != m_currentPivot)
            {
                m_currentPivot = newPivot;
                ShowNewWidget();
            }
        }

        /// <summary>
        /// OnWidgetCoordinateSystemChanged is subscribed in OIAwake and removed here.
        /// </summary>
        public void OIDestroy()
        {
            m_Editor.OnSelectionChanged -= OnSelectionChanged;
            m_Editor.OnSelectionWidgetChanged -= OnSelectionWidgetChanged;
            m_Editor.OnWidgetCoordinateSystemChanged -= OnWidgetCoordinateSystemChanged;
            CGameModeManager.Instance.EditMode.OnFormChange -= OnCharacterFormChanged;
        }

        private void OnCharacterFormChanged(bool characterForm) {
            // Character form clears the pivot, hides the widget and destroys the gizmos. Leaving
            // it reads the editor's current selection again, and since the pivot is then null, any
            // current pivot gets its widget.
            if(characterForm) {
                m_currentPivot = null;
                ShowNewWidget();
                foreach(GameObject gizmo in m_SelectionGizmos) {
                    Object.Destroy(gizmo);
                }

                m_SelectionGizmos.Clear();
            } else {
                OnSelectionChanged(m_Editor.CurrentSelectionPivot(), m_Editor.CurrentSelection());
            }
        }

        internal void UpdateWidgets()
        {
            // Runs ShowNewWidget again, so scale axes and widget placement match the pivot's
            // current state.
            ShowNewWidget();
        }
    }
}
