/*
 * Shows a singleton preview popup for an inventory slot's item, with its name and block size. It
 * is placed at one of two local positions depending on the slot index. Hiding can be instant, or
 * delayed by 0.1 s through a countdown in Update. A Show during that delay cancels the pending
 * hide, so moving between slots does not deactivate the popup.
 */
using System.Collections.Generic;
using Base;
using ylands;
using UnityEngine;
using UnityEngine.UI;

namespace ylands.gui
{
	public class YGUISlotPreview : CSingleton<YGUISlotPreview> {
		public YGUISlotContentSlotItemPreview m_Content;
		/// <summary>
		/// Seconds left before a delayed hide. Zero or less means no hide is pending.
		/// </summary>
		private float m_HideCD = 0.0f;
		bool m_IsActive = false;



		private void Awake()
		{
			// The object is deactivated only when SingletonInit returns true. It stays hidden
			// until the first Show.
			if (SingletonInit(this, persistent: true)) {
				gameObject.SetActive(false);
			}
		}

		private void OnDestroy()
		{
			SingletonDestroy();
		}

		private void Update()
		{
			if (m_HideCD > 0f) {
				m_HideCD -= Time.deltaTime;
				if (m_HideCD <= 0f) {
					HideSlotPreview(true);
				}
			}
		}

		public void ShowSlotPreview(SlotGoKey key, string label, string sizeText, YGUISlotContent slotContent)
		{
			// Cancels any delayed hide that is still pending.
			m_HideCD = 0f;

			gameObject.SetActive(true);
			// These nine slot indices put the popup at the second position. All other slots use
			// the first, and both positions share the same z value.
			List<int> leftFacingSlots = new List<int>() { 24, 25, 26, 33, 34, 35, 42, 43, 44 };
			int slotIndex = slotContent.SlotIdx;
			Vector3 position = Vector3.zero;
			if (!leftFacingSlots.Contains(slotIndex)) {
				position = new Vector3(385f, -90f, -120f);
			} else {
				position = new Vector3(-114f, 150f, -120f);
			}

			transform.localPosition = position;
			m_Content.SetContent(key, label, sizeText);
			m_IsActive = true;
		}

		public void ShowItem(Item item, YGUISlotContent slotContent)
		{
			SlotGoKey key = SlotGoKey.ForItem(item);
			string name = item.NameTr;
			// An Item takes its size text from its prototype. The prototype overload below passes
			// the prototype directly.
			string sizeText = ItemUtils.GetBuildingMatBlockSizeString(item.Prototype);
			ShowSlotPreview(key, name, sizeText, slotContent);
		}

		public void ShowItem(ItemPrototype item, YGUISlotContent slotContent)
		{
			SlotGoKey key = SlotGoKey.ForItem(item);
			string name = item.NameTr;
			string sizeText = ItemUtils.GetBuildingMatBlockSizeString(item);

			ShowSlotPreview(key, name, sizeText, slotContent);
		}

		public void HideSlotPreview(bool instant = false)
		{
			if (instant) {
				gameObject.SetActive(false);
				m_IsActive = false;
			} else {
				// IsActive stays true until Update runs out this 0.1 s countdown and hides the
				// popup.
				m_HideCD = 0.1f;
			}
		}

		public bool IsActive
		{
			get
			{
				return m_IsActive;
			}
		}
	}
}
