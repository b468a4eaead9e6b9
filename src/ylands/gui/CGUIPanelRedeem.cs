/*
 * Lets the player enter a redeem code and lists the account properties the account already owns.
 * Opening the panel resets its state and fetches the owned items through GetGameItems. OnRedeem
 * sends the code to AccountPropertyManager. On success it shows the new item in m_RedeemPopupPanel
 * and rebuilds the list from the cached properties. On failure SetStatusFromError turns the error
 * code into a localized red status line. m_IsWorking blocks a second redeem, Done and Escape while
 * a request is running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ylands;
using Base.GarleVex;

namespace ylands.gui
{
	public class CGUIPanelRedeem : CGUIPanel
	{
		public GameObject m_NewRedeemObjectsParent;
		public GameObject m_GameActiveWarningText;
		public Text m_RedeemedItemsText;
		public InputField m_RedeemCodeInputField;
		public Button m_RedeemButton;
		public Button m_DoneButton;
		public Text m_StatusText;
		public CGUIPanelRedeemPopup m_RedeemPopupPanel;
		public List<YGUIRedeemedObjectEntry> m_RedeemedEntriesList;
		public YGUIRedeemedObjectEntry m_RedeemEntryTemplate;
		private bool m_IsWorking;
		private const string kProgressMsgRedeeming = "gui.gameItemApi.redeemingCode";
		private const string kProgressMsgAuthenticating = "gui.gameItemApi.authenticating";
		private const string kProgressMsgRetrievingItems = "gui.gameItemApi.retrievingItems";
		private const string kProgressMsgCreatingProfile = "gui.gameItemApi.creatingProfile";
		private const string kStatusMsgCodeInvalid = "gui.gameItemApi.codeInvalid";
		private const string kStatusMsgCodeInvalid_AlreadyUsed = "gui.gameItemApi.codeInvalid.alreadyUsed";
		private const string kStatusMsgCodeInvalid_SecondCodeFromSet = "gui.gameItemApi.codeInvalid.secondCodeFromSet";
		private const string kStatusMsgCodeRedeemed = "gui.gameItemApi.codeRedeemed";
		private const string kStatusMsgUnableToConnect = "gui.gameItemApi.networkError";
		private const string kStatusMsgOverloaded = "gui.gameItemApi.tryLater";
		private const string kStatusMsgUnableToAuthorize = "gui.gameItemApi.cantAuthorize";

		protected override void OnInit()
		{
			base.OnInit();
		}

		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				// Order matters: SetWorking(false) enables the redeem button unconditionally, and
				// OnRedeemCodeChange then disables it again if the field is blank.
				SetWorking(false);
				ClearEntries();
				RefreshElements();
				OnRedeemCodeChange();
				SetStatusMessage(string.Empty, false);
				InitialShowItems();
			}
			else
			{
				ClearEntries();
			}
		}

		/// <summary>
		/// New codes can be entered only when g.IsInStarterScene is true; otherwise a warning text
		/// is shown instead.
		/// </summary>
		private void RefreshElements()
		{
			m_NewRedeemObjectsParent.SetActive(g.IsInStarterScene);
			m_GameActiveWarningText.SetActive(!g.IsInStarterScene);
		}

		private void OnNewItemRedeemed(IAccountPropertyDescriptor newItem)
		{
			m_RedeemPopupPanel.Init(newItem);
			m_RedeemCodeInputField.text = string.Empty;
			g.PanelManager.ShowPanel(m_RedeemPopupPanel);
			Debug.LogFormat("redeemed new item: {0}", newItem.GetLocalizedName());
		}

		/// <summary>
		/// Enables redeeming only when the field has non-whitespace text.
		/// </summary>
		public void OnRedeemCodeChange()
		{
			m_RedeemButton.interactable = !StringUtil.IsNullOrWhitespaces(m_RedeemCodeInputField.text);
		}

		public void OnRedeemCodeSubmit()
		{
			if (!StringUtil.IsNullOrWhitespaces(m_RedeemCodeInputField.text))
			{
				// Focuses the redeem button 0.1 s later. Invoke finds the method by name, so
				// renaming FocusRedeemButton silently breaks this.
				Invoke("FocusRedeemButton", 0.1f);
			}
		}

		private void CreateRedeemEntry(IAccountPropertyDescriptor propertyDesc)
		{
			GameObject gameObject = Instantiate(m_RedeemEntryTemplate.gameObject) as GameObject;
			gameObject.SetActive(true);
			// SetParent here keeps the world transform, so scale and local position are reset
			// afterwards to place the clone like the template's siblings.
			gameObject.transform.SetParent(m_RedeemEntryTemplate.transform.parent);
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.localPosition = Vector3.zero;
			YGUIRedeemedObjectEntry component = gameObject.GetComponent<YGUIRedeemedObjectEntry>();
			component.Init(propertyDesc);
			m_RedeemedEntriesList.Add(component);
		}

		private void FocusRedeemButton()
		{
			EventSystem.current.SetSelectedGameObject(m_RedeemButton.gameObject, (BaseEventData)null);
		}

		public void OnRedeem()
		{
			if (m_IsWorking)
			{
				return;
			}
			this.SetWorking(true);
			this.SetStatusMessage(kProgressMsgRedeeming.LocalizeBase(false), false);
			// The callback clears the working state first, so the buttons become usable again
			// whether the request succeeded or failed.
			AccountPropertyManager.Instance.RedeemCode(m_RedeemCodeInputField.text, delegate(AccountPropertyApi.ApiCallResult error, IAccountPropertyDescriptor newProperty)
			{
				this.SetWorking(false);
				if (error.Error == AccountPropertyApi.ErrorCode.Success)
				{
					this.OnNewItemRedeemed(newProperty);
					// The list is rebuilt from the manager's cached properties, not from a new
					// request.
					this.OnGameItemsUpdated(AccountPropertyManager.Instance.GetCachedAccountProperties(Account.Instance.Id));
					this.SetStatusMessage(kStatusMsgCodeRedeemed.LocalizeBase(false), false);
				}
				else
				{
					this.SetStatusFromError(error);
				}
			});
		}

		public void OnDone()
		{
			if (m_IsWorking)
			{
				return;
			}
			g.PanelManager.GoBackInPanelSuccession();
		}

		/// <summary>
		/// Clears the list by passing an empty array, then fetches items. ProfileNotFound counts as
		/// success here and leaves an empty status, as an account without a profile simply has no
		/// items.
		/// </summary>
		private void InitialShowItems()
		{
			System.Action action = delegate
			{
				this.OnGameItemsUpdated(EmptyArray<IAccountPropertyDescriptor>.Instance);
				this.GetGameItems(delegate(AccountPropertyApi.ApiCallResult status, IAccountPropertyDescriptor[] items)
				{
					this.SetWorking(false);
					if (status.Error == AccountPropertyApi.ErrorCode.Success || status.Error == AccountPropertyApi.ErrorCode.ProfileNotFound)
					{
						this.SetStatusMessage(string.Empty, false);
					}
					else
					{
						this.SetStatusFromError(status);
					}
				});
			};
			action();
		}

		private void SetStatusMessage(string status, bool isError)
		{
			m_StatusText.text = status;
			m_StatusText.color = ((!isError) ? Color.white : Color.red);
		}

		private void SetWorking(bool working)
		{
			m_IsWorking = working;
			m_DoneButton.interactable = !working;
			m_RedeemButton.interactable = !working;
		}

		protected override bool CanCloseViaEscape()
		{
			return !m_IsWorking;
		}

		/// <summary>
		/// Ignored while the panel is inactive. Otherwise the whole list is rebuilt from items, not
		/// merged.
		/// </summary>
		public void OnGameItemsUpdated(IAccountPropertyDescriptor[] items)
		{
			if (!IsActive)
			{
				return;
			}
			ClearEntries();
			foreach (IAccountPropertyDescriptor item in items)
			{
				CreateRedeemEntry(item);
			}
		}

		private void ClearEntries()
		{
			for (int i = 0; i < m_RedeemedEntriesList.Count; i++)
			{
				// Rows destroyed elsewhere compare equal to null in Unity and are skipped. Destroy
				// takes effect at the end of the frame.
				if (m_RedeemedEntriesList[i] != null)
				{
					Destroy(m_RedeemedEntriesList[i].gameObject);
				}
			}
			m_RedeemedEntriesList.Clear();
		}

		private void GetGameItems(System.Action<AccountPropertyApi.ApiCallResult, IAccountPropertyDescriptor[]> onDone)
		{
			SetWorking(true);
			SetStatusMessage(kProgressMsgRetrievingItems.LocalizeBase(false), false);
			// The inner callback refreshes the list before calling onDone, so onDone sees the list
			// already rebuilt.
			AccountPropertyManager.Instance.GetAccountProperties(Account.Instance.Id, delegate(AccountPropertyApi.ApiCallResult error, IAccountPropertyDescriptor[] items)
			{
				this.SetWorking(false);
				this.OnGameItemsUpdated(items);
				onDone(error, items);
			}, true);
		}

		private void SetStatusFromError(AccountPropertyApi.ApiCallResult error)
		{
			string text = null;
			switch (error.Error)
			{
			case AccountPropertyApi.ErrorCode.Unauthorized:
				text = kStatusMsgUnableToAuthorize.LocalizeBase(false);
				break;
			case AccountPropertyApi.ErrorCode.TooManyRequests:
				text = kStatusMsgOverloaded.LocalizeBase(false);
				break;
			case AccountPropertyApi.ErrorCode.InvalidCode:
				text = kStatusMsgCodeInvalid.LocalizeBase(false);
				break;
			case AccountPropertyApi.ErrorCode.InvalidCode_AlreadyUsed:
				text = kStatusMsgCodeInvalid_AlreadyUsed.LocalizeBase(false);
				break;
			case AccountPropertyApi.ErrorCode.InvalidCode_SecondCodeFromSet:
				text = kStatusMsgCodeInvalid_SecondCodeFromSet.LocalizeBase(false);
				break;
			// Any other error shows the connection message with "(http/exception)" appended when
			// either status is known. An HTTP status of 503 with no exception status gives
			// "(503/?)". When neither is known, no suffix is added.
			default:
				text = kStatusMsgUnableToConnect.LocalizeBase(false);
				if (error.HttpStatus.HasValue || error.ExceptionStatus.HasValue)
				{
					text += " (";
					if (error.HttpStatus.HasValue)
					{
						text += (int)error.HttpStatus.Value;
					}
					else
					{
						text += "?";
					}
					text += "/";
					if (error.ExceptionStatus.HasValue)
					{
						text += (int)error.ExceptionStatus.Value;
					}
					else
					{
						text += "?";
					}
					text += ")";
				}
				break;
			}
			SetStatusMessage(text, true);
		}
	}
}
