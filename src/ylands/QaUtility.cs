/*
 * Keeps numbered copies of save files for QA in a QaSessionSaves folder under the root save
 * folder. The first game start in the process deletes and recreates that folder; every game start,
 * quicksave and game end then copies the save file from disk, or serializes the data when no file
 * exists, under a name built from the game counter, quicksave counter and world name. Every
 * failure is logged and swallowed.
 */
using System;
using System.IO;
using UnityEngine;
using ylands.persistence;

namespace ylands {
public static class QaUtility {

	private static int _gameOrder;
	private static string _rootQaSaveDir;
	private static int _qsOrder;
	private static bool _versionSaves = false;
	
	
	static QaUtility() {
		_gameOrder = 0;
		_rootQaSaveDir = YSaveManager.RootSaveFolder + Path.DirectorySeparatorChar + "QaSessionSaves" + Path.DirectorySeparatorChar;
	
		// always version saves
		_versionSaves = true;
		if (GameConfig.GetBool("VersionSaves", false)) {
			_versionSaves = true;
		}
	}
	
	public static void GameStart(YlandSaveData data) {
		if (!_versionSaves) return;
	
		// Only the first game started since launch wipes the folder, so later games keep earlier
		// copies.
		if (_gameOrder == 0) {
			try {
				if (Directory.Exists(_rootQaSaveDir)) {
					Directory.Delete(_rootQaSaveDir, true);
				}
				Directory.CreateDirectory(_rootQaSaveDir);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
	
		try {
			_gameOrder++;
			_qsOrder = 0;
		
			YlandSettings settings = data.LoadSettings();
			var dinfo = YSaveManager.Instance.GetLocationOnDisk(settings);
	
			string source = dinfo != null? dinfo.SavePath : null;
			// For example, the first game of a world named Foo gives g1_beg_Foo.
			string destination = string.Format("{0}g{1}_beg_{2}", _rootQaSaveDir, _gameOrder, settings.mName);
		
			CloneOrCreateBackup(source, destination, data);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
	
	public static void QuickSave(YlandSaveData data) {
		if (!_versionSaves) return;
	
		try {
			_qsOrder++;
		
			YlandSettings settings = data.LoadSettings();
			var dinfo = YSaveManager.Instance.GetLocationOnDisk(settings);
	
			string source = dinfo != null? dinfo.SavePath : null;
			// Placeholder 3 is the quicksave counter: the second quicksave of game 1 gives
			// g1_qs2_Foo.
			string destination = string.Format("{0}g{1}_qs{3}_{2}", _rootQaSaveDir, _gameOrder, settings.mName,_qsOrder);
		
			CloneOrCreateBackup(source, destination, data);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
	
	public static void GameEnd(YlandSaveData data) {
		if (!_versionSaves) return;
	
		try {
			YlandSettings settings = data.LoadSettings();
			var dinfo = YSaveManager.Instance.GetLocationOnDisk(settings);
	
			string source = dinfo != null? dinfo.SavePath : null;
			// Reuses the current game counter, so the end copy pairs with its g*_beg_ file.
			string destination = string.Format("{0}g{1}_end_{2}", _rootQaSaveDir, _gameOrder, settings.mName);
		
			CloneOrCreateBackup(source, destination, data);
		} catch (Exception e) {
			Debug.LogException(e);
		}
	}
	
	private static void CloneOrCreateBackup(String source, String destination, YlandSaveData data) {
		if (source != null && File.Exists(source)) {
			File.Copy(source, destination);
		} else {
			// no save-location on disk, we have to manually do a serialization
			File.WriteAllBytes(destination, data.ToBytes());
		}
	}
}}
