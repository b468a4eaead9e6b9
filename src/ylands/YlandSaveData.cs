/*
 * Holds a save as named byte segments, adding scenario and screenshot segments to those of
 * CommonSaveData. The scenario is kept both as bytes and as a lazily parsed ScenarioSaveData, and
 * storing with reset drops the parsed copy so LoadScenario reparses the bytes. ToBytes writes the
 * format and object versions into the header. FromImage reads them back, rejects versions above
 * FormatVersion and maps older layouts, and Clone is a byte round trip.
 */
using System;
using UnityEngine;

using ylands.persistence;


namespace ylands
{
	/** Ylands savefile object */
	public class YlandSaveData : CommonSaveData
	{
		public YlandSaveData() : base (YlandSaveData.FormatVersion)
		{
			RegisterSegment(_scenarioOriginData = new ByteArraySegment("scenario"));
			RegisterSegment(_screenshotData = new ByteArraySegment("screenshot"));
			// Starts with the bytes of an empty scenario and no parsed instance.
			StoreScenario(new ScenarioSaveData(), reset: true);
		}

		public void SerializeGameState(GameState state, ObjectWriteContext context)
		{
			SerializeWorldAndSettings(state.World, context, false);
			SaveVersion = FormatVersion;
			YObjectVersion = 45;
		}

		public void StoreScenario(ScenarioSaveData scenario, bool reset = true)
		{
			_scenarioOriginData._ByteData = scenario.ToBytes().MakeSegment();
			// With reset false the given instance is kept as the parsed copy and LoadScenario
			// returns it unchanged; with reset true the next LoadScenario parses the stored bytes.
			_scenarioOrigin = (reset) ? null : scenario;
		}

		/// <summary>
		/// Replaces the stored scenario with a given instance and byte content.
		/// </summary>
		/// <returns>byte content of original scenario</returns>
		public ArraySegment<byte> ReplaceScenario(ScenarioSaveData scenario, ArraySegment<byte> scenarioBytes)
		{
			// Nothing is serialized here, so the caller must pass bytes that match the instance.
			var originalScenarioBytes = _scenarioOriginData._ByteData;
			_scenarioOriginData._ByteData = scenarioBytes;
			_scenarioOrigin = scenario;
			return originalScenarioBytes;
		}

		public ScenarioSaveData LoadScenario()
		{
			if (_scenarioOrigin == null)
			{
				_scenarioOrigin = new ScenarioSaveData();
				_scenarioOrigin.FromBytes(_scenarioOriginData._ByteData);
			}
			return _scenarioOrigin;
		}

		public byte [] ToBytes()
		{
			_writer.Header._1 = FormatVersion;
			_writer.Header._2 = 45;
			// The module map is stored before the writer produces the bytes.
			StoreModuleMap(SerializedTypeInfo.CurrentRuntimeTypes);
			return _writer.StoreToMemory();
		}

        public ArraySegment<byte> ScreenshotJPGBytes
        {
			get
			{
				return _screenshotData._ByteData;
			}
			set
			{
				_screenshotData._ByteData = value;
			}
        }
		protected override ScenarioSettings GetAssociatedScenarioSettings()
		{
			return LoadScenario().LoadScenarioSettings();
		}

		public void FromBytes(byte[] bytes)
		{
			FromImage(SegmentedFile.FromBytes(bytes));
		}

		public void FromImage(SegmentedFile.Image segmentedFile)
		{
			var v = segmentedFile.Header._1;
			// Saves newer than FormatVersion throw; older ones restore only the segments their
			// version contains.
			if (v <= FormatVersion)
			{
				SaveVersion = v;
				YObjectVersion = segmentedFile.Header._2;
				var moduleMapData = segmentedFile.GetSegment(_moduleMapBytes.ID);
				// A missing module-map segment leaves the current one in place.
				if (moduleMapData != null)
				{
					_moduleMapBytes.Restore(moduleMapData);
				}
				if (SaveVersion >= 1)
					_scenarioOriginData.Restore(segmentedFile.GetSegment(_scenarioOriginData.ID));
				_settingsBytes.Restore(segmentedFile.GetSegment(_settingsBytes.ID));
				_worldData.Restore(segmentedFile.GetSegment(_worldData.ID));
				_waterDepthMap.Restore(segmentedFile.GetSegment(_waterDepthMap.ID));
				_mapPreview.Restore(segmentedFile.GetSegment(_mapPreview.ID));
				// Before version 3 there is no screenshot segment, so the map preview segment is
				// read as the screenshot.
				if (SaveVersion >= 3)
					_screenshotData.Restore(segmentedFile.GetSegment(_screenshotData.ID));
				else
					_screenshotData.Restore(segmentedFile.GetSegment(_mapPreview.ID));
				// Cached objects and the parsed scenario are dropped so they are rebuilt from the
				// restored bytes.
				ClearCachedObjects();
				_scenarioOrigin = null;
				RestoreWorldInfoAndUpdatePlayers(segmentedFile);
			}
			else
			{
				throw new System.Exception("unsupported save version" + v);
			}
		}

		public YlandSaveData Clone()
		{
			//in case the world got deserialized at some point earlier we need to serialize it again so it gets un-self-referenced
			if (HasLegacyPlayerData)
			{
				var context = new ylands.ObjectWriteContext(ObjectSerializationFlags.SaveLoad, null);
				SerializeWorldAndSettings(LoadWorld(context.Flags, false), context, false);	
			}
			
			// The copy is rebuilt entirely from the serialized bytes.
			var stream = ToBytes();
			var result = new YlandSaveData();
			result.FromBytes(stream);
			return result;
		}

		private ByteArraySegment _scenarioOriginData;
		private ScenarioSaveData _scenarioOrigin;
		private ByteArraySegment _screenshotData;

		private const int FormatVersion = 3;
	}
}
