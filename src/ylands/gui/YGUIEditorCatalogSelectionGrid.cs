/*
 * Shows a popup grid of catalog entries. Show stops any pending delayed hide, clears old slots,
 * activates the grid and sets its vertical position; callers then add one slot per entry with
 * AddObject. Hide runs immediately or after 0.1 s, and the delayed hide is cancelled if the
 * pointer has begun hovering over the grid by then. Clicking a slot passes its entry to the
 * catalog panel and closes the grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ylands.gui
{
	public class YGUIEditorCatalogSelectionGrid : MonoBehaviour
	{
		public Transform m_ContentTr;

		public GameObject m_SlotPrefab;

		private bool m_HoversOverThis;

		private List<GameObject> m_CreatedSlots = new List<GameObject>();

		
		private void Update()
		{
			if (Application.isEditor && Input.GetKeyDown(KeyCode.B))
			{
				// In the Unity editor, pressing B adds a slot for a default EditorCatalogEntry.
				this.AddObject(default(EditorCatalogEntry));
			}
		}

		
		public void Show(float posY = 0f)
		{
			base.StopAllCoroutines();
			this.ClearSlots();
			base.gameObject.SetActive(true);
			Vector3 position = base.transform.position;
			position.y = posY;
			base.transform.position = position;
		}

		
		public void Hide(bool delayed = false)
		{
			if (delayed)
			{
				base.StartCoroutine(this.HideDelayed());
			}
			else
			{
				// Clearing the hover flag stops a stale value from cancelling a later delayed
				// hide.
				this.m_HoversOverThis = false;
				this.ClearSlots();
				base.gameObject.SetActive(false);
			}
		}

		
		private IEnumerator HideDelayed()
		{
			yield return new WaitForSeconds(0.1f);
			if (this.m_HoversOverThis)
			{
				yield break;
			}
			this.Hide(false);
			yield break;
		}

		
		private void ClearSlots()
		{
			foreach (GameObject slot in this.m_CreatedSlots)
			{
				UnityEngine.Object.Destroy(slot);
			}
			this.m_CreatedSlots.Clear();
		}

		
		public void AddObject(EditorCatalogEntry catalogEntry)
		{
			GameObject slot = UnityEngine.Object.Instantiate<GameObject>(this.m_SlotPrefab);
			slot.SetActive(true);
			Transform contentTr = slot.transform.FindChild("Content");
			contentTr.GetComponent<YGUISlotContentEditorCatalogSelGrid>().SetContent(catalogEntry);
			this.m_CreatedSlots.Add(slot);
			// Local position and scale are reset after parenting, so the slot sits at the content
			// origin at unit scale whatever the parent's scale is.
			slot.transform.SetParent(this.m_ContentTr);
			slot.transform.localPosition = Vector3.zero;
			slot.transform.localScale = Vector3.one;
		}

		
		public void OnHoverStart()
		{
			this.m_HoversOverThis = true;
		}

		
		/// <summary>
		/// Ending the hover hides the grid at once, with no delay.
		/// </summary>
		public void OnHoverEnd()
		{
			this.Hide(false);
		}

		
		public void OnContentHoverStart(YGUISlotContentEditorCatalogSelGrid content)
		{
		}

		
		public void OnContentHoverEnd(YGUISlotContentEditorCatalogSelGrid content)
		{
		}

		
		public void OnContentClick(YGUISlotContentEditorCatalogSelGrid content)
		{
			// The first argument is passed as null; only the slot's entry is forwarded.
			CSingleton<YGUIEditorCatalogPanel>.Instance.OnEntrySelected(null, content.Entry);
			this.Hide(false);
		}

		
		public bool IsActive
		{
			get
			{
				return base.gameObject.activeInHierarchy;
			}
		}

		
		public bool HoversOver
		{
			get
			{
				return this.m_HoversOverThis;
			}
		}
	}
}
