/*
 * Keeps two lazily created panel instances: index 0 for top-level editing and index 1 as the
 * nested panel. ShowPanel loads the object into the chosen panel and hands it to the panel
 * manager, HidePanel hides both, and ObjectSelectionActive is true when either panel is picking.
 */
using UnityEngine;
using ylands.scripts;

namespace ylands.gui {
	public class YGUIGameLogicObjPanelsManager : MonoBehaviour {
		private static YGUIGameLogicObjPanel[] s_Panels;

		public static void ShowPanel(IEditorObject obj, bool nestedPanel = false) {
			Init();
			int panelIndex = nestedPanel ? 1 : 0;
			s_Panels[panelIndex].Init(obj);
			g.PanelManager.ShowPanel(s_Panels[panelIndex]);
		}

		public static void HidePanel() {
			Init();
			foreach (var gameLogicObjPanel in s_Panels)
				gameLogicObjPanel.Hide();
		}

		private static YGUIGameLogicObjPanel InstantiatePanel() {
			int tooltipSibling = g.Tooltip.transform.GetSiblingIndex();

			var go = Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/GameLogicObject Panel")) as GameObject;
			if (go == null) {
				Debug.LogError("Unable to instantiate Prefabs/GUI/GameLogicObject Panel");
				return null;
			}

			go.transform.SetParent(g.YCanvasGUI.transform);
			go.transform.localScale = Vector3.one;
			go.transform.localPosition = Vector3.zero;
			// Placed just before the tooltip among the canvas children, so the tooltip draws above
			// the panel.
			go.transform.SetSiblingIndex(tooltipSibling - 1);

			return go.GetComponent<YGUIGameLogicObjPanel>();
		}

		private static void Init() {
			// Both panels are recreated when the array is missing or the first panel has been
			// destroyed.
			if (s_Panels == null || s_Panels[0] == null) {
				s_Panels = new YGUIGameLogicObjPanel[2];
				s_Panels[0] = InstantiatePanel();
				s_Panels[1] = InstantiatePanel();

				s_Panels[0].NestedPanel = false;
				s_Panels[1].NestedPanel = true;
			}
		}

		public static bool ObjectSelectionActive {
			get
			{
				Init();
				for (int i = 0; i < s_Panels.Length; i ++)
				{
					if (s_Panels[i].ObjectSelectionActive)
					{
						return true;
					}
				}
				return false;
			}
		}
	}
}
