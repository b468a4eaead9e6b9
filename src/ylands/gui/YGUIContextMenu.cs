/*
 * Pops up a menu listing the registered context-menu entries that suit the current editor
 * selection and clipboard. Show builds a bit mask of activation flags, places the panel at the
 * last mouse position and passes it to the panel manager. OnOpenOrClose(true) subscribes to the
 * click blocker and builds one row per eligible entry. Closing destroys the rows, unsubscribes and
 * deactivates the object. Escape and a click on the blocker both step back one panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ylands.scripts;

namespace ylands.gui
{
	public class YGUIContextMenu : CGUIPanel, InputSink
	{
		private List<YGUIContextMenuEntry> m_Entries = new List<YGUIContextMenuEntry>();

		public YGUIContextMenuEntry m_EntryTemplate;

		public Transform m_EntriesParent;

		private uint m_CurrentFlags;

		
		protected override void OnInit()
		{
			base.OnInit();
		}

		
		public void Show()
		{
			// Returning early keeps the flags and the position unchanged while the menu is already
			// open.
			if (this.IsActive)
			{
				return;
			}
			this.SetFlags();
			base.gameObject.SetActive(true);
			// Turns the mouse position into an offset from the screen centre, divided by the
			// canvas scale. Example: mouse at (1200, 700) on a 1920x1080 screen with scale 1.5
			// gives (160, 106.7). The halving uses integer division, so a width of 1921 still
			// centres on 960.
			Vector3 localPosition = (g.Editor.LastValidMousePosition - new Vector3((float)(Screen.width / 2), (float)(Screen.height / 2), 0f)) / CSingleton<YGUICanvas>.Instance.Scaler.scaleFactor;
			base.transform.localPosition = localPosition;
			g.PanelManager.ShowPanel(this);
		}

		
		protected override void OnOpenOrClose(bool open)
		{
			base.OnOpenOrClose(open);
			if (open)
			{
				CSingleton<YGUIClickBlocker>.Instance.OnBlockerClicked += this.HandleClickBlockerClicked;
				this.PopulateMenu();
			}
			else
			{
				// This teardown pairs with PopulateMenu on open, so rows do not pile up across
				// openings.
				this.ClearEntries();
				CSingleton<YGUIClickBlocker>.Instance.OnBlockerClicked -= this.HandleClickBlockerClicked;
				base.gameObject.SetActive(false);
			}
			base.enabled = open;
		}

		
		private void SetFlags()
		{
			// Starting from zero on every opening means flags left over from an earlier selection
			// or clipboard state are dropped.
			this.m_CurrentFlags = 0u;
			int selectionCount = g.Editor.CurrentSelection().Count;
			if (selectionCount > 0)
			{
				this.AddFlag(ContextMenuEntry.EActivationFlags.ANY_OBJECT_SELECTED);
				if (selectionCount > 1)
				{
					this.AddFlag(ContextMenuEntry.EActivationFlags.MULTIPLE_OBJECTS_SELECTED);
				}
				else
				{
					this.AddFlag(ContextMenuEntry.EActivationFlags.SINGLE_OBJECT_SELECTED);
				}
			}
			if (g.Editor.IsClipboardFull())
			{
				this.AddFlag(ContextMenuEntry.EActivationFlags.OBJECT_IN_CLIPBOARD);
			}
			if (g.Editor.IsClipboardPosValid)
			{
				this.AddFlag(ContextMenuEntry.EActivationFlags.POS_STORED_IN_CLIPBOARD);
			}
			if (g.Editor.IsClipboardRotValid)
			{
				this.AddFlag(ContextMenuEntry.EActivationFlags.ROT_STORED_IN_CLIPBOARD);
			}
			bool groupSelected = false;
			foreach (IEditorObject editorObject in g.Editor.CurrentSelection())
			{
				if (editorObject.Type == EditorObjectType.Group)
				{
					groupSelected = true;
					break;
				}
			}
			if (groupSelected)
			{
				this.AddFlag(ContextMenuEntry.EActivationFlags.AT_LEAST_ONE_GROUP_SELECTED);
			}
		}

		
		private void AddFlag(ContextMenuEntry.EActivationFlags flag)
		{
			this.m_CurrentFlags |= (uint)flag;
		}

		
		private void PopulateMenu()
		{
			foreach (ContextMenuEntry contextMenuEntry in ContextMenuEntryProcessor.Entries)
			{
				bool isActive = contextMenuEntry.ActivationsCondsMet(this.m_CurrentFlags);
				// An entry whose conditions fail is still listed, greyed out, but only when its
				// ShowDisabledWhenNonActive is set. Otherwise it is left out entirely.
				bool showDisabled = (!isActive) ? contextMenuEntry.ShowDisabledWhenNonActive : false;
				if (isActive || showDisabled)
				{
					this.CreateEntry(contextMenuEntry, showDisabled);
				}
			}
		}

		
		private void ClearEntries()
		{
			foreach (YGUIContextMenuEntry menuEntry in this.m_Entries)
			{
				UnityEngine.Object.Destroy(menuEntry.gameObject);
			}
			this.m_Entries.Clear();
		}

		
		private void HandleClickBlockerClicked()
		{
			g.PanelManager.GoBackInPanelSuccession();
		}

		
		private void CreateEntry(ContextMenuEntry entry, bool showDisabled)
		{
			GameObject entryGO = UnityEngine.Object.Instantiate<GameObject>(this.m_EntryTemplate.gameObject);
			entryGO.SetActive(true);
			entryGO.transform.SetParent(this.m_EntriesParent);
			entryGO.transform.localPosition = Vector3.zero;
			entryGO.transform.localScale = Vector3.one;
			YGUIContextMenuEntry menuEntry = entryGO.GetComponent<YGUIContextMenuEntry>();
			menuEntry.Init(entry, showDisabled);
			this.m_Entries.Add(menuEntry);
		}

		
		public void EscapePressed()
		{
			g.PanelManager.GoBackInPanelSuccession();
		}

		
		bool InputSink.ProcessInput(FrameInput input)
		{
			// Escape is read straight from Unity's Input, not from the passed frame input.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				g.PanelManager.GoBackInPanelSuccession();
			}
			return false;
		}

		
		bool InputSink.HasCursor
		{
			get
			{
				return true;
			}
		}

		
		void InputSink.OnFocusChange(InputSinkFocusChange change)
		{
		}
	}
}
