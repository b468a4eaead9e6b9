/*
 * Singleton that owns the in-game menu. On Awake it loads the config panels prefab and
 * instantiates it as a child. Opening the menu waits for the end of the frame and captures the
 * screen into m_CapturedScreenshot. Only then does it hide HUD elements and show the top menu
 * panel. OnIngameMenuExit restores those HUD elements and destroys the screenshot. The
 * EnablePanel* methods hand specific config panels to g.PanelManager. IsActive reports whether any
 * of the menu's panels is open.
 */
using UnityEngine;
using System.Collections;
using ylands.persistence;

namespace ylands.gui
{
	public class YGUIIngameMenu : CSingleton<YGUIIngameMenu>
	{
		public CGUIConfigPanels m_ConfigPanels;
		public CGUIPanelIngMenuTop m_PanelMenuTop;
		public CGUIPanelIngMenuTopRestart m_PanelMenuTopRestart;
		public CGUIPanelKeybindings m_PanelMenuKeybindings;
		public CGUIPanelChangeKeybinging m_PanelMenuKeybindingsChange;
		private Texture2D m_CapturedScreenshot;

		private void Awake()
		{
			base.SingletonInit(this, true, true);
			// The prefab is parented to this object with unit scale and zero local position, so it
			// sits directly under the menu.
			GameObject configPanels = Object.Instantiate(Base.Assets.AssetManager.Instance.Load("Prefabs/GUI/Config Panels")) as GameObject;
			configPanels.name = "Config Panels";
			configPanels.transform.SetParent(base.transform);
			configPanels.transform.localScale = Vector3.one;
			configPanels.transform.localPosition = Vector3.zero;
			m_ConfigPanels = configPanels.GetComponent<CGUIConfigPanels>();
		}

		private void OnDestroy()
		{
			base.SingletonDestroy();
		}

		public void StoreScreenshotAndOpenTopIngameMenu()
		{
			StartCoroutine(EnablePanel());
		}

		public void OnIngameMenuExit()
		{
			CSingleton<YGUIHotbar>.Instance.RefreshKeyNames();
            CSingleton<YGUIIneractionHintManager>.Instance.RefreshHint();
            CSingleton<CItemScreenTextManager>.Instance.ShowTexts = true;
			YGUICanvas.OnIngamePanelToggled(false);
			// Textures are not freed by garbage collection, so the captured screenshot is
			// destroyed explicitly on exit.
			Object.Destroy(m_CapturedScreenshot);
		}

		private IEnumerator EnablePanel()
		{
			// ReadPixels reads what has already been rendered, so capture waits for
			// WaitForEndOfFrame to get the finished frame.
			yield return new WaitForEndOfFrame();
			m_CapturedScreenshot = new Texture2D(Screen.width, Screen.height);
			m_CapturedScreenshot.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			m_CapturedScreenshot.Apply();
			_Enable();
			yield break;
		}

		private void _Enable()
		{
			// If the HUD is completely hidden, it is switched back to HUDVisible before the menu
			// opens.
			if (CSingleton<YGUICanvas>.Instance.HUDVisState == YGUICanvas.EHUDState.NothingVisible)
			{
				CSingleton<YGUICanvas>.Instance.SetVisibility(YGUICanvas.EHUDState.HUDVisible);
			}
			YGUIGameLogicObjPanelsManager.HidePanel();
            CSingleton<YGUIIneractionHintManager>.Instance.HideHint();
			CSingleton<CItemScreenTextManager>.Instance.ShowTexts = false;
			YGUICanvas.OnIngamePanelToggled(true);
			// The restart variant is shown only when the scenario GUID equals
			// YSaveManager.FunfairGuid and the "PaxE17Promo" config flag is true. Holding Left
			// Shift forces the normal top menu.
			if (ylands.g.GameState.Settings.mScenarioGuid == YSaveManager.FunfairGuid && GameConfig.GetBool("PaxE17Promo", false) && !Input.GetKey(KeyCode.LeftShift))
			{
				g.PanelManager.ShowPanel(m_PanelMenuTopRestart);
			}
			else
			{
				g.PanelManager.ShowPanel(m_PanelMenuTop);
			}
		}

		/// <summary>
		/// Reopens the menu on death through _Enable directly, so no new screenshot is captured.
		/// </summary>
		private void HandleAliveStateChange(bool alive)
		{
			if (!alive)
			{
				_Enable();
			}
		}

		private void HideAllPanels()
		{
		}

		public void HandlePlrStateChange(bool alive)
		{
		}

		public void EnablePanelGameOverview(bool enable)
		{
			m_ConfigPanels.m_PanelMenuConfig.OnOpenOnline();
		}

		public void EnablePanelConfig(bool enable)
		{
			// Configuration is started only when enable is true, but the top config panel is shown
			// either way.
			if (enable)
			{
				m_ConfigPanels.ConfigPanelTop.StartConfiguration();
			}
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelTop);
		}

		public void EnablePanelConfigGFX(bool enable)
		{
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelGFX);
		}

		public void EnablePanelConfigAudio(bool enable)
		{
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelAudio);
		}

		public void EnablePanelConfigControls(bool enable)
		{
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelControls);
		}

		public void EnablePanelTop(bool enable)
		{
			g.PanelManager.ShowPanel(m_PanelMenuTop);
		}

		public void EnablePanelKeybingings(bool enable, BindingsBase bindings)
		{
			// A null bindings argument keeps whatever bindings the keybinds panel was already
			// editing.
			if (bindings != null)
			{
				m_ConfigPanels.ConfigPanelKeybinds.EditedBindings = bindings;
			}
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelKeybinds);
		}

		public void EnablePanelKeybingingsChange(bool enable)
		{
			g.PanelManager.ShowPanel(m_ConfigPanels.ConfigPanelKeybindsChange);
		}

		public CGUIConfigPanels ConfigPanels
		{
			get
			{
				return m_ConfigPanels;
			}
		}

		public bool IsActive
		{
			get
			{
				// m_PanelMenuTopRestart is null-checked, while the other panels are assumed to be
				// assigned.
				return m_PanelMenuTop.IsActive || (m_PanelMenuTopRestart != null && m_PanelMenuTopRestart.IsActive) || m_ConfigPanels.m_PanelMenuConfig.IsActive || m_ConfigPanels.m_PanelMenuConfigAudio.IsActive || m_ConfigPanels.m_PanelMenuConfirm.IsActive || m_ConfigPanels.m_PanelMenuControls.IsActive || m_ConfigPanels.m_PanelMenuCredits.IsActive || m_ConfigPanels.m_PanelMenuKeybinds.IsActive || m_ConfigPanels.m_PanelMenuKeybindsChange.IsActive;
			}
		}

		public Texture2D CapturedScreenshot
		{
			get
			{
				return m_CapturedScreenshot;
			}
		}
	}
}
