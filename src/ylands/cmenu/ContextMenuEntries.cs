/*
 * Concrete editor context-menu entries. Each pairs a language key, an action run on g.Editor by
 * Process, the activation flags that enable it, and a hotkey label. Clipboard entries come in
 * pairs: store entries read the position or rotation of the selection pivot, and set entries apply
 * the stored value to every selected object while recording undo history. The set entries are
 * hidden rather than greyed out while inactive.
 */
using ylands.scripts;
using ylands.scripts.history;

namespace ylands.cmenu
{
	internal class CMCopy : ylands.ContextMenuEntry
	{
		private CMCopy() : base("editor.contextMenu.copy")
		{
		}

		public override void Process()
		{
			// Copy, Cut and Duplicate all take the current selection together with its pivot
			// object.
			g.Editor.Copy(g.Editor.CurrentSelection(), g.Editor.CurrentSelectionPivot());
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.ANY_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => "CTRL-C";
	}

	internal class CMPaste : ylands.ContextMenuEntry
	{
		private CMPaste() : base("editor.contextMenu.paste")
		{
		}

		public override void Process()
		{
			// The paste point is the first terrain or building hit along the ray through the
			// screen reticle, with no distance limit.
			var ray = CGameModeManager.Instance.GetScreenRayFromReticle();

			if (UnityEngine.Physics.Raycast(ray, out var hit, float.MaxValue, g.Constant.LayerTerrainOrBuildingMask))
			{
				g.Editor.Paste(hit.point);                
			}
			else
			{
				// On a miss nothing is pasted; the miss is only logged.
				UnityEngine.Debug.Log("Invalid pos");
			}
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.OBJECT_IN_CLIPBOARD;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => "CTRL-V";
	}

	internal class CMCut : ylands.ContextMenuEntry
	{
		private CMCut() : base("editor.contextMenu.cut")
		{
		}

		public override void Process()
		{
			g.Editor.Cut(g.Editor.CurrentSelection(), g.Editor.CurrentSelectionPivot());
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.ANY_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => "CTRL-X";
	}

	internal class CMDuplicate : ylands.ContextMenuEntry
	{
		private CMDuplicate() : base("editor.contextMenu.duplicate")
		{
		}

		public override void Process()
		{
			g.Editor.Duplicate(g.Editor.CurrentSelection(), g.Editor.CurrentSelectionPivot());
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.ANY_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => "CTRL-D";
	}

	internal class CMDelete : ylands.ContextMenuEntry
	{
		private CMDelete() : base("editor.contextMenu.delete")
		{
		}

		public override void Process()
		{
			g.Editor.DeleteSelectedObjects();
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.ANY_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => "Del";
	}

	// SET POSITION & ROTATION
	internal class CMStorePosition : ylands.ContextMenuEntry
	{
		private CMStorePosition() : base("editor.contextMenu.storePosition")
        {
		}

		public override void Process()
		{
			// Reads the world position of the pivot's transform. SINGLE_OBJECT_SELECTED keeps the
			// entry inactive unless exactly one object is selected.
			g.Editor.StorePosInClipboard(g.Editor.CurrentSelectionPivot().PivotTransform.position);
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.SINGLE_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => string.Empty;
	}

	internal class CMStoreRotation : ylands.ContextMenuEntry
	{
		private CMStoreRotation() : base("editor.contextMenu.storeRotation")
		{
		}

		public override void Process()
		{
			// Stores Euler angles in degrees, the form Unity's Transform.eulerAngles returns.
			g.Editor.StoreRotInClipboard(g.Editor.CurrentSelectionPivot().PivotTransform.eulerAngles);
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.SINGLE_OBJECT_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => string.Empty;
	}

	internal class CMSetStoredPosition : ylands.ContextMenuEntry
	{
		private CMSetStoredPosition() : base("editor.contextMenu.setstoredPosition")
		{
		}

		public override void Process()
		{
		    // Each MoveAtomic records the old position before the assignment below. Swapping these
		    // two steps would store the new position as both old and new values.
		    var historyAtomics = new System.Collections.Generic.List<HistoryAtomic>();

			foreach (IEditorObject eobj in g.Editor.CurrentSelection())
			{
                historyAtomics.Add(new MoveAtomic(eobj, eobj.EPosition, g.Editor.ClipboardPos));
				eobj.EPosition = g.Editor.ClipboardPos;
				// The position-changed event fires once per object, inside the loop.
				g.Editor.OnPositionChanged.Invoke(eobj);
			}

			// An empty selection adds no history point.
			if (historyAtomics.Count > 0)
			{
                // All moves from this one action go into a single history point.
                var historyPoint = new HistoryPoint("genesys.history.move", historyAtomics);
				g.Editor.AddHistoryPoint(historyPoint);
            }
		}

		/// <summary>
		/// Both bits are required, because ActivationsCondsMet needs every flag in the mask.
		/// </summary>
		protected override uint ActivationFlags => (uint)(EActivationFlags.POS_STORED_IN_CLIPBOARD | EActivationFlags.ANY_OBJECT_SELECTED);
		/// <summary>
		/// Hidden rather than shown disabled when its conditions fail.
		/// </summary>
		public override bool ShowDisabledWhenNonActive => false;
		public override string HotkeyName => string.Empty;
	}

	internal class CMSetStoredRotation : ylands.ContextMenuEntry
	{
		private CMSetStoredRotation() : base("editor.contextMenu.setStoredRotation")
		{
		}

		public override void Process()
		{
			var historyAtomics = new System.Collections.Generic.List<HistoryAtomic>();
			foreach (IEditorObject eobj in g.Editor.CurrentSelection())
			{
				// Same pattern as the position entry: capture the old orientation before
				// overwriting it.
				historyAtomics.Add(new RotateAtomic(eobj, eobj.EOrientation, g.Editor.ClipboardRot));
				eobj.EOrientation = g.Editor.ClipboardRot;
				// Rotation changes are reported through OnPositionChanged as well.
				g.Editor.OnPositionChanged.Invoke(eobj);
			}

			if (historyAtomics.Count > 0)
			{
				var historyPoint = new HistoryPoint("genesys.history.rotate", historyAtomics);
				g.Editor.AddHistoryPoint(historyPoint);
			}
		}

		protected override uint ActivationFlags => (uint)(EActivationFlags.ROT_STORED_IN_CLIPBOARD | EActivationFlags.ANY_OBJECT_SELECTED);
		public override bool ShowDisabledWhenNonActive => false;
        public override string HotkeyName => string.Empty;
    }

	internal class CMMakeGroup : ylands.ContextMenuEntry
	{
		private CMMakeGroup() : base("editor.contextMenu.makeGroup")
		{
		}

		public override void Process()
		{
			g.Editor.MakeGroupFromSelectedObjects();
		}

		/// <summary>
		/// Only active when several objects are selected.
		/// </summary>
		protected override uint ActivationFlags => (uint)EActivationFlags.MULTIPLE_OBJECTS_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => string.Empty;
	}

	internal class CMBreakGroup : ylands.ContextMenuEntry
	{
		private CMBreakGroup() : base("editor.contextMenu.breakGroup")
		{
		}

		public override void Process()
		{
			g.Editor.BreakSelectedGroups();
		}

		protected override uint ActivationFlags => (uint)EActivationFlags.AT_LEAST_ONE_GROUP_SELECTED;
		public override bool ShowDisabledWhenNonActive => true;
		public override string HotkeyName => string.Empty;
	}

	internal class CMEditGroup : ylands.ContextMenuEntry
	{
		private CMEditGroup() : base("editor.contextMenu.editGroup")
		{
		}

		public override void Process()
        {            
			// The flags require a single selected object and at least one group, so the pivot is
			// expected to be that group.
			g.Editor.StartEdittingGroup(g.Editor.CurrentSelectionPivot() as EditorGroupObject);
		}

		protected override uint ActivationFlags => (uint)(EActivationFlags.AT_LEAST_ONE_GROUP_SELECTED | EActivationFlags.SINGLE_OBJECT_SELECTED);
		public override bool ShowDisabledWhenNonActive => true;
		/// <summary>
		/// Read from the keyboard bindings each time the label is requested, so a rebound key shows
		/// its current binding.
		/// </summary>
		public override string HotkeyName => KeyboardBindings.Instance.Get(ActionTrigger.EDITOR_EDIT_ACTIVE_GROUP).DisplayString;

    }

}
