/*
 * Creates or edits a monitored server entry from a name and two port fields. With NewServer set,
 * OK adds a new Server to NetworkManager.Servers if no server already has that name. Otherwise it
 * applies changes to the existing Server by rebuilding its network and persisting it. Characters
 * not allowed in file names are stripped from the name as it is typed.
 */
namespace ylands.ServerMonitor
{
	using quarero.ServerMonitor;

	using System;
	using System.IO;
	using quarero.ServerMonitor;
	using UnityEngine;
	using UnityEngine.UI;

	public class EditServer : GUI
	{
		[field: HideInInspector] public Server Server { get; set; }

		#region GUI Variables

		public Button OKButton;
		public Button BackButton;

		public Dropdown AdapterDropdown;

		public Text EditServerLabel;
		public InputField NameTextField;
		public InputField LocalPortTextField;
		public InputField RemotePortTextField;

		#endregion

		[HideInInspector] public bool NewServer;

		void Awake()
		{
			this.BackButton.onClick.AddListener(PanelManager.Instance.GoBack);
			this.OKButton.onClick.AddListener(this.OnOKButtonClicked);
			this.NameTextField.onValueChanged.AddListener(this.OnCharacterEntered);
		}

		void OnEnable()
		{
			if (this.NewServer)
			{
				this.EditServerLabel.text = "NEW SERVER";
			}
			else
			{
				// Edit mode reads from Server, so Server must be assigned before the panel is
				// enabled.
				this.EditServerLabel.text = "EDIT SERVER " + this.Server.Name;
				this.NameTextField.text = this.Server.Name;
				this.LocalPortTextField.text = this.Server.LocalPort.ToString();
				this.RemotePortTextField.text = this.Server.RemotePort.ToString();
			}
		}

		public void OnCharacterEntered(string value)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				value = value.Replace(c.ToString(), string.Empty);
				this.NameTextField.text = value;
			}
		}
		
		public void OnOKButtonClicked()
		{
			// Equal ports, such as both set to 7777, or a blank port return silently and leave the
			// panel open.
			if(this.LocalPortTextField.text == this.RemotePortTextField.text || 
				StringUtil.IsNullOrWhitespaces(this.LocalPortTextField.text) ||
			   StringUtil.IsNullOrWhitespaces(this.RemotePortTextField.text)
			  )
				return;
		
			if (this.NewServer)
			{
				if (NetworkManager.GetServerByName(this.NameTextField.text) == null)
				{
					Server newServer = new Server(
						this.NameTextField.text, 
						ushort.Parse(this.LocalPortTextField.text), 
						ushort.Parse(this.RemotePortTextField.text),
						string.Empty);
					
					if (!NetworkManager.Servers.Contains(newServer))
					{
						NetworkManager.Servers.Add(newServer);
						PanelManager.Instance.GoBack();
					}
				}
			}
			else
			{
				// Unchanged values just close the panel. A rename is applied only when the new
				// name is free. Keeping the name but changing a port also saves. A rename to a
				// taken name matches no branch, and the panel stays open.
				if (this.Server.Name == this.NameTextField.text
				    && this.Server.LocalPort == ushort.Parse(this.LocalPortTextField.text)
				    && this.Server.RemotePort == ushort.Parse(this.RemotePortTextField.text))
				{
					PanelManager.Instance.GoBack();
				}
				else if (this.Server.Name != this.NameTextField.text &&
				         NetworkManager.GetServerByName(this.NameTextField.text) == null)
				{
					this.SaveChanges();
					PanelManager.Instance.GoBack();
				}
				else if (this.Server.Name == this.NameTextField.text)
				{
					if (this.Server.LocalPort != ushort.Parse(this.LocalPortTextField.text) ||
					    this.Server.RemotePort != ushort.Parse(this.RemotePortTextField.text))
					{
						this.SaveChanges();
						PanelManager.Instance.GoBack();
					}
				}
			}
		}

		private void SaveChanges()
		{
			// Delete and OnServerEditDone run while the old name and ports are still set.
			// InitNetwork and Serialize run only after the new values are assigned.
			this.Server.Delete();
			this.Server.OnServerEditDone();

			this.Server.Name = this.NameTextField.text;
			this.Server.LocalPort = ushort.Parse(this.LocalPortTextField.text);
			this.Server.RemotePort = ushort.Parse(this.RemotePortTextField.text);
			
			this.Server.InitNetwork();
			this.Server.Serialize();
		}
	}
}
