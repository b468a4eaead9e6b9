using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's client of the DeltaDNA analytics service. Events are queued when sent and posted
/// in batches, as JSON, to the collect service that the "AnalyticsCollectUrl" setting names (its
/// "test" or "live" path, per Test); with no address set the batches are dropped. Every event
/// carries the user id given to Init and the session; its parameters are whether the user plays
/// the trial and the event's public fields (empty ones left out).
/// </summary>
public class Analytics_DeltaDNA
{
	public struct ProductCounts
	{
	}

	public delegate void ProductCountsProvider(ref ProductCounts counts);

	public class AnalyticsSettings
	{
		/// <summary>
		/// Sends the game-ended event at Stop instead of the plain one.
		/// </summary>
		public Action<Analytics_DeltaDNA> OnSendGameEndedEventOverride;
	}

	public abstract class Event
	{
		readonly string _name;

		protected Event(string name)
		{
			_name = name;
		}

		public void Send()
		{
			if (_current != null)
			{
				_current.Enqueue(_name, this);
			}
		}
	}

	const int kBatchSize = 32;

	static Analytics_DeltaDNA _current;

	public readonly AnalyticsSettings Settings = new AnalyticsSettings();
	public bool Test;

	readonly bool _isTrial;
	readonly List<Dictionary<string, object>> _queue = new List<Dictionary<string, object>>();
	readonly string _sessionId = Guid.NewGuid().ToString();
	string _userId;
	int _sending;

	public Analytics_DeltaDNA(Func<int> timeSinceFirstRun, ProductCountsProvider productCounts, Func<bool> isMultiplayer, bool isTrial, string clientVersion)
	{
		_isTrial = isTrial;
	}

	/// <summary>
	/// True while a batch is on its way to the service.
	/// </summary>
	public bool IsSending
	{
		get { return Thread.VolatileRead(ref _sending) != 0; }
	}

	public void Init(string userId, string clientVersion)
	{
		_userId = userId;
		_current = this;
	}

	/// <summary>
	/// Sends the game-ended event (Settings' override) and posts everything still queued; no event
	/// is taken after it.
	/// </summary>
	public void Stop()
	{
		if (_current != this)
		{
			return;
		}
		if (Settings.OnSendGameEndedEventOverride != null)
		{
			Settings.OnSendGameEndedEventOverride(this);
		}
		Flush();
		_current = null;
	}

	void Enqueue(string name, Event evt)
	{
		var parameters = new Dictionary<string, object> { { "userTrial", _isTrial } };
		foreach (FieldInfo field in evt.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object value = field.GetValue(evt);
			if (value != null)
			{
				parameters[field.Name] = value;
			}
		}
		var record = new Dictionary<string, object>
		{
			{ "eventName", name },
			{ "userID", _userId },
			{ "sessionID", _sessionId },
			{ "eventTimestamp", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") },
			{ "eventParams", parameters },
		};
		lock (_queue)
		{
			_queue.Add(record);
			if (_queue.Count < kBatchSize)
			{
				return;
			}
		}
		Flush();
	}

	void Flush()
	{
		List<Dictionary<string, object>> batch;
		lock (_queue)
		{
			if (_queue.Count == 0)
			{
				return;
			}
			batch = new List<Dictionary<string, object>>(_queue);
			_queue.Clear();
		}
		string url = GameConfig.GetString("AnalyticsCollectUrl", string.Empty);
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		string body = JsonMapper.ToJson(new Dictionary<string, object> { { "eventList", batch } });
		string target = url.TrimEnd('/') + (Test ? "/test/bulk" : "/live/bulk");
		Interlocked.Increment(ref _sending);
		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				using (var client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/json";
					client.UploadData(target, Encoding.UTF8.GetBytes(body));
				}
			}
			catch (Exception error)
			{
				Debug.LogWarning("Analytics batch not sent: " + error.Message);
			}
			finally
			{
				Interlocked.Decrement(ref _sending);
			}
		});
	}

	public struct ActionInfo
	{
		public int actionId;
		public string actionName;
	}

	public struct EntityInfo
	{
		public int entityAssetId;
		public int entityGuid;
		public string entityName;
	}

	public struct ItemInfo
	{
		public int itemAssetId;
		public int itemGuid;
		public string itemName;
	}

	public struct PlayerInfo
	{
		public int playerGuid;
		public string playerName;
		public string playerSelrovelId;
	}

	public sealed class EvtAct : Event
	{
		public string actionId;
		public string actionName;
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;

		public EvtAct() : base("act") { }
	}

	public sealed class EvtAnimalDeath : Event
	{
		public string clientVersion;
		public string entityAssetId;
		public string entityName;
		public bool isMultiplayer;
		public string killerName_opt;
		public int timeSinceFirstRun;
		public string weaponAssetId_opt;
		public string weaponName_opt;

		public EvtAnimalDeath() : base("animal_death") { }
	}

	public sealed class EvtBreakDownItem : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtBreakDownItem() : base("break_down_item") { }
	}

	public sealed class EvtCharacterCreated : Event
	{
		public int bodyType;
		public string clientVersion;
		public string hairColor;
		public int hairVariant;
		public int headVariant;
		public string playerName;
		public string skinColor;
		public int timeSinceFirstRun;

		public EvtCharacterCreated() : base("character_created") { }
	}

	public sealed class EvtClientJoined : Event
	{
		public string clientVersion;
		public string playerSelrovelId;
		public string sessionGuid;
		public int timeSinceFirstRun;
		public string ylandGuid;

		public EvtClientJoined() : base("client_joined") { }
	}

	public sealed class EvtClientLeft : Event
	{
		public string clientVersion;
		public string playerSelrovelId;
		public string sessionGuid;
		public int timeInSession;
		public int timeSinceFirstRun;
		public string ylandGuid;

		public EvtClientLeft() : base("client_left") { }
	}

	public sealed class EvtCommandExecuted : Event
	{
		public string clientVersion;
		public string command;
		public int timeSinceFirstRun;
		public bool valid;

		public EvtCommandExecuted() : base("command_executed") { }
	}

	public sealed class EvtCraftInstant : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string recipeAssetId;
		public string recipeName;
		public int timeSinceFirstRun;

		public EvtCraftInstant() : base("craft_instant") { }
	}

	public sealed class EvtCraftWorkstation : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string recipeAssetId;
		public string recipeName;
		public int timeSinceFirstRun;
		public string workstationId;
		public string workstationName;

		public EvtCraftWorkstation() : base("craft_workstation") { }
	}

	public sealed class EvtDropItem : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtDropItem() : base("drop_item") { }
	}

	public sealed class EvtEntityDeath : Event
	{
		public string clientVersion;
		public string entityAssetId;
		public string entityName;
		public bool isMultiplayer;
		public string killerName_opt;
		public int timeSinceFirstRun;
		public string weaponAssetId_opt;
		public string weaponName_opt;

		public EvtEntityDeath() : base("entity_death") { }
	}

	public sealed class EvtEquip : Event
	{
		public string clientVersion;
		public string equipSlot;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtEquip() : base("equip") { }
	}

	public sealed class EvtExtractItem : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtExtractItem() : base("extract_item") { }
	}

	public sealed class EvtGameEnded : Event
	{
		public int timeSinceFirstRun;
		public int timeInScene;
		public int minFps;
		public int maxFps;
		public int avgFps;
		public string gfxConfig;

		public EvtGameEnded(int timeSinceFirstRun, int timeInScene, int minFps, int maxFps, int avgFps, string gfxConfig) : base("game_ended")
		{
			this.timeSinceFirstRun = timeSinceFirstRun;
			this.timeInScene = timeInScene;
			this.minFps = minFps;
			this.maxFps = maxFps;
			this.avgFps = avgFps;
			this.gfxConfig = gfxConfig;
		}
	}

	public sealed class EvtInteract : Event
	{
		public string actionId;
		public string actionName;
		public string clientVersion;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public string targetAssetId;
		public string targetName;
		public int timeSinceFirstRun;

		public EvtInteract() : base("interact") { }
	}

	public sealed class EvtLoot : Event
	{
		public string clientVersion;
		public string entityAssetId;
		public string entityName;
		public bool isMultiplayer;
		public int itemAmount;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtLoot() : base("loot") { }
	}

	public sealed class EvtMeleeAttack : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string targetAssetId;
		public string targetName;
		public int timeSinceFirstRun;
		public string weaponAssetId;
		public string weaponName;

		public EvtMeleeAttack() : base("melee_attack") { }
	}

	public sealed class EvtMeleeTerrainSmash : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;
		public string weaponAssetId;
		public string weaponName;

		public EvtMeleeTerrainSmash() : base("melee_terrain_smash") { }
	}

	public sealed class EvtMissionCompleted : Event
	{
		public bool asClient;
		public string clientVersion;
		public bool isTutorial;
		public string missionName;
		public string sessionGuid;
		public int timeInSession;
		public int timeSinceFirstRun;
		public string ylandGuid;

		public EvtMissionCompleted() : base("mission_completed") { }
	}

	public sealed class EvtMissionStarted : Event
	{
		public bool asClient;
		public string clientVersion;
		public bool isTutorial;
		public string missionName;
		public string sessionGuid;
		public int timeSinceFirstRun;
		public string ylandGuid;

		public EvtMissionStarted() : base("mission_started") { }
	}

	public sealed class EvtOptions : Event
	{
		public string action;
		public string clientVersion;
		public string option;
		public int timeSinceFirstRun;

		public EvtOptions() : base("options") { }
	}

	public sealed class EvtPlaceAnimal : Event
	{
		public string animalAssetId;
		public string animalName;
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;

		public EvtPlaceAnimal() : base("place_animal") { }
	}

	public sealed class EvtPlaceBlueprint : Event
	{
		public int buildingBlockCount;
		public string clientVersion;
		public bool isInGrid;
		public bool isMultiplayer;
		public int timeSinceFirstRun;

		public EvtPlaceBlueprint() : base("place_blueprint") { }
	}

	public sealed class EvtPlaceItem : Event
	{
		public string clientVersion;
		public bool isFromCreator;
		public bool isInGrid;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtPlaceItem() : base("place_item") { }
	}

	public sealed class EvtPlaceObject : Event
	{
		public string clientVersion;
		public string entityName;
		public bool isMultiplayer;
		public string linkId;
		public string spawnChainAssetId;
		public int timeSinceFirstRun;
		public int visualIndex;

		public EvtPlaceObject() : base("place_object") { }
	}

	public sealed class EvtPlayerDeath : Event
	{
		public string clientVersion;
		public string deathCause;
		public string entityAssetId;
		public string entityName;
		public bool isMultiplayer;
		public string killerName;
		public int timeSinceFirstRun;
		public string weaponAssetId_opt;
		public string weaponName_opt;

		public EvtPlayerDeath() : base("player_death") { }
	}

	public sealed class EvtPlayerInZone : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;
		public string zoneName;

		public EvtPlayerInZone() : base("player_in_zone") { }
	}

	public sealed class EvtRangedDraw : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;
		public string weaponAssetId;
		public string weaponName;

		public EvtRangedDraw() : base("ranged_draw") { }
	}

	public sealed class EvtRangedRelease : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;
		public string weaponAssetId;
		public string weaponName;

		public EvtRangedRelease() : base("ranged_release") { }
	}

	public sealed class EvtSetHotbar : Event
	{
		public string animalAssetId_opt;
		public string animalName_opt;
		public string clientVersion;
		public string contentType;
		public string entityAssetId_opt;
		public string entityName_opt;
		public bool isMultiplayer;
		public string itemAssetId_opt;
		public string itemName_opt;
		public int timeSinceFirstRun;
		public string visualId_opt;

		public EvtSetHotbar() : base("set_hotbar") { }
	}

	public sealed class EvtTakeBack : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public int timeSinceFirstRun;

		public EvtTakeBack() : base("take_back") { }
	}

	public sealed class EvtTerraformAction : Event
	{
		public string actionType;
		public string clientVersion;
		public string contextMaterial;
		public bool isMultiplayer;
		public int radius;
		public string shape;
		public int timeSinceFirstRun;

		public EvtTerraformAction() : base("terraform_action") { }
	}

	public sealed class EvtTrialMenuSelection : Event
	{
		public string clientVersion;
		public int timeSinceFirstRun;
		public string selection;

		public EvtTrialMenuSelection(string clientVersion, int timeSinceFirstRun, string selection) : base("trial_menu_selection")
		{
			this.clientVersion = clientVersion;
			this.timeSinceFirstRun = timeSinceFirstRun;
			this.selection = selection;
		}
	}

	public sealed class EvtUnequip : Event
	{
		public string clientVersion;
		public string equipSlot;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtUnequip() : base("unequip") { }
	}

	public sealed class EvtUseItem : Event
	{
		public string clientVersion;
		public bool isMultiplayer;
		public string itemAssetId;
		public string itemName;
		public int timeSinceFirstRun;

		public EvtUseItem() : base("use_item") { }
	}

	public sealed class EvtYlandCreated : Event
	{
		public int biomeID;
		public string clientVersion;
		public int initialHours;
		public int initialTimeScale;
		public int landCount;
		public int latitude;
		public int longitude;
		public bool simpleModeCreatorUsed;
		public int timeSinceFirstRun;
		public int ylandFractality;
		public string ylandGuid;
		public int ylandHeight;
		public string ylandName;
		public string ylandSeed;
		public int ylandSize;

		public EvtYlandCreated() : base("yland_created") { }
	}

	public sealed class EvtYlandDeleted : Event
	{
		public string clientVersion;
		public int timeSinceFirstRun;
		public string ylandGuid;
		public string ylandName;
		public string ylandSeed;

		public EvtYlandDeleted() : base("yland_deleted") { }
	}

	public sealed class EvtYlandModified : Event
	{
		public string clientVersion;
		public int timeSinceFirstRun;
		public string ylandGuid;
		public string ylandName;
		public string ylandSeed;

		public EvtYlandModified() : base("yland_modified") { }
	}
}
