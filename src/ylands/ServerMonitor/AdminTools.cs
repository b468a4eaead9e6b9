/*
 * Drives an admin panel for one monitored server. The players dropdown lists connected players as
 * "Name (id)" captions. The promote, demote, kick and ban buttons each send a one-command
 * ServerMonitorMessage carrying the id taken from the selected caption. NetworkManager connect and
 * disconnect events keep the list current, filtered to CurrentServer. A set of admin entries is
 * seeded from admins.txt in the save root and updated on promote and demote, and it decides
 * whether Promote or Demote is enabled.
 */
namespace ylands.ServerMonitor
{
	using quarero.ServerMonitor;

	using System.Collections.Generic;
	using System.IO;
	using ylands.persistence;

	using quarero.ServerMonitor;
	using UnityEngine;
	using UnityEngine.UI;

	public class AdminTools : GUI
	{
		#region GUI Variables

		public Button OKButton;
		public Button BackButton;
		public Button PromoteButton;
		public Button DemoteButton;
		public Button KickButton;
		public Button BanButton;

		public Dropdown PlayersDropdown;

		public Text CurrentGameText;

		public InputField MaxPlayersInputField;
		public InputField ServerPasswordInputField;

		#endregion

		[HideInInspector] public Server CurrentServer;

		/// <summary>
		/// Takes the text between the last '(' and the last ')', so "Bob (1234)" yields "1234", and
		/// a name that itself contains brackets still resolves to the id. RefreshGUI disables every
		/// button that calls this while the caption is empty.
		/// </summary>
		private string GetCurrentUserSelrovelID()
		{
			string caption = this.PlayersDropdown.captionText.text;
			int startIndex = caption.LastIndexOf('(');
			int endIndex = caption.LastIndexOf(')');

			return caption.Substring(startIndex + 1, endIndex - startIndex - 1);
		}

		void Awake()
		{
			this.BackButton.onClick.AddListener(PanelManager.Instance.GoBack);

			this.OKButton.onClick.AddListener(this.SaveChanges);

			this.PromoteButton.onClick.AddListener(this.PromoteClicked);
			this.DemoteButton.onClick.AddListener(this.DemoteClicked);
			this.KickButton.onClick.AddListener(this.KickClicked);
			this.BanButton.onClick.AddListener(this.BanClicked);

			this.PlayersDropdown.onValueChanged.AddListener(this.PlayerChanged);

			NetworkManager.OnPlayerConnected += this.AddPlayer;
			NetworkManager.OnPlayerDisconnected += this.RemovePlayer;

			this._admins = new HashSet<string>();

			// A missing or unreadable admins.txt is swallowed, leaving the set empty.
			try
			{
				string[] lines = File.ReadAllLines(YSaveManager.RootSaveFolder + "/admins.txt");
				foreach (string id in lines)
				{
					this._admins.Add(id);

				}
			}
			catch
			{
			}
		}

		void OnDestroy()
		{
			NetworkManager.OnPlayerConnected -= this.AddPlayer;
			NetworkManager.OnPlayerDisconnected -= this.RemovePlayer;
		}

		private void PlayerChanged(int a)
		{
			this.RefreshGUI();
		}

		void BanClicked()
		{
			ServerMonitorMessage message = new ServerMonitorMessage();
			ServerMonitorMessage.Command command = message.AddCommand("ban");
			command.AddParameter("selrovelid", this.GetCurrentUserSelrovelID());

			this.CurrentServer.SendMessage(message);
		}

		void KickClicked()
		{
			ServerMonitorMessage message = new ServerMonitorMessage();
			ServerMonitorMessage.Command command = message.AddCommand("kick");
			command.AddParameter("selrovelid", this.GetCurrentUserSelrovelID());

			this.CurrentServer.SendMessage(message);
		}

		void DemoteClicked()
		{
			ServerMonitorMessage message = new ServerMonitorMessage();
			ServerMonitorMessage.Command command = message.AddCommand("demote");
			command.AddParameter("selrovelid", this.GetCurrentUserSelrovelID());

			this.CurrentServer.SendMessage(message);

			// RefreshGUI looks entries up by the full caption text, so the caption is removed here
			// and not the bare id.
			this._admins.Remove(this.PlayersDropdown.captionText.text);
			this.RefreshGUI();
		}

		void PromoteClicked()
		{
			ServerMonitorMessage message = new ServerMonitorMessage();
			ServerMonitorMessage.Command command = message.AddCommand("promote");
			command.AddParameter("selrovelid", this.GetCurrentUserSelrovelID());
			
			this.CurrentServer.SendMessage(message);

			this._admins.Add(this.PlayersDropdown.captionText.text);
			this.RefreshGUI();
		}

		void SaveChanges()
		{
			if (this.CurrentServer != null)
			{
				// Either difference sends both commands together. For example, changing only the
				// password still resends the current max-players value.
				if (this.CurrentServer.MaxPlayers != int.Parse(this.MaxPlayersInputField.text) ||
				    this.CurrentServer.ServerPassword != this.ServerPasswordInputField.text)
				{
					ServerMonitorMessage message = new ServerMonitorMessage();
					ServerMonitorMessage.Command maxPlayersCommand = message.AddCommand("maxplayers");
					maxPlayersCommand.AddValue(this.MaxPlayersInputField.text);
					ServerMonitorMessage.Command passwordCommand = message.AddCommand("password");
					passwordCommand.AddValue(this.ServerPasswordInputField.text);

					this.CurrentServer.SendMessage(message);

					// Updates the local copy so the next OnEnable fills the fields with the values
					// just sent.
					this.CurrentServer.MaxPlayers = int.Parse(this.MaxPlayersInputField.text);
					this.CurrentServer.ServerPassword = this.ServerPasswordInputField.text;
				}

				PanelManager.Instance.GoBack();
			}
		}

		/// <summary>
		/// The dropdown is rebuilt on every show because CurrentServer can change between shows.
		/// Clear runs even without a server, so players from an earlier server are not kept.
		/// </summary>
		public void OnEnable()
		{
			this.PlayersDropdown.options.Clear();

			if (this.CurrentServer != null)
			{
				foreach (Player p in this.CurrentServer.Players)
				{
					this.PlayersDropdown.options.Add(new Dropdown.OptionData(p.Name + " (" + p.SelrovelID + ")"));
				}

				this.CurrentGameText.text = this.CurrentServer.CurrentGameName == null
					? "N/A"
					: this.CurrentServer.CurrentGameName;
				this.MaxPlayersInputField.text = this.CurrentServer.MaxPlayers.ToString();
				this.ServerPasswordInputField.text = this.CurrentServer.ServerPassword;
			}

			this.RefreshGUI();
		}

		private void RefreshGUI()
		{
			this.PlayersDropdown.RefreshShownValue();

			// True when nothing is selected, which disables all four action buttons. Otherwise
			// kick and ban are enabled, and exactly one of promote or demote is enabled, depending
			// on whether the caption is in the admin set.
			bool interactable = this.PlayersDropdown.captionText.text == string.Empty;
			this.BanButton.interactable = !interactable;
			this.KickButton.interactable = !interactable;
			this.PromoteButton.interactable = !interactable;
			this.DemoteButton.interactable = !interactable;

			if (!interactable)
			{
				if (this._admins.Contains(this.PlayersDropdown.captionText.text))
				{
					this.DemoteButton.interactable = true;
					this.PromoteButton.interactable = false;
				}
				else
				{
					this.DemoteButton.interactable = false;
					this.PromoteButton.interactable = true;
				}
			}
		}

		/// <summary>
		/// Admin entries compared against the dropdown caption. They are seeded from file lines in
		/// Awake and changed by PromoteClicked and DemoteClicked.
		/// </summary>
		HashSet<string> _admins;

		public void AddPlayer(Server server, Player player)
		{
			// The static events fire for every server, so only those for the displayed server are
			// applied.
			if (this.CurrentServer == server)
			{
				this.PlayersDropdown.options.Add(new Dropdown.OptionData(player.Name + " (" + player.SelrovelID + ")"));
				this.RefreshGUI();
			}
		}

		public void RemovePlayer(Server server, Player player)
		{
			if (this.CurrentServer == server)
			{
				foreach (Dropdown.OptionData data in this.PlayersDropdown.options)
				{
					// Matches by rebuilding the same "Name (id)" caption used when adding. The
					// break after Remove leaves the foreach before the changed list is enumerated
					// again.
					if (data.text == player.Name + " (" + player.SelrovelID + ")")
					{
						this.PlayersDropdown.options.Remove(data);
						this.RefreshGUI();
						break;
					}
				}
			}
		}
	}
}
