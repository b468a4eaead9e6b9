/*
 * Pulses the attached Image's alpha between 0.25 and 1, taking 0.35 s each way and ignoring time
 * scale, with no end; if there is no Image, the component destroys itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace ylands.gui {
	public class YGUIImageBlink : MonoBehaviour {

		private	IEnumerator			Start()
									{
										float fadeDur = 0.35f;

										var img = GetComponent<Image>();
										if (img == null) {
											Destroy(this);
											yield break;
										}

										while(true) 
										{
											img.CrossFadeAlpha(0.25f, fadeDur, true);
											yield return YieldersUtil.WaitForSeconds(fadeDur);

											img.CrossFadeAlpha(1f, fadeDur, true);
											yield return YieldersUtil.WaitForSeconds(fadeDur);
										}
									}
	}
}
