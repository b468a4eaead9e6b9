/*
 * Lets the player pick a new key for the binding that the keybindings panel is currently
 * remapping. While the panel is open, each Update scans for the first pressed key that is not a
 * modifier and checks it against the edited bindings. A valid key is bound together with whichever
 * modifier is held, and the backing panel is told that its bindings changed. A valid key, Escape
 * or the close binding, or the gamepad Back button then leaves the panel, while an invalid key
 * keeps it open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;
using ylands;
using GamepadInput;

namespace ylands.gui
{
	public class CGUIPanelChangeKeybinging : CGUIPanel
	{
		public Text m_ActionName;
		public Text m_CloseControlText;

	    /// <summary>
	    /// Filled lazily by the KeybindingsPanel property; Update reads it directly only after that
	    /// property has already run.
	    /// </summary>
	    CGUIPanelKeybindings m_KeybingPanel;
		
		protected override void OnOpenOrClose( bool open )
		{
			base.OnOpenOrClose( open );

			if( open )
			{
				// Shows the name of the action being remapped, taken from the entry the
				// keybindings panel marked for remapping.
				m_ActionName.text = KeybindingsPanel.EntryRemapped.ActionName;

				string txt = String.Empty;
				// The hint text key depends on whether a gamepad is active when the panel opens;
				// it is not refreshed if the controller changes while the panel is open.
				txt = (g.GamepadActive) ? "gui.configMenu.controlsSettings.confirmPanel.labelCancelDescGamepad" : "gui.configMenu.controlsSettings.confirmPanel.labelCancelDesc";
				m_CloseControlText.text = LanguageManager.Instance.GetTextValue( txt );
			}
		}
		

		void Update()
		{
			// Reading the property here also fills m_KeybingPanel, which later lines use directly.
			if( KeybindingsPanel.EntryRemapped == false )
				return;

			AbstractKeyCode? result = GetAnyNonModifierDown();
			if( result.HasValue )
			{
				BindingsBase bindings = KeybindingsPanel.EditedBindings;
				AbstractKeyCode newKeyCode = result.Value;

				ActionTrigger name = m_KeybingPanel.EntryRemapped.Action;
				// Escape, or whatever key is bound as the primary key of the abstract close
				// action, counts as cancelling rather than as a key to bind.
				bool keyboardEscape = newKeyCode.AsKeyCode() == KeyCode.Escape
						|| newKeyCode == bindings.Get( ActionTrigger.ABSTRACT_CLOSE ).Primary.Key;
				bool gamepadDash = GamePad.GetButtonDown( GamePad.Button.Back, GamePad.Index.Any );
				// The bindings decide whether this key may be used for this action; an invalid key
				// that is not a cancel key leaves the panel open so the player can try another.
				bool validRemap = bindings.IsValidBindingCode(name, result.Value);

	            // if key is valid, try to remap, if change properly is done, call OnBindingsChanged (in backing panel)
	           
	            if ( validRemap
	                && keyboardEscape == false
	                && gamepadDash == false
	                )
	            {
	                // get modifier key
	                KeybindKeyModifier modifier = KeybindKeyModifier.None;
	                // The first modifier in KeybindKeyModifier.Modifiers that is held is used, so
	                // with two modifiers held the one listed earlier wins.
	                for (int i = 0; i < KeybindKeyModifier.Modifiers.Length; i++)
	                {
	                    if (KeybindKeyModifier.Modifiers[i].KeyCode.GetState())
	                    {
	                        modifier = KeybindKeyModifier.Modifiers[i];
	                        break;
	                    }
	                }

	                //bind key
	                if ( KeybindingsPanel.EntryRemapped.Bind( result.Value, modifier, m_KeybingPanel.EntryRemappedIsPrimary ) == true )
	                {
	                    KeybindingsPanel.OnBindingsChanged();
	                }
	            }
	            // Closes on any valid key, even one that was not bound because a cancel input was
	            // pressed in the same frame, and on Escape or Back.
	            if ( validRemap
	                || keyboardEscape
	                || gamepadDash
	                )
	            {
					g.PanelManager.GoBackInPanelSuccession();
				}
			}
		}


		private CGUIPanelKeybindings KeybindingsPanel
		{
			get
			{
	            // In the starter scene the keybindings panel is reached through the CStarterScene
	            // on the object named SceneManager; elsewhere it comes from the in-game menu. The
	            // result is cached after the first lookup.
	            if (m_KeybingPanel == null)
	            {
	                if (ylands.g.IsInStarterScene)
	                {
	                    m_KeybingPanel = GameObject.Find("SceneManager").GetComponent<CStarterScene>().ConfigPanels.ConfigPanelKeybinds;
	                }
	                else                
	                {
	                    m_KeybingPanel = g.Menu.ConfigPanels.ConfigPanelKeybinds;
	                }
	            }
				return m_KeybingPanel;
			}
		}

	    /// <summary>
	    /// returns key if any non-modifirt key is pressed. We do not allow modifiers as leading keys anymore
	    /// </summary>
		private static AbstractKeyCode? GetAnyNonModifierDown()
		{
	        // Checks the key codes from 0 to 515 in ascending order and returns the first one
	        // pressed this frame that is not a valid modifier, so the lowest index wins when
	        // several keys go down together. Returns null when nothing qualifies.
	        for (int i = 0; i < 516; ++i)
			{
				AbstractKeyCode key = new AbstractKeyCode(i);
				if ( key.GetDown() )
				{
	                if(!KeybindKeyModifier.FromKeyCode(key).IsValid)
					return key;
				}
			}
			return null;
		}


	    /// <summary>
	    /// cancel button clicked
	    /// </summary>
		public void OnDone()
		{
	        // Leaves without binding anything; the backing panel is not notified.
	        g.PanelManager.GoBackInPanelSuccession();
	    }
	}
}
