/*
 * Keeps the static list of monitored servers, loads it from JSON files in Awake, and from Start
 * polls each server's transport host for one event every half second. A connect event records the
 * connection and replies with the server's name; a data event decodes a string from the server's
 * buffer, parses it as JSON commands and routes each command to a handler. Handlers write a log
 * line and either update the Server or fire the static player and scenario callbacks. A receive
 * error either doubles the buffer size or, on a timeout, stops the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using ylands;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace quarero.ServerMonitor
{
	using ylands.ServerMonitor;

	/// <summary>
	/// This class handles all of the networking with the dedicated servers. It recieves messages from the servers and
	/// translates them into commands which are stored in each servers* queue
	/// </summary>
	public class NetworkManager : MonoBehaviour
	{
		/// <summary>
		/// Shared with MainPage, which builds its dropdown from this list in this order.
		/// </summary>
		public static List<Server> Servers = new List<Server>();

		public static MainPage MainPage;

		/// <summary>
		/// Default receive buffer size in bytes; the size is reset to this after every error-free
		/// receive.
		/// </summary>
		public const int INIT_BUFFER_SIZE = 256;

		/// <summary>
		/// Callbacks start as empty lambdas so they can be invoked with no subscribers.
		/// </summary>
		public static Action<Server, Player> OnPlayerConnected = (a, b) => { };
		public static Action<Server, Player> OnPlayerDisconnected = (a, b) => { };
		public static Action<Server> OnScenarioListReceived = (a) => { };

		/// <summary>
		/// Returns the first server whose name matches exactly, or null when none does.
		/// </summary>
		public static Server GetServerByName(string name)
		{
			foreach (var server in Servers)
			{
				if (server.Name == name)
				{
					return server;
				}
			}

			return null;
		}

		public void Deserialize()
		{
			try
			{
				// Each file in the Servers folder is read as JSON with Name, LocalPort and
				// RemotePort fields.
				var serverFilePaths = Directory.GetFiles(MainPage.DataFolderPath + "Servers");
				foreach (var filePath in serverFilePaths)
				{
					var text = File.ReadAllText(filePath);
					var json = JsonMapper.ToObject(text);
					// Ports are parsed as ushort, so a port outside 0 to 65535 or a non-number
					// throws.
					var server = new Server(json["Name"].ToString(), ushort.Parse(json["LocalPort"].ToString()),
						ushort.Parse(json["RemotePort"].ToString()), string.Empty);
					Servers.Add(server);
				}
			}
			catch (Exception)
			{
			}
		}

		private void Awake()
		{
			// Loading in Awake fills the list before Start begins polling and before
			// MainPage.Start reads it.
			Deserialize();
		}

		private void Start()
		{
			StartCoroutine(CommunicateCoro());
		}

		private static IEnumerator CommunicateCoro()
		{
			while (true)
			{
				foreach (var server in Servers)
				{
					int connId, channelId, receiveSize;
					byte error;
					// Reads at most one event per server per pass into that server's buffer.
					var receivedEvent = NetworkTransport.ReceiveFromHost(server.HostId, out connId, out channelId,
						server.MessageBuffer, server.MessageBufferSize, out receiveSize, out error);
					if (error != 0)
					{
						Debug.LogError("An error happened when receiving data: " + (NetworkError) error);

						// A message too long for the buffer doubles the size and replaces the
						// buffer, e.g. 256 becomes 512 bytes, so a later resend can fit.
						if ((NetworkError) error == NetworkError.MessageToLong)
						{
							Debug.LogError("Buffer size = " + server.MessageBufferSize + ", increasing to " +
							               (server.MessageBufferSize*2));
							server.MessageBufferSize *= 2;
							server.MessageBuffer = new byte[server.MessageBufferSize];
						}
						if ((NetworkError) error == NetworkError.Timeout)
						{
							// The client has timed out so client needs to be reset.
							server.StopServer();
						}
					}
					else
					{
						// Set to default buffer size if no error 
						server.MessageBufferSize = INIT_BUFFER_SIZE;

						switch (receivedEvent)
						{
							case NetworkEventType.ConnectEvent:
								Debug.Log("Dedicated server " + server.LocalPort + " is connecting. Sending a message back.");
								// The channel and connection ids are stored so later SendMessage
								// calls reach this server.
								server.ChannelId = channelId;
								server.ConnectionId = connId;
								server.IsConnected = true;

								var message = new ServerMonitorMessage();
								var serverNameCommand = message.AddCommand("servername");
								serverNameCommand.AddValue(server.Name);

								server.SendMessage(message);

								break;

							case NetworkEventType.DataEvent:
								try
								{
									// A failure to read or parse one message is logged and the
									// loop continues with the next server.
									var messageString = ReadSerializedString(server.MessageBuffer);
									Debug.Log("Monitor: Incoming message event received: " + messageString);
									ParseMessage(server, messageString);
								}
								catch (Exception e)
								{
									Debug.LogError("Could not handle message from server " + server.LocalPort + ": " + e);
								}
								// A fresh buffer is allocated after every data event so leftover
								// bytes of a longer message are not read again.
								server.MessageBuffer = new byte[server.MessageBufferSize];
								break;

							case NetworkEventType.DisconnectEvent:
								Debug.Log("Dedicated server " + server.LocalPort + " has disconnected.");
								server.ServerDisconnected();
								break;
						}
					}
				}

				// Polling runs forever at half-second intervals, so each server handles at most
				// two events per second.
				yield return new WaitForSeconds(.5f);
			}
		}

		/// <summary>
		/// Reads a single serialized string (header record followed by a string record)
		/// without instantiating any other types.
		/// </summary>
		private static string ReadSerializedString(byte[] buffer)
		{
			using (var reader = new BinaryReader(new MemoryStream(buffer)))
			{
				// Returns null unless the first byte and the byte after a 16-byte skip hold the
				// expected record markers; a 4-byte integer is then skipped and BinaryReader reads
				// a length-prefixed string.
				if (reader.ReadByte() != 0)
				{
					return null;
				}
				reader.ReadBytes(16);
				if (reader.ReadByte() != 6)
				{
					return null;
				}
				reader.ReadInt32();
				return reader.ReadString();
			}
		}

		private static void ParseMessage(Server server, string message)
		{
			// Now parse it into commands

			var messageJson = JsonMapper.ToObject(message);
			// Expects a Commands array whose items have Name and Parameters; parameter values are
			// arrays and handlers take their first element.
			var commands = messageJson["Commands"];
			for (var i = 0; i < commands.Count; i++)
			{
				var commandName = commands[i]["Name"];
				var commandParameters = commands[i]["Parameters"];

				// Command names not listed here are skipped without a log line.
				switch (commandName.ToString())
				{
					case "gameslist":
						var scenariosList = new List<string>();
						var savesList = new List<string>();
						foreach (var scenario in commandParameters["scenarios"])
						{
							scenariosList.Add(scenario.ToString());
						}
						foreach (var save in commandParameters["savedgames"])
						{
							savesList.Add(save.ToString());
						}

						ParseScenariosAndSaves(server, scenariosList, savesList);
						break;

					case "playerconnected":
						HandlePlayerConnected(server, commandParameters["name"][0].ToString(),
							commandParameters["selrovelid"][0].ToString());
						break;

					case "playerdisconnected":
						HandlePlayerDisconnected(server, commandParameters["name"][0].ToString(),
							commandParameters["selrovelid"][0].ToString());
						break;

					case "scenarioloaded":
						HandleScenarioLoaded(server, commandParameters["scenario"][0].ToString());
						break;

					case "maxplayers":
						HandleMaxPlayersChanged(server, int.Parse(commandParameters["values"][0].ToString()));
						break;

					case "passwordchanged":
						HandleServerPasswordChanged(server, commandParameters["values"][0].ToString());
						break;

					case "say":
						var speaker = string.Empty;
						// A say without a speaker key is logged as the bare text; otherwise it is
						// logged as "speaker: text".
						if (commandParameters.Keys.Contains("speaker"))
						{
							speaker = commandParameters["speaker"][0].ToString();
						}
						var text = commandParameters["text"][0].ToString();
						if (speaker == string.Empty)
						{
							server.AddServerLog(text);
						}
						else
						{
							server.AddServerLog(speaker + ": " + text);
						}

						break;
				}
			}
		}

		private static void ParseScenariosAndSaves(Server server, List<string> scenarios, List<string> saves)
		{
			server.ScenarioSavesDictionary.Clear();
			foreach (var scenario in scenarios)
			{
				// Each entry is split at its last dot: text before it is the name, so names may
				// contain dots, and text after it is parsed as a Guid.
				var seperatorIndex = scenario.LastIndexOf('.');
				var scenarioName = scenario.Substring(0, seperatorIndex);
				var scenarioGuid = new Guid(scenario.Substring(seperatorIndex + 1));
				var scenarioInfo = new Scenario {Guid = scenarioGuid, Name = scenarioName};
				// Add throws if the same scenario object is already present. The entries are cleared
				// first, so a repeated message replaces the previous list.
				server.ScenarioSavesDictionary.Add(scenarioInfo, new List<SavedGame>());
			}

			foreach (var save in saves)
			{
				var seperatorIndex = save.LastIndexOf('.');
				var saveName = save.Substring(0, seperatorIndex);
				var saveGuid = new Guid(save.Substring(seperatorIndex + 1));
				// A save is attached to the scenario with the same Guid; saves matching no
				// scenario are dropped.
				var scenario = server.ScenarioSavesDictionary.Keys.FirstOrDefault(x => x.Guid == saveGuid);
				if (scenario != null)
				{
					server.ScenarioSavesDictionary[scenario].Add(new SavedGame {Name = saveName, Scenario = scenario});
				}
			}

			// Fired once after both lists are rebuilt, so listeners see the full scenario-to-saves
			// map.
			OnScenarioListReceived(server);
		}

		private static void HandleMaxPlayersChanged(Server server, int maxPlayers)
		{
			server.AddServerLog("Max players changed to " + maxPlayers);
			// Every handler logs the change to the server first and then stores the new value on
			// the Server.
			server.MaxPlayers = maxPlayers;
		}

		private static void HandleScenarioLoaded(Server server, string scenarioName)
		{
			server.AddServerLog("Scenario changed to " + scenarioName + ".");
			server.CurrentGameName = scenarioName;
		}

		private static void HandleServerPasswordChanged(Server server, string password)
		{
			server.AddServerLog("Password changed to \"" + password + "\".");
			server.ServerPassword = password;
		}

		private static void HandlePlayerConnected(Server server, string playerName, string biid)
		{
			server.AddServerLog("Player " + playerName + " has connected.");
			// Player events only log and invoke the static callbacks; NetworkManager itself keeps
			// no player list.
			OnPlayerConnected(server, new Player(playerName, biid));
		}

		private static void HandlePlayerDisconnected(Server server, string playerName, string biid)
		{
			server.AddServerLog("Player " + playerName + " has disconnected.");
			OnPlayerDisconnected(server, new Player(playerName, biid));
		}
	}
}
