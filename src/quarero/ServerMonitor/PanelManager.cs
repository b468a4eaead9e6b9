using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace quarero.ServerMonitor
{
	using ylands.ServerMonitor;

	/// <summary>
	/// This handles the switching between multiple GUI panels. It creates lists of previous panels
	/// so multiple layers of panels can be navigated forward and back.
	/// </summary>
	public class PanelManager
	{
		private Stack<GUI> _panelStack;
		private GUI _currentPanel;

		private static PanelManager _instance;

		private PanelManager()
		{
		}

		public static PanelManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new PanelManager();
					_instance._panelStack = new Stack<GUI>();
				}
				return _instance;
			}
		}

		public void ShowPanel(GUI panel)
		{
			if (panel == null)
			{
				Debug.LogError("Trying to show a null panel.");
				return;
			}

			if (_currentPanel != null)
			{
				_currentPanel.gameObject.SetActive(false);
				_panelStack.Push(_currentPanel);
			}

			_currentPanel = panel;
			_currentPanel.gameObject.SetActive(true);
		}

		/// <summary>
		/// Calling this with an empty stack throws, because Pop has nothing to return.
		/// </summary>
		public void GoBack()
		{
			_currentPanel.gameObject.SetActive(false);
			_currentPanel = _panelStack.Pop();
			_currentPanel.gameObject.SetActive(true);
		}
	}
}
