/*
 * Pages through a list of localized hint IDs with next and previous buttons. At either end the
 * button shows a cross and hides the panel. Each page change makes the panel fully opaque and,
 * when m_AutoHideTime is positive, restarts a timer that fades it out and deactivates it. Enabling
 * the object again redraws the current page.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIHintPanel : MonoBehaviour {
		public	Button			m_ButtonNext;
		public	Button			m_ButtonPrev;		
		public	string[]		m_HintsDbIds;
		public	Text			m_Text;
		public	CanvasGroup		m_CanvasGroup;
		public	Image			m_ButtonNextImage;
		public	Image			m_ButtonPrevImage;
		public	Sprite			m_ArrowSprite;
		public	Sprite			m_CrossSprite;
		/// <summary>
		/// OnEnable does not reset this, so after a hide the panel reopens on the page it was last
		/// showing.
		/// </summary>
		private	int				m_CurrentStringIdx;
		public	int 			m_AutoHideTime = -1;

		private					void			OnEnable()
												{
													RefreshPanel();
												}
		private					void			Hide(bool fade = false)
												{
													if(!fade)
													{
														gameObject.SetActive(false);
													}
													else
													{
														// The fade lowers alpha and then deactivates the
														// object, so a later activation runs OnEnable and
														// shows it again.
														StartCoroutine(FadeOut());
													}
												}
		public					void			OnButtonNextPressed()
												{
													// On the last page the next button closes the panel
													// (its image is the cross) and does not advance.
													if(m_CurrentStringIdx == (m_HintsDbIds.Length - 1))
													{
														Hide();
														return;
													}
													m_CurrentStringIdx++;
													RefreshPanel();	
												}

		public					void			OnButtonPrevPressed()
												{
													if(m_CurrentStringIdx == 0)
													{
														Hide();
														return;
													}
													m_CurrentStringIdx--;
													RefreshPanel();	
												}
		private					void			RefreshPanel()
												{
													// The clamp keeps the index in range if m_HintsDbIds
													// changed since the last refresh.
													m_CurrentStringIdx = Mathf.Clamp(m_CurrentStringIdx,0,m_HintsDbIds.Length - 1);	
													m_Text.text = CTextTools.PerformTextMagic(LanguageManager.Instance.GetTextValue(m_HintsDbIds[m_CurrentStringIdx]));
													RefreshButtonImages();
													// Cancels any pending auto-hide or fade so the alpha
													// reset below is not overridden.
													StopAllCoroutines();
													m_CanvasGroup.alpha = 1;
													StartCountdown();
												}
		private					void			RefreshButtonImages()
												{
                                                    m_ButtonPrevImage.sprite = m_CurrentStringIdx == 0
                                                        ? m_CrossSprite
                                                        : m_ArrowSprite;

												    m_ButtonNextImage.sprite = m_CurrentStringIdx >= m_HintsDbIds.Length - 1
	                                                    ? m_CrossSprite
	                                                    : m_ArrowSprite;
												}
		private					void			StartCountdown()
												{
													// Zero or negative values, including the default of
													// -1, turn off auto-hide.
													if(m_AutoHideTime > 0)
													{
														StopAllCoroutines();
														StartCoroutine(DelayedHide(m_AutoHideTime));
													}
												}
		private					IEnumerator		DelayedHide(float time)
												{
													yield return new WaitForSeconds (time);
													Hide(true);
												}
		private					IEnumerator		FadeOut()
												{
													while(m_CanvasGroup.alpha > 0)
													{
														// The alpha falls by deltaTime each frame, so a fade
														// from 1 takes about one second.
														m_CanvasGroup.alpha -= Time.deltaTime;
														yield return null;
													}
													gameObject.SetActive(false);
												}

	}


}
