/*
 * Records the last game played or scenario edited as a text value "Type;Guid" and turns it back
 * into loaded save data. GetLastPlayedGameData resolves the stored guid among save games or
 * scenarios and, when that fails, falls back to the most recently modified save that lists the
 * local player among its present avatars. RecentPlayData holds either YlandSaveData or
 * ScenarioSaveData in its untyped Data field, and its accessors branch on that type.
 */
using System;
using System.Linq;
using ylands.persistence;

public enum RecentPlayType {
	Invalid,
	Play,
	EditScenario
}

namespace ylands {
public class CvarLastPlayedGame : CvarBase<string, CvarLastPlayedGame> {
	static CvarLastPlayedGame() {
		// save game, or scenario?
		CvarBase<string, CvarLastPlayedGame>.Setup(
			"lastPlayedGame",
			string.Empty,
			false);
	}
	
	public static void Set(RecentPlayType type, Guid guid) {
		// The enum is written by name, so Play with a guid gives "Play;<guid>".
		Variable.ValueAsObject = string.Format("{0};{1}", type, guid);
	}

	/// <summary>
	/// Reads back what Set stored; false when nothing valid is stored.
	/// </summary>
	public static bool Get(out RecentPlayType type, out Guid guid) {
		guid = Guid.Empty;
		type = default(RecentPlayType);
		// The empty default splits into one part, so Get returns false until Set has run.
		string[] parts = Value.Split(';');
		return parts.Length == 2
			&& Enum.TryParse(parts[0], out type)
			&& Guid.TryParse(parts[1], out guid);
	}
}

public struct RecentPlayData {
	public RecentPlayType Type;
	public object Data;
	
	public bool IsValid {
		get {
			return Data != null;
		}
	}
	
	public YlandSettings GetYlandSettings() {
		// Scenario data only gives settings when its world holds an exact yland; otherwise the
		// result is null.
		if (IsSavedGame) {
			return ((YlandSaveData)Data).LoadSettings();
		}
		
		var scenarioSaveData = Data as ScenarioSaveData;
		var scenarioWorld = scenarioSaveData.LoadScenarioWorld();
		
		if (scenarioWorld.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND) {
			return scenarioWorld.ExactYland.LoadSettings();
		}
		
		return null;
	}
	
	public MinimalWorldInfo GetMinimalWorldInfo() {
		var saveData = Data as YlandSaveData;
		if (saveData != null) {
			return saveData.LoadMinimalWorldInfo();
		}
		return null;
	}
	
	public ScenarioSettings GetScenarioSettings() {
		var saveData = Data as ScenarioSaveData;
		if (saveData != null) {
			return saveData.LoadScenarioSettings();
		}
		return null;
	}
	
	public string Name {
		get {
			if (Data is YlandSaveData) {
				return ((YlandSaveData)Data).LoadSettings().mName;
			}
			if (Data is ScenarioSaveData) {
				return ((ScenarioSaveData)Data).LoadScenarioSettings().Name;
			}
			return string.Empty;
		}
	}
	
	public bool IsSavedGame {
		get {
			return (Data is YlandSaveData);
		}
	}
	
	public bool IsScenario {
		get {
			// Also true when Data is null.
			return !IsSavedGame;
		}
	}
	
	public static RecentPlayData GetLastPlayedGameData() {
		Guid guid;
		RecentPlayData result = new RecentPlayData();
		if (CvarLastPlayedGame.Get(out result.Type, out guid)) {
			if (result.Type == RecentPlayType.Play) {
				// Only Play searches save games; every other type, Invalid included, searches
				// scenarios.
				var settings = YSaveManager.Instance.AllSaveGames.FirstOrDefault(x => x.mGuid == guid);
				result.Data = settings != null ? YSaveManager.Instance.GetSaveData(settings) : null;
			} else {
				var settings = YSaveManager.Instance.AllScenarioSettings.FirstOrDefault(x => x.Guid == guid);
				result.Data = settings != null ? YSaveManager.Instance.GetScenarioSaveData(settings) : null;
			}
		}
		
		// Also reached when the stored guid matches no current save or scenario.
		if (result.Data == null) {
			// fallback to last played save-game
			
			var allHasPlayedSaves = YSaveManager.Instance.AllSaveGames;
			// Negated ticks sort the newest save first.
			allHasPlayedSaves.SortBy(x => -x.mModifiedDateTime.Ticks);
			
			for (int i = 0; i < allHasPlayedSaves.Count; i++) {
				var save = allHasPlayedSaves[i];
				var saveData = (g.Saves.GetSaveData(save));
				var saveWorldInfo = saveData.LoadMinimalWorldInfo();
				string myId = Credentials.Id;
				// If no save lists the local id, Data stays null and the result is invalid.
				bool iWasPlayingThere = ArrayUtility.Find(saveWorldInfo.PresentAvatars, x => x.SelrovelId == myId, null) != null;
				
				if (iWasPlayingThere) {
					result.Type = RecentPlayType.Play;
					result.Data = saveData;
					break;
				}
			}
		}
		
		return result;
	}
}
}
