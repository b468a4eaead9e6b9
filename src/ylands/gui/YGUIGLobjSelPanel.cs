/*
 * Lists the game-logic objects whose type matches a field and lets the user pick one for that
 * field. PopulateList rebuilds the entries: first "none", then matches of the search text sorted
 * by name. Clicking an entry writes the chosen object, or null, into the field on m_GLObject and
 * refreshes the parent panel. Show must run first, because it stores the field, target and parent
 * that the later calls use.
 */
using UnityEngine;
using System.Collections.Generic;
using ylands.scripts;
using UnityEngine.UI;
using Base;

namespace ylands.gui
{
	public class YGUIGLobjSelPanel : MonoBehaviour
	{
		private YGUIGameLogicObjPanel m_ParentPanel;
		private List<EditGameLogicObject> m_ObjList = new List<EditGameLogicObject>();
		private List<GameObject> m_EntriesGO = new List<GameObject>();

		public Transform m_ScrollRectContent;
		public InputField m_SearchField;
		private GameObject m_EntryPrefab;

		private IYFieldInfo m_Finfo;
		private object m_GLObject;

		void OnEnable ()
		{
		}

		public void Show(IYFieldInfo fInfo, object glObject, YGUIGameLogicObjPanel parentPanel)
		{
			m_Finfo = fInfo;
			m_GLObject = glObject;
			m_ParentPanel = parentPanel;

			PopulateList();
		}

		private void PopulateList()
		{
			EnsureEntryPrefabStored();

			// Both sides are upper-cased, so matching ignores case; an empty filter keeps every
			// object.
			string searchFilter = m_SearchField.text.ToUpper();

			DestroyEntries();

			m_ObjList.Clear();

			CreateEntry(LanguageManager.Instance.GetTextValue("gameLogicPanel.objectListEntry.none", false));

			foreach (EditGameLogicObject gat in g.GameState.EditScenarioScripts.GetEditGameLogicObjects(m_Finfo.FieldType))
			{
				if (string.IsNullOrEmpty(searchFilter) || gat.name.ToUpper().Contains(searchFilter))
				{
					m_ObjList.Add(gat);
				}
			}

			// Sorting before the entries are created keeps entry i+1 paired with m_ObjList[i].
			m_ObjList.Sort((x, y) => x.name.CompareTo(y.name));

			for (int i = 0; i < m_ObjList.Count; i++)
			{
				CreateEntry(m_ObjList[i].name);
			}
		}

		private void DestroyEntries()
		{
			foreach (GameObject go in m_EntriesGO)
			{
				Object.Destroy(go);
			}
			m_EntriesGO.Clear();
		}

		/// <summary>
		/// Entry 0 is "none" and clears the field. Entry 3, for example, assigns m_ObjList[2].
		/// </summary>
		public void EntryClicked(int entryIdx)
		{
			if (entryIdx == 0)
			{
				m_Finfo.SetValue (m_GLObject, null);
			}
			else
			{
				m_Finfo.SetValue (m_GLObject, m_ObjList[entryIdx - 1]);
			}

			m_ParentPanel.RefreshPanel();
		}

		private void CreateEntry(string name)
		{
			var go = Instantiate(m_EntryPrefab);
			go.transform.SetParent(m_ScrollRectContent);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			go.transform.GetChild(0).GetComponent<Text>().text = name;

			// The index is the count before the add, so "none" gets 0 and the objects follow from
			// 1.
			go.GetComponent<YGUIGLObjListEntry>().Init(m_EntriesGO.Count, this);
			m_EntriesGO.Add(go);
		}


		private void EnsureEntryPrefabStored()
		{
			if (!m_EntryPrefab)
			{
				// Loaded once and instantiated; that copy then serves as the template for each
				// entry.
				m_EntryPrefab = Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/GameLogicPanelElements/YGUIGLObjListEntry")) as GameObject;
			}
		}

		public void OnSearchFieldChange()
		{
			PopulateList();
		}

		public void OnClosePressed()
		{
			m_ParentPanel.EnableObjectSelectionArea(false, null, null);
		}
	}
}
