/*
 * Shows the copy-paste tool's current mode (copy, cut or delete) with a key hint for changing it,
 * as a scene singleton. RefreshInfo sets the mode text and replaces the key hint; it runs on every
 * replicator mode change through the handler added in Awake, and also on terraform settings
 * changes once Toggle has hooked it. Character or interaction panels hide the hint while open and
 * ask for it back when they close.
 */
namespace ylands.gui
{
	using System.Collections.Generic;
	using ylands;
	using UnityEngine;
	using UnityEngine.UI;
	
	/// <summary>This is slightly modified copy of YGUITerraformHint</summary>
	public class YGUIReplicatorHint : CSingleton<YGUIReplicatorHint>
	{
		public GameObject m_Content;
		
		public Text m_ModeText;
		public Transform m_ModeKeybindingPos;
		
		private bool m_IsActive;
		private bool m_ActivateWhenPossible;
		private bool m_DelegateHooked;

		private List<YGuiInteractionHintElement> m_DisplayedElements = new List<YGuiInteractionHintElement>();

		//---------------------------------------------------------------------
		//--- BUILT-IN UNITY METHODS
		//---------------------------------------------------------------------

		private void Awake()
		{
			SingletonInit( this, true, true );
			// Capturing the content's real state first lets Toggle(false) skip work when the
			// content starts hidden.
			m_IsActive = m_Content.activeInHierarchy;
			Toggle( false );

			YGUICanvas.OnCharPanelToggled += this.OnOverlayingPanelActive;
			YGUICanvas.OnInteractionPanelToggled += this.OnOverlayingPanelActive;
			// Mode changes refresh the text whether or not the hint is visible.
			LocalCallbacks.OnReplicatorModeChange += RefreshInfo;
		}

		private void OnDestroy()
		{
			// The settings-changed handler is removed only if Toggle added it; the mode-change
			// handler from Awake is always removed.
			if ( m_DelegateHooked )
				LocalCallbacks.OnTerraformStgChanged -= RefreshInfo;

			YGUICanvas.OnCharPanelToggled -= this.OnOverlayingPanelActive;
			YGUICanvas.OnInteractionPanelToggled -= this.OnOverlayingPanelActive;
			LocalCallbacks.OnReplicatorModeChange -= RefreshInfo;

			this.SingletonDestroy();
		}

		//---------------------------------------------------------------------
		//--- INTERNAL METHODS
		//---------------------------------------------------------------------

		public void Toggle( bool enable )
		{
			// ATTN: it's not allowed to show the overlay
			if( enable )
				return;
			// ATTN-END: it's not allowed to show the overlay

			if( m_IsActive == enable )
				return;
			
			m_Content.SetActive( enable );
			m_IsActive = enable;

			// Subscribes once; m_DelegateHooked records this for OnDestroy.
			if( !m_DelegateHooked && enable )
			{
				LocalCallbacks.OnTerraformStgChanged += RefreshInfo;
				m_DelegateHooked = true;
			}

			if( enable )
				RefreshInfo();
		}

		private void RefreshInfo()
		{
			var cpm = CCopyPasteMode.Instance;
			// Without a copy-paste mode instance there is no mode to show, so the hint hides.
			if( cpm == null )
			{
				Toggle( false );
				return;
			}

			// Modes other than these three keep the previous text.
			switch( cpm.CurrentMode ){
			case CCopyPasteMode.Mode.Copy:
				m_ModeText.text = "COPY CONTENT";
				break;
			case CCopyPasteMode.Mode.Cut:
				m_ModeText.text = "CUT (MOVE) CONTENT";
				break;
			case CCopyPasteMode.Mode.Delete:
				m_ModeText.text = "DELETE CONTENT";
				break;
			}
			
			RefreshKeybindings();
		}

		private void RefreshKeybindings()
		{
			// Replaces the previous key hint with a single new one at the mode anchor.
			RemoveElements();

			this.CreateKeybindingImage( Keybindings.StrRep( ActionTrigger.ITEM_ACTION_MODE_CHANGE ), m_ModeKeybindingPos );
		}

		private void RemoveElements()
		{
			foreach( var el in m_DisplayedElements )
				GameObject.Destroy( el.gameObject );

			m_DisplayedElements.Clear();
		}

		private void CreateKeybindingImage( string text, Transform posTr )
		{
			// A new ButtonFixed element from the hint manager, labeled with the key text, scaled
			// to 0.65 at the anchor and tracked so RemoveElements can destroy it.
			var el = YGUIIneractionHintManager.Instance.CreateNewElement( YGuiInteractionHintElement.EELementType.ButtonFixed, true );
			el.ElementText = text;
			el.NeedsHolding = false;

			el.transform.SetParent( posTr );
			el.transform.localScale = Vector3.one * 0.65f;
			el.transform.localPosition = Vector3.zero;
			el.gameObject.SetActive( true );

			m_DisplayedElements.Add( el );
		}

		private void OnOverlayingPanelActive( bool enabled )
		{
			// A panel opening over the visible hint hides it and flags it for return; the panel
			// closing while the hint is hidden and flagged asks to show it again.
			if( enabled && m_IsActive )
			{
				m_ActivateWhenPossible = true;
				Toggle( false );
			}
			if( !enabled && !m_IsActive && m_ActivateWhenPossible )
			{
				Toggle( true );
			}
		}
	}
}
