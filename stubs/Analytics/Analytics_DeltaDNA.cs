// Stand-in for the analytics service client (Analytics_DeltaDNA): each event sent is written,
// with its name and parameters, as one line of the local log file analytics.log in the
// persistent data folder; nothing is sent anywhere.
using System;
using System.IO;
using System.Reflection;
using System.Text;

public class Analytics_DeltaDNA
{
    static Analytics_DeltaDNA s_Current;

    public delegate void ProductCountsGetter(ref ProductCounts counts);

    public struct ProductCounts
    {
    }

    public struct ItemInfo
    {
        public int itemGuid;
        public string itemName;
        public int itemAssetId;
    }

    public struct PlayerInfo
    {
        public int playerGuid;
        public string playerName;
        public string playerSelrovelId;
    }

    public struct ActionInfo
    {
        public int actionId;
        public string actionName;
    }

    public struct EntityInfo
    {
        public int entityGuid;
        public string entityName;
        public int entityAssetId;
    }

    public class SettingsData
    {
        public Action<Analytics_DeltaDNA> OnSendGameEndedEventOverride;
    }

    readonly Func<int> m_TimeSinceFirstRun;
    readonly Func<bool> m_IsMultiplayer;
    readonly bool m_IsTrial;
    readonly string m_Version;
    string m_UserId;
    bool m_Started;

    public Analytics_DeltaDNA(Func<int> timeSinceFirstRun, ProductCountsGetter productCounts, Func<bool> isMultiplayer, bool isTrial, string version)
    {
        m_TimeSinceFirstRun = timeSinceFirstRun;
        m_IsMultiplayer = isMultiplayer;
        m_IsTrial = isTrial;
        m_Version = version;
        Settings = new SettingsData();
    }

    public SettingsData Settings { get; private set; }
    public bool Test { get; set; }

    /// <summary>Nothing is ever sent, so nothing is ever still sending.</summary>
    public bool IsSending { get { return false; } }

    public static string LogPath
    {
        get { return Path.Combine(UnityEngine.Application.persistentDataPath, "analytics.log"); }
    }

    public void Init(string userId, string version)
    {
        m_UserId = userId;
        m_Started = true;
        s_Current = this;
        Record("gameStarted", "userID=" + userId + " clientVersion=" + version + " trial=" + m_IsTrial + " test=" + Test);
    }

    public void Stop()
    {
        if (!m_Started)
            return;
        if (Settings.OnSendGameEndedEventOverride != null)
            Settings.OnSendGameEndedEventOverride(this);
        else
            Record("gameEnded", "timeSinceFirstRun=" + m_TimeSinceFirstRun());
        m_Started = false;
    }

    static void Record(string name, string parameters)
    {
        string line = DateTime.UtcNow.ToString("o") + " " + name + " " + parameters;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, line + Environment.NewLine);
        }
        catch (IOException e)
        {
            UnityEngine.Debug.LogWarning("analytics log not written: " + e.Message);
        }
    }

    /// <summary>An event: its public fields are its parameters, its class name is its name.</summary>
    public abstract class Event
    {
        public void Send()
        {
            if (s_Current == null || !s_Current.m_Started)
                return;
            StringBuilder parameters = new StringBuilder();
            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (parameters.Length > 0)
                    parameters.Append(' ');
                parameters.Append(field.Name).Append('=').Append(field.GetValue(this));
            }
            string name = GetType().Name;
            Record(char.ToLowerInvariant(name[3]) + name.Substring(4), parameters.ToString());
        }
    }

    public class EvtGameEnded : Event
    {
        public int timeSinceFirstRun;
        public int timeInScene;
        public int minFps;
        public int maxFps;
        public int avgFps;
        public string gfxConfig;

        public EvtGameEnded(int timeSinceFirstRun, int timeInScene, int minFps, int maxFps, int avgFps, string gfxConfig)
        {
            this.timeSinceFirstRun = timeSinceFirstRun;
            this.timeInScene = timeInScene;
            this.minFps = minFps;
            this.maxFps = maxFps;
            this.avgFps = avgFps;
            this.gfxConfig = gfxConfig;
        }
    }

    public class EvtTrialMenuSelection : Event
    {
        public string clientVersion;
        public int timeSinceFirstRun;
        public string selection;

        public EvtTrialMenuSelection(string clientVersion, int timeSinceFirstRun, string selection)
        {
            this.clientVersion = clientVersion;
            this.timeSinceFirstRun = timeSinceFirstRun;
            this.selection = selection;
        }
    }

        public class EvtYlandCreated : Event
        {
            public string ylandName;
            public string ylandSeed;
            public int ylandSize;
            public int ylandFractality;
            public int landCount;
            public int ylandHeight;
            public int biomeID;
            public int latitude;
            public int longitude;
            public string ylandGuid;
            public int initialTimeScale;
            public int initialHours;
            public bool simpleModeCreatorUsed;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtYlandDeleted : Event
        {
            public string ylandName;
            public string ylandSeed;
            public string ylandGuid;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtYlandModified : Event
        {
            public string ylandName;
            public string ylandSeed;
            public string ylandGuid;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtMissionStarted : Event
        {
            public string missionName;
            public bool isTutorial;
            public string sessionGuid;
            public string ylandGuid;
            public int timeSinceFirstRun;
            public bool asClient;
            public string clientVersion;
        }

        public class EvtMissionCompleted : Event
        {
            public string missionName;
            public bool isTutorial;
            public string sessionGuid;
            public int timeSinceFirstRun;
            public bool asClient;
            public string ylandGuid;
            public int timeInSession;
            public string clientVersion;
        }

        public class EvtClientJoined : Event
        {
            public string playerSelrovelId;
            public string sessionGuid;
            public int timeSinceFirstRun;
            public string ylandGuid;
            public string clientVersion;
        }

        public class EvtClientLeft : Event
        {
            public string playerSelrovelId;
            public string sessionGuid;
            public int timeSinceFirstRun;
            public int timeInSession;
            public string ylandGuid;
            public string clientVersion;
        }

        public class EvtCharacterCreated : Event
        {
            public string playerName;
            public string skinColor;
            public string hairColor;
            public int hairVariant;
            public int headVariant;
            public int bodyType;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtOptions : Event
        {
            public string option;
            public string action;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtCommandExecuted : Event
        {
            public string command;
            public bool valid;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtLoot : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public int itemAmount;
            public string itemAssetId;
            public string itemName;
            public string entityAssetId;
            public string entityName;
            public string clientVersion;
        }

        public class EvtAct : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string actionId;
            public string actionName;
            public string clientVersion;
        }

        public class EvtInteract : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string actionId;
            public string actionName;
            public string itemAssetId;
            public string itemName;
            public string targetName;
            public string targetAssetId;
            public string clientVersion;
        }

        public class EvtUseItem : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string itemAssetId;
            public string itemName;
            public string clientVersion;
        }

        public class EvtRangedDraw : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string weaponAssetId;
            public string weaponName;
            public string clientVersion;
        }

        public class EvtRangedRelease : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string weaponAssetId;
            public string weaponName;
            public string clientVersion;
        }

        public class EvtMeleeTerrainSmash : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string weaponAssetId;
            public string weaponName;
            public string clientVersion;
        }

        public class EvtMeleeAttack : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string targetAssetId;
            public string targetName;
            public string weaponAssetId;
            public string weaponName;
            public string clientVersion;
        }

        public class EvtSetHotbar : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string contentType;
            public string animalName_opt;
            public string animalAssetId_opt;
            public string entityName_opt;
            public string entityAssetId_opt;
            public string visualId_opt;
            public string itemAssetId_opt;
            public string itemName_opt;
            public string clientVersion;
        }

        public class EvtBreakDownItem : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string itemAssetId;
            public string itemName;
            public string clientVersion;
        }

        public class EvtExtractItem : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string itemAssetId;
            public string itemName;
            public string clientVersion;
        }

        public class EvtCraftInstant : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string recipeAssetId;
            public string recipeName;
            public string clientVersion;
        }

        public class EvtCraftWorkstation : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string recipeAssetId;
            public string recipeName;
            public string workstationId;
            public string workstationName;
            public string clientVersion;
        }

        public class EvtUnequip : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string equipSlot;
            public string itemName;
            public string itemAssetId;
            public string clientVersion;
        }

        public class EvtEquip : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string equipSlot;
            public string itemName;
            public string itemAssetId;
            public string clientVersion;
        }

        public class EvtTakeBack : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string clientVersion;
        }

        public class EvtPlaceBlueprint : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public bool isInGrid;
            public int buildingBlockCount;
            public string clientVersion;
        }

        public class EvtPlaceItem : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public bool isFromCreator;
            public bool isInGrid;
            public string itemAssetId;
            public string itemName;
            public string clientVersion;
        }

        public class EvtDropItem : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string itemAssetId;
            public string itemName;
            public string clientVersion;
        }

        public class EvtPlaceAnimal : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string animalAssetId;
            public string animalName;
            public string clientVersion;
        }

        public class EvtPlaceObject : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string entityName;
            public object linkId;
            public string spawnChainAssetId;
            public int visualIndex;
            public string clientVersion;
        }

        public class EvtTerraformAction : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string contextMaterial;
            public int radius;
            public string shape;
            public string actionType;
            public string clientVersion;
        }

        public class EvtPlayerInZone : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string zoneName;
            public string clientVersion;
        }

        public class EvtAnimalDeath : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string entityName;
            public string entityAssetId;
            public string killerName_opt;
            public string weaponAssetId_opt;
            public string weaponName_opt;
            public string clientVersion;
        }

        public class EvtEntityDeath : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string entityName;
            public string entityAssetId;
            public string killerName_opt;
            public string weaponAssetId_opt;
            public string weaponName_opt;
            public string clientVersion;
        }

        public class EvtPlayerDeath : Event
        {
            public bool isMultiplayer;
            public int timeSinceFirstRun;
            public string entityName;
            public string entityAssetId;
            public string killerName;
            public string deathCause;
            public string weaponName_opt;
            public string weaponAssetId_opt;
            public string clientVersion;
        }
}
