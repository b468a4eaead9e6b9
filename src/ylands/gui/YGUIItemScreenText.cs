/*
 * Floating name label shown over a focused world entity. Show binds it to a Focusable, sets the
 * name, and starts a coroutine for either the stack count or, for building materials, a countdown
 * of the remaining loose time. It also fades the text toward the near color, and Highlight
 * switches between the near and focused colors. Each LateUpdate projects the target position plus
 * a height offset into screen space. Hide fades to transparent, and when ChangeColor reaches a
 * nearly transparent target it hands the label back to m_Parent and deactivates it. Camera type
 * changes recompute the offset and scale.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIItemScreenText : MonoBehaviour 
	{
		public					Text			m_Text;		
		public					Focusable		Focusable;
		public					CItemScreenTextManager	m_Parent;
		public					Text			m_AddInfoText;
		
		private					Transform		m_TargetTransform;
		private					Transform		m_Transform;
		private					bool			m_IsVisible;
		private					bool			m_IsHighlighted;
		private					Vector3			m_DefaultScale;
		private					Color			m_TargetColor;
		private					float			m_ColorChangeTime;
		/// <summary>
		/// Fade duration used in place of m_ColorChangeTime once the player has been moving for
		/// more than two seconds.
		/// </summary>
		private					float			m_ColorChangeWhenMoving;

		private static readonly	Color			COLOR_NEAR 		= new Color (1f, 0.75f, 0f, 0.35f);	
		private static readonly Color			COLOR_FOCUSED 	= new Color (.98039216f, .8627451f, .7058824f, 1f);

		/// <summary>
		/// Used both as a fade duration in seconds and as a moving-fade duration, not as an alpha.
		/// </summary>
		private	const			float			c_DefaultAlpha 	= 0.25f;

		private					Vector3			m_LabelHeightOffset = Vector3.zero;
		
		private					void			Start() 
												{
													CCameraManager.Instance.OnCameraTypeChanged += OnGameCameraChanged;
												}
		
		private					void			OnDestroy() 
												{
													if (CCameraManager.Instance != null)
													{
														CCameraManager.Instance.OnCameraTypeChanged -= OnGameCameraChanged;
													}
												}
		
		/// <summary>
		/// Caches the transform and the default scale. It has to run before Show, because
		/// LateUpdate uses m_Transform directly and SetScale does nothing while it is unset.
		/// </summary>
		public					void			Init(Camera gameCamera) 
												{
													m_Transform = transform;
													m_DefaultScale = m_Transform.localScale;
													m_AddInfoText.transform.localScale = Vector3.one;
													StopAllCoroutines();
												}
		
		public					void			RefreshText()
												{
													m_Text.text = Focusable.Entity.NameTr;
												}
		
		public					void			Highlight(bool enable)
												{
													// Acts only on a change of state, so repeated calls
													// with the same value do not restart the fade. The
													// focused color takes 0.25 s, or 1.25 s while
													// moving.
													if (enable && !m_IsHighlighted)
													{
														m_IsHighlighted = true;
														
														SetColor(COLOR_FOCUSED, c_DefaultAlpha, 1.25f);
													}
													else if (!enable && m_IsHighlighted)
													{
														SetColor(COLOR_NEAR, c_DefaultAlpha, c_DefaultAlpha);
														
														m_IsHighlighted = false;
													}
												}
		
		public					void			Show(Focusable focus) 
												{
													Focusable = focus;
													// The coroutines are stopped by name because they
													// were started by name, so showing the label again
													// never leaves two copies running.
													StopCoroutine ("RefreshPetrifyTime");
													StopCoroutine ("Refresh");
													gameObject.SetActive(true);
													// Errors while reading the name or item module are
													// logged, and the rest of Show still runs.
													try {
														m_Text.text = focus.Entity.NameTr;
														if (focus.Entity.GetModule<Item> () != null) {
	                            				  		m_AddInfoText.enabled = true;
															StartCoroutine("Refresh", focus.Entity);
														}
														else 
														{
															m_AddInfoText.enabled = false;
														}
													} catch(System.Exception e) {
														Debug.LogException(e);
														Debug.LogError(focus);
													}
													m_TargetTransform = focus.Entity.Transform;
													
													if (focus.Entity.Prototype.Class.Contains (KnownTags.BuildingMaterials)) 
													{
														StartCoroutine("RefreshPetrifyTime", focus.Entity);
													}

													// Fades to the near color over 1 s, or 0.25 s while
													// moving. Highlight state is reset so the next
													// Highlight(true) applies the focused color.
													SetColor (COLOR_NEAR, 1, c_DefaultAlpha);
													m_IsHighlighted = false;
													
													// The height offset and scale are computed only on
													// the first Show after a Hide; later calls for a new
													// target keep the old offset until the camera
													// changes.
													if (m_IsVisible)
													{
														return;
													}
													m_IsVisible = true;
													m_LabelHeightOffset = CalculateLabelHeightOffset();

													SetScale();
												}
		
		private					IEnumerator		Refresh(Entity entity)
												{
													Item item = entity.GetModule<Item> ();
													// Polls every 0.5 s while the label is live and the
													// stack holds more than one; once the count drops to
													// one or less, the suffix is cleared.
													while (enabled && m_Text.enabled && gameObject.activeInHierarchy && item != null && item.Count > 1) 
													{
														m_AddInfoText.text = item.Count.ToString () + "x";
														yield return YieldersUtil.WaitForSeconds(0.5F);
													}
													m_AddInfoText.text = string.Empty;
												}
		
		
		private					IEnumerator		RefreshPetrifyTime(Entity entity)
												{
													m_AddInfoText.enabled = true;
													// Real seconds per game hour; for example, a 1200 s
													// game day gives 50 s. Any remaining-time unit other
													// than RealSeconds is converted as game hours.
													float realSecondsInHour = CGameTimeManager.Instance.GameDayDurationRealSeconds / 24f;
													while (enabled && m_Text.enabled && gameObject.activeInHierarchy) 
													{
														TimePeriod? remainingLooseTime = LooseStateModule.GetRemainingLooseTime(entity);
														if (!remainingLooseTime.HasValue)
														{
															// No remaining loose time: the loop stops and the
															// suffix is hidden below.
															break;
														}
														float realSeconds = 0;
														if (remainingLooseTime.Value.Unit == TimeUnit.RealSeconds)
														{
															realSeconds = remainingLooseTime.Value.Duration;
														}
														else
														{
															realSeconds = remainingLooseTime.Value.Duration * realSecondsInHour;
														}
														// For example, 125.7 s shows "2m 5s" and 45 s shows
														// "45s".
														int minutes = (int)(realSeconds / 60f);
														int secs = (int)(realSeconds % 60f);

														m_AddInfoText.text = "REMOVABLE FOR ";
														if (minutes > 0)
														{
															m_AddInfoText.text += minutes + "m " + secs + "s";
														}
														else
														{
															m_AddInfoText.text += secs + "s";
														}
														yield return YieldersUtil.WaitForSeconds(0.25f);
													}
													m_AddInfoText.enabled = false;
												}
		
		public					void			Hide(bool instant = false) 
												{
													Focusable = new Focusable ();
													m_IsVisible = false;
													StopCoroutine("RefreshPetrifyTime");
													
													// An inactive object cannot run the fade coroutine,
													// so it is cleared and hidden at once instead.
													if (instant || !gameObject.activeInHierarchy) 
													{
														m_Text.text = string.Empty;
														StopAllCoroutines();
														gameObject.SetActive(false);
													}
													else 
													{
														FadeOut();
													}
												}
		
		private					void			LateUpdate() 
												{
													// Skips positioning until Show has set a target, and
													// while cleanup is in progress.
													if (m_TargetTransform == null || g.IsCleaningUp)
													{
														return;
													}
													
													Vector3 newPosition = CCameraManager.Instance.activeCameraComp.WorldToScreenPoint(m_TargetTransform.position + m_LabelHeightOffset);
													// Divides out the render resolution scale, then
													// moves the origin from the bottom-left corner to
													// the screen center; on 1920×1080 the point (960,
													// 540) becomes (0, 0).
													newPosition *= (1.0f / CvarGfxScreenResolutionScale.Value);
													
													newPosition.x -= Screen.width / 2;
													newPosition.y -= Screen.height / 2;
													
													m_Transform.localPosition = newPosition;
												}
		
		private					Vector3			CalculateLabelHeightOffset()
												{
													// No offset for the camera type named Zelda, or when
													// there is no target.
													if (!m_TargetTransform || CCameraManager.Instance.activeCameraType == CCameraManager.ECameraType.Zelda)
													{
														return Vector3.zero;
													}
													
													// get height of the labeled entity
													var collider = m_TargetTransform.GetComponent<Collider>();
													
													if (collider)
													{
														var height = collider.bounds.extents.y * 2f;
														
														// Limit the upper bound
														height = Mathf.Min(height * 0.3f, 1.1f);
														
														// and place it up
														return Vector3.up * height;
													}
													
													return Vector3.zero;
												}
		
		private					void			SetScale()
												{
													if (!m_Transform)
													{
														return;
													}
													
													// The default scale is used with the camera type
													// named Zelda; every other camera type uses 1.5
													// times it.
													if (CCameraManager.Instance.activeCameraType == CCameraManager.ECameraType.Zelda)
													{
														m_Transform.localScale = this.m_DefaultScale;
													}
													else
													{
														m_Transform.localScale = this.m_DefaultScale * 1.5f;
													}
												}
				 
		private					void			FadeOut()
												{
													var transparentColor = COLOR_FOCUSED;
													transparentColor.a = 0f;
													// Fades to fully transparent over 0.5 s; ChangeColor
													// then recycles the label because the target alpha
													// is below 0.05.
													SetColor(transparentColor, 0.5f);
												}

		private					void			SetColor(Color color, float time, float timeWhenMoving = -1f)
												{
													// Asking for the color already targeted does
													// nothing, so a running fade toward it is not
													// restarted.
													if (color == m_TargetColor)
													{
														return;
													}
													
													m_ColorChangeTime = time;
													// -1 means no separate moving duration, so the
													// normal duration is used.
													m_ColorChangeWhenMoving = timeWhenMoving != -1f ? timeWhenMoving : time;
													m_TargetColor = color;
													StopCoroutine("ChangeColor");
													StartCoroutine("ChangeColor");
												}

		private					bool			isMovingLongEnough {
													get {
														return g.Player.Motion.bMoving && (Time.time - g.Player.Motion.MoveStartTime > 2.0f);
													}
												}
		
		private					IEnumerator		ChangeColor()
												{
													Color initColor = m_Text.color;
													
													float i = 0f;
													while (i < 1f)
													{
														// i advances both here and after the yield, so each
														// frame adds two steps and a fade of duration t
														// finishes in about t/2.
														i += Time.deltaTime / (isMovingLongEnough ? m_ColorChangeWhenMoving : m_ColorChangeTime);
														m_Text.color = Color.Lerp(initColor, m_TargetColor, i);
														Color c = m_AddInfoText.color;
														// The info text's alpha trails the name's by 0.5,
														// floored at 0; a name alpha of 1 gives 0.5, and the
														// near color's 0.35 gives 0.
														c.a = Mathf.Max(0f, m_Text.color.a - 0.5f);
														m_AddInfoText.color = c;
														
														yield return null;
														i += Time.deltaTime / (isMovingLongEnough ? m_ColorChangeWhenMoving : m_ColorChangeTime);
													}
													
													// Only a fade to a nearly transparent target returns
													// the label to the parent's unused pool.
													if (m_TargetColor.a < 0.05f)
													{
														m_Parent.AddUnusedScreenText(this);
														gameObject.SetActive(false);
													}
												}
		
		private					void			OnGameCameraChanged()
												{
													// A camera type change can switch between zero and
													// collider-based offsets and between the two scales,
													// so both are recomputed.
													m_LabelHeightOffset = CalculateLabelHeightOffset();
													SetScale();
												}
	}
}
