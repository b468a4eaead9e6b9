/*
 * Runs the server monitor's main panel: a dropdown of the servers in NetworkManager.Servers, a
 * status label with start, stop and restart buttons for the selected one, a console view of its
 * logs, and buttons that open the host-game, admin-tools, edit-server and delete views. Awake
 * wires every listener, and Start and OnEnable rebuild the dropdown and then look up the selected
 * server by the caption text. Selecting a server moves the state-change subscription to it and
 * hands it to HostGame and AdminTools. Other views are opened through PanelManager, so going back
 * from them re-enables this panel and refreshes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using quarero;
using quarero.ServerMonitor;
using UnityEngine;
using ylands;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace quarero.ServerMonitor
{
	using ylands.ServerMonitor;

	/// <summary>
	/// Main panel shown first by PanelManager; it holds the selected server and keeps the status
	/// label, buttons and console in step with that server's events.
	/// </summary>
	public class MainPage : GUI
	{
		// The start, stop, and restart buttons
		public Button StartButton;
		public Button RestartButton;
		public Button StopButton;

		// the host game button
		public Button HostGameButton;

		// the admin tools button
		public Button AdminToolsButton;

		// Buttons to bring up a canvas
		public Button SendCommandButton;
		public Button NewServerButton;
		public Button EditServerButton;
		public Button DeleteServerButton;

		// Command input text field
		public InputField CommandInputField;

		// Text that displays that server status
		public Text ServerStatusText;

		// The server dropdown to select the server
		public Dropdown ServerDropdown;

		// Delete server canvas
		public Canvas DeleteServerCanvas;
		public Button DeleteYesButton;
		public Button DeleteNoButton;
		public Text DeleteServerText;

		// Console view components
		public Transform ConsoleViewContent;
		public GameObject ConsoleViewTextPrefab;

		// The admin tools canvas
		public AdminTools AdminTools;

		// The host game canvas
		public HostGame HostGame;

		// Edit server canvas
		public EditServer EditServer;


		/// <summary>
		/// Setting this unsubscribes SetServerState from the previous server before subscribing it
		/// to the new one, so only the selected server's state changes reach the status label.
		/// </summary>
		[HideInInspector]
		public Server CurrentServer
		{
			get { return _currentServer; }
			private set
			{
				if (_currentServer != null)
				{
					_currentServer.OnServerStateChanged -= SetServerState;
				}
				_currentServer = value;
				_currentServer.OnServerStateChanged += SetServerState;
				// The host-game and admin-tools views always act on the same server as this panel,
				// because each selection is pushed to them here.
				HostGame.CurrentServer = _currentServer;
				AdminTools.CurrentServer = _currentServer;
			}
		}

		private Server _currentServer;

		/// <summary>
		/// Filled in by Awake from Application.dataPath, so it is empty until this panel has woken.
		/// </summary>
		public static string DEDICATED_SERVER_PATH;
		public static string ARGUMENTS = "-launcherToken -batchmode -nographics -muted -dedicatedserver";
		/// <summary>
		/// Resolves to Documents/Quarero/ServerMonitor/ and ends with a separator, so callers
		/// append plain names such as "Servers".
		/// </summary>
		public static string DataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) +
		                                      Path.DirectorySeparatorChar + "Quarero" + Path.DirectorySeparatorChar +
		                                      "ServerMonitor" + Path.DirectorySeparatorChar;

		public void Awake()
		{
			// Caps the monitor's frame rate at 30 frames per second.
			Application.targetFrameRate = 30;

			// Add all the button listeners
			StartButton.onClick.AddListener(StartButtonClicked);
			StopButton.onClick.AddListener(StopButtonClicked);
			RestartButton.onClick.AddListener(RestartButtonClicked);
			HostGameButton.onClick.AddListener(HostGameButtonClicked);
			SendCommandButton.onClick.AddListener(SendCommandButtonClicked);
			AdminToolsButton.onClick.AddListener(AdminToolsButtonClicked);
			NewServerButton.onClick.AddListener(NewServerButtonClicked);
			EditServerButton.onClick.AddListener(EditServerButtonClicked);
			DeleteServerButton.onClick.AddListener(DeleteServerButtonClicked);

			// Add the delete server button listeners
			DeleteYesButton.onClick.AddListener(DeleteYesButtonClicked);
			DeleteNoButton.onClick.AddListener(DeleteNoButtonClicked);

			// The new index passed by the dropdown is ignored by the one-argument overload; the
			// selection is read back from the caption text instead.
			ServerDropdown.onValueChanged.AddListener(QueryServerStatus);
			// Ending an edit of the command field sends the command, so pressing Enter submits
			// without the Send button; empty text is rejected inside SendCommandButtonClicked.
			CommandInputField.onEndEdit.AddListener(SendCommandButtonClicked);

			// Points at Quarero.exe in the parent folder of the application's data folder.
			DEDICATED_SERVER_PATH = Application.dataPath + "\\..\\Quarero.exe";

			// No panel is current yet at this point, so nothing is pushed onto PanelManager's back
			// stack and this panel becomes the bottom one.
			PanelManager.Instance.ShowPanel(this);

			// Set the resolution so that the entire screen is used
			StartCoroutine(SetResolution());
		}

		/// <summary>
		/// Leaves fullscreen, waits two end-of-frame points, then sets a 300 by 600 windowed
		/// resolution.
		/// </summary>
		private IEnumerator SetResolution()
		{
			Screen.fullScreen = false;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			Screen.SetResolution(300, 600, false);
		}

		public void Start()
		{
			RefreshGUI();
			// Registers this panel in NetworkManager's static field after the first refresh.
			NetworkManager.MainPage = this;
		}

		/// <summary>
		/// Runs whenever the panel is reactivated, for example when PanelManager.GoBack returns
		/// from the edit view, so renamed, added or deleted servers show up.
		/// </summary>
		public void OnEnable()
		{
			RefreshGUI();
		}

		public void RefreshGUI()
		{
			QueryServers();
			QueryServerStatus();
		}

		public void OnApplicationQuit()
		{
			// Every monitored server is stopped when the application quits, not only the selected
			// one.
			foreach (var server in NetworkManager.Servers)
			{
				server.StopServer();
			}
		}

		/// <summary>
		/// Queries the server monitor for all the servers that are set up and configures the GUI.
		/// </summary>
		private void QueryServers()
		{
			// Options are rebuilt in list order; RefreshShownValue then updates the caption text
			// that QueryServerStatus reads.
			ServerDropdown.options.Clear();
			foreach (var server in NetworkManager.Servers)
			{
				ServerDropdown.options.Add(new Dropdown.OptionData(server.Name));
			}
			ServerDropdown.RefreshShownValue();
		}

		/// <summary>
		/// Queries the server monitor for the status of the selected server and displays it on the GUI
		/// </summary>
		private void QueryServerStatus(int test)
		{
			QueryServerStatus();
		}

		private void QueryServerStatus()
		{
			// An empty caption, as when the server list is empty, counts as no selection: every
			// server button except edit is disabled and the console is emptied.
			if (ServerDropdown.captionText.text == string.Empty)
			{
				ServerStatusText.color = Color.gray;
				ServerStatusText.text = "NO SERVER SELECTED";
				StartButton.interactable = false;
				StopButton.interactable = false;
				RestartButton.interactable = false;
				DeleteServerButton.interactable = false;
				ClearConsoleContent();
			}
			else
			{
				DeleteServerButton.interactable = true;
				// The server is found by its displayed name, so the first server with that name is
				// the one selected.
				CurrentServer = NetworkManager.GetServerByName(ServerDropdown.captionText.text);
				// The status label is set right away from the server's current state rather than
				// waiting for the next state-change event.
				SetServerState(CurrentServer, CurrentServer.State);
				RefreshConsoleContent();
			}
		}

		private void ClearConsoleContent()
		{
			// Children are gathered into a list first so the content transform is not enumerated
			// while its children are being destroyed.
			var children = new List<GameObject>();
			foreach (Transform transform in ConsoleViewContent)
			{
				children.Add(transform.gameObject);
			}

			children.ForEach(child => Destroy(child));
		}

		private void RefreshConsoleContent()
		{
			// First clear the content

			ClearConsoleContent();

			// Now re-populate

			foreach (var message in CurrentServer.ServerLogs)
			{
				AddConsoleContentItem(message);
			}
		}

		private void AddConsoleContentItem(string message)
		{
			var consoleViewTextObject = Instantiate(ConsoleViewTextPrefab);
			var text = consoleViewTextObject.GetComponent<Text>();
			text.text = message;
			// Starting at 0 makes the loop run at least once; each pass resizes the item to its
			// preferred height at a fixed width of 250 until that height stops changing, e.g. 0,
			// then 48, then 48 again ends the loop.
			float preferredHeight = 0;
			while (preferredHeight != text.preferredHeight)
			{
				preferredHeight = text.preferredHeight;
				consoleViewTextObject.GetComponent<RectTransform>().sizeDelta = new Vector2(250, text.preferredHeight);
			}
			// Passing false keeps the item's local size and position when it is moved under the
			// console content.
			consoleViewTextObject.transform.SetParent(ConsoleViewContent, false);
		}

		private void SetServerState(Server server, Server.ServerState state)
		{
			// State events from servers that are not selected are ignored.
			if (server == CurrentServer)
			{
				// RUNNING allows stop and restart, STARTING allows stop only, STOPPED allows start
				// only, and STOPPING allows nothing; any other state leaves the controls as they
				// are.
				switch (state)
				{
					case Server.ServerState.RUNNING:
						ServerStatusText.color = Color.green;
						ServerStatusText.text = "RUNNING";
						StartButton.interactable = false;
						StopButton.interactable = true;
						RestartButton.interactable = true;
						break;
					case Server.ServerState.STARTING:
						ServerStatusText.color = Color.yellow;
						ServerStatusText.text = "STARTING...";
						StartButton.interactable = false;
						StopButton.interactable = true;
						RestartButton.interactable = false;
						break;
					case Server.ServerState.STOPPED:
						ServerStatusText.color = Color.red;
						ServerStatusText.text = "STOPPED";
						StartButton.interactable = true;
						StopButton.interactable = false;
						RestartButton.interactable = false;
						break;
					case Server.ServerState.STOPPING:
						ServerStatusText.color = Color.yellow;
						ServerStatusText.text = "STOPPING...";
						StartButton.interactable = false;
						StopButton.interactable = false;
						RestartButton.interactable = false;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Live log lines are appended only for the selected server; others still keep their logs
		/// for when they are selected.
		/// </summary>
		private void AddServerMessage(Server server, string message)
		{
			if (CurrentServer == server)
			{
				AddConsoleContentItem(message);
			}
		}

		#region Button On Click Methods

		private void StartButtonClicked()
		{
			// Subscribing before starting means lines logged while the server starts appear in the
			// console.
			CurrentServer.OnServerLogReceived += AddServerMessage;

			CurrentServer.StartServer();
		}

		private void RestartButtonClicked()
		{
			// When restarting a server, wait until the server has finished stopping
			// to start it again.

			CurrentServer.OnServerStateChanged += OnServerRestartStopped;
			StopButtonClicked();
		}

		/// <summary>
		/// Unsubscribes itself on STOPPED so a later ordinary stop does not trigger another start,
		/// then resubscribes the log handler that StopButtonClicked removed and starts the server.
		/// </summary>
		private void OnServerRestartStopped(Server server, Server.ServerState state)
		{
			if (state == Server.ServerState.STOPPED)
			{
				// First remove the restart method from the server, then start it
				server.OnServerStateChanged -= OnServerRestartStopped;
				server.OnServerLogReceived += AddServerMessage;

				server.StartServer();
			}
		}

		private void StopButtonClicked()
		{
			// Removing the log handler before stopping keeps the console from receiving lines
			// while the server shuts down.
			CurrentServer.OnServerLogReceived -= AddServerMessage;

			CurrentServer.StopServer();
		}

		private void NewServerButtonClicked()
		{
			// NewServer tells the edit view whether to create a server or change the one passed in
			// Server.
			EditServer.NewServer = true;
			PanelManager.Instance.ShowPanel(EditServer);
		}

		private void EditServerButtonClicked()
		{
			EditServer.NewServer = false;
			EditServer.Server = CurrentServer;
			PanelManager.Instance.ShowPanel(EditServer);
		}

		private void DeleteServerButtonClicked()
		{
			DeleteServerCanvas.gameObject.SetActive(true);
			// The name is taken from the server selected when the dialog opens.
			DeleteServerText.text = "Are you sure you want to delete server " + CurrentServer.Name + "?";
		}

		private void DeleteYesButtonClicked()
		{
			// The server is stopped and disconnected before it is removed from the shared list and
			// deleted, then the GUI is rebuilt without it.
			StopButtonClicked();
			DeleteServerCanvas.gameObject.SetActive(false);
			CurrentServer.ClearConnection();
			NetworkManager.Servers.Remove(CurrentServer);
			CurrentServer.Delete();
			RefreshGUI();
		}

		private void DeleteNoButtonClicked()
		{
			DeleteServerCanvas.gameObject.SetActive(false);
		}

		/// <summary>
		/// Adapter so the string-taking onEndEdit event can call the parameterless send.
		/// </summary>
		private void SendCommandButtonClicked(string x)
		{
			SendCommandButtonClicked();
		}

		private void SendCommandButtonClicked()
		{
			// Sends only to a selected, connected server and only when the field has text.
			if (CurrentServer != null && CurrentServer.IsConnected && CommandInputField.text != string.Empty)
			{
				// If the user doesn't type in the command, assume they want to say it
				var message = new ServerMonitorMessage();
				// Text without a leading slash becomes a say command whose text parameter is the
				// whole input.
				if (!CommandInputField.text.StartsWith("/"))
				{
					var command = message.AddCommand("say");
					command.AddParameter("text", CommandInputField.text);
				}
				else
				{
					// Have to remove the slash from the start of the command
					var commandWords = CommandInputField.text.Split(' ');
					var commandName = commandWords[0].Substring(1);
					var command = message.AddCommand(commandName);
					for (var i = 1; i < commandWords.Length; i++)
					{
						command.AddValue(commandWords[i]);
					}
				}

				CurrentServer.SendMessage(message);
				// The typed text is echoed into the server's own log and the field is cleared for
				// the next command.
				CurrentServer.AddServerLog(CommandInputField.text);
				CommandInputField.text = string.Empty;
			}
		}

		private void HostGameButtonClicked()
		{
			// Shown through PanelManager so this panel goes onto the back stack and can be
			// returned to.
			PanelManager.Instance.ShowPanel(HostGame);
		}

		private void AdminToolsButtonClicked()
		{
			PanelManager.Instance.ShowPanel(AdminTools);
		}

		#endregion
	}
}
