/*
 * Shows a confirmation prompt with a ten-second countdown and reports the result through
 * OnConfirmOrCancel: true from OnConfirmed, and false from OnCanceled, from the countdown running
 * out, or from the panel closing while the callback is still set.
 */
using UnityEngine;

using System.Collections;

using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ylands.gui
{
	public class CGUIPanelConfigConfirm : CGUIPanel
	{
		public Text m_MessageText;
		public Text m_CountdownText;

		public Action<bool> OnConfirmOrCancel;

		private void Start ()
		{
		}
			
		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose (open);
			// Open
			if (open) {
				gameObject.SetActive (true);
				StartCoroutine (RevertCDCor());
			} 
			// Close
			else {
				StopAllCoroutines ();

				if (OnConfirmOrCancel != null) {
					OnConfirmOrCancel (false);
				}
			}
		}

		/// <summary>
		/// Shows 10 down to 1, one second each, then cancels, so an unanswered prompt gives false
		/// after about ten seconds.
		/// </summary>
		private IEnumerator RevertCDCor ()
		{
			int YOURETARDED = 10;
			while (YOURETARDED > 0) {
				m_CountdownText.text = String.Format (LanguageManager.Instance.GetTextValue ("gui.configMenu.GFXSettings.confirmationPanel.revertCountdown"), YOURETARDED);

				yield return YieldersUtil.WaitForSeconds (1.0f);
				YOURETARDED--;
			}
			OnCanceled ();
		}

		#region forward events
		public void OnConfirmed ()
		{
			OnConfirmOrCancel (true);
			// Cleared before hiding, so a close that the hide brings about finds it null and
			// reports nothing more.
			OnConfirmOrCancel = null;
			g.PanelManager.HidePanel (this);
		}

		public void OnCanceled ()
		{
			OnConfirmOrCancel (false);
			OnConfirmOrCancel = null;
			g.PanelManager.HidePanel (this);
		}
		#endregion
	}
}
