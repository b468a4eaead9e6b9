/*
 * One row of the item change popup: the item name with an optional count prefix, and an arrow plus
 * background color showing whether items came in or went out. The manager writes Item,
 * AccumulatedDelta and tExpire directly and calls SetDeltaIndicator with the running total.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIItemChangePanel : MonoBehaviour 
	{
		public					Color		m_BcgColorIn;
		public					Color		m_BcgColorOut;
		public					GameObject	m_ArrowIn;
		public					GameObject	m_ArrowOut;
		public					Image		m_BcgImage;
		public					Text		m_ItemName;
		public					YGUISlotContentItemChange m_Content;
		
		public					Item		Item;
		public					int			AccumulatedDelta;
		public					float		tExpire;
		
		private					string		_baseItemName;
		
		public					void		Initialize(Item item)
											{
												Item = item;
												m_Content.SetContent(item);
												_baseItemName = CTextTools.PerformTextMagic(item.NameTr);
												AccumulatedDelta = 0;
											}
		
		public					void		Clear()
											{
												Item = null;
											}
		
		public					void		ShowPopAnimation()
											{
												StopAllCoroutines();
												StartCoroutine(ShowPopAnimationCoro());
											}
		
		public					void		SetDeltaIndicator(int delta)
											{
												// Zero counts as outgoing. Examples: delta -3 shows
												// the out arrow and "3x name"; delta +1 or -1 shows
												// the name alone.
												var positive = delta > 0;
												
												m_ArrowIn.SetActive(positive);
												m_ArrowOut.SetActive(!positive);
												
												m_BcgImage.color = positive ? m_BcgColorIn : m_BcgColorOut;
												
												delta = Mathf.Abs(delta);
												
												if (delta > 1)
												{
													m_ItemName.text = delta + "x " + _baseItemName;
												}
												else
												{
													m_ItemName.text = _baseItemName;
												}
											}
		
		/// <summary>
		/// Starts at 1.05 scale and lerps back to 1; i grows by deltaTime×4, so the pop lasts about
		/// 0.25 s before the scale snaps to exactly one.
		/// </summary>
		private					IEnumerator	ShowPopAnimationCoro()
											{
												// scale it up a little bit at the beginning
												var scaledSize = Vector3.one * 1.05f;
												transform.localScale = scaledSize;
												
												float i = 0;
												while (i < 1)
												{
													transform.localScale = Vector3.Lerp(scaledSize, Vector3.one, i);
													yield return null;
													i += Time.deltaTime * 4f;
												}
												transform.localScale = Vector3.one;
											}
	}
}
