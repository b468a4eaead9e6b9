/*
 * Holds a scenario save as a segmented file with separate byte segments for settings, world,
 * scripts, editor data and an icon, plus a header carrying the save version and the object-format
 * version. Each segment is kept as raw bytes and deserialized lazily into a cached object by its
 * Load call, while Serialize and Store calls write an object back into its segment. Loading from
 * an image restores the segments that exist for its save version and eagerly rebuilds the
 * settings. Scripts depend on the world segment: loading the world computes a position shift from
 * obsolete grid settings, and the first scripts load applies that shift once to the script game
 * logics.
 */
using System;
using UnityEngine;
using ylands.persistence;
using Image = ylands.persistence.SegmentedFile.Image;
using SCRIPTS = ylands.scripts;

namespace ylands
{
    public class ScenarioSaveData
    {
        /// <summary>
        /// Saves newer than this are rejected by FromImage; older ones load with their later
        /// segments skipped.
        /// </summary>
        private const int CURRENT_SAVE_VERSION = 2;

        /// <summary>
        /// Kept in the writer's header slot _1 so it is written with the file; YObjectVersion uses
        /// slot _2.
        /// </summary>
        public int ScenarioSaveVersion
        {
            get { return _writer.Header._1; }
            private set { _writer.Header._1 = value; }
        }

        public int YObjectVersion
        {
            get { return _writer.Header._2; }
            private set { _writer.Header._2 = value; }
        }

        /// <summary>
        /// Writes the header and the registered segments through the writer; changes to cached
        /// objects reach the bytes only if they were serialized back into their segments first.
        /// </summary>
        public byte[] ToBytes()
        {
            _writer.Header._1 = ScenarioSaveVersion;
            byte[] bytes = _writer.StoreToMemory();
            return bytes;
        }

        public void FromBytes(ArraySegment<byte> bytes)
        {
            FromBytes(bytes.Array, bytes.Offset);
        }

        public void FromBytes(byte[] bytes, int offset = 0)
        {
            Image image = SegmentedFile.FromBytes(bytes, offset);
            FromImage(image);
        }

        public void FromImage(Image saveImage)
        {
            ScenarioSaveVersion = saveImage.Header._1;
            YObjectVersion = saveImage.Header._2;

            // Versions above CURRENT_SAVE_VERSION throw; version 0 restores settings, world and
            // icon, version 1 adds scripts and version 2 editor data, so segments absent from
            // older saves keep what the constructor stored.
            if (ScenarioSaveVersion <= CURRENT_SAVE_VERSION)
            {
                _scenarioCommonData.Restore(saveImage.GetSegment(_scenarioCommonData.ID));
                _scenarioWorldData.Restore(saveImage.GetSegment(_scenarioWorldData.ID));

                if (ScenarioSaveVersion >= 1)
                {
                    _scenarioScriptsData.Restore(saveImage.GetSegment(_scenarioScriptsData.ID));
                }

                if (ScenarioSaveVersion >= 2)
                {
                    _genesysEditorData.Restore(saveImage.GetSegment(_genesysEditorData.ID));
                }

                _iconData.Restore(saveImage.GetSegment(_iconData.ID));
                // The settings cache is dropped and rebuilt at once from the restored segment with
                // the image's object version.
                _scenarioCommon = null;
                LoadScenarioSettings();
            }
            else
            {
                throw new Exception("unsupported scenario save version" + ScenarioSaveVersion);
            }
        }

        #region ScenarioShared
        /// <summary>
        /// Unlike the other Serialize calls, the passed object is kept as the cache, so the next
        /// LoadScenarioSettings returns this same instance.
        /// </summary>
        public void SerializeScenarioSettings(ScenarioSettings scenarioCommon)
        {
            _scenarioCommonData.SetUncompressedBytes(scenarioCommon.ToBytes().MakeSegment());
            _scenarioCommon = scenarioCommon;
        }

        /// <summary>
        /// Deserializes only when no cached object exists; later calls return that object, so edits
        /// to it reach the segment only through SerializeScenarioSettings.
        /// </summary>
        public ScenarioSettings LoadScenarioSettings()
        {
            if (_scenarioCommon == null)
            {
                _scenarioCommon = new ScenarioSettings();
                _scenarioCommon.FromBytes(_scenarioCommonData.GetUncompressedBytes(), YObjectVersion);
            }

            return _scenarioCommon;
        }

        /// <summary>
        /// Byte count currently held in the settings segment.
        /// </summary>
        public int ScenarioSettingsSegmentSize { get { return _scenarioCommonData._ByteData.Count; } }
        #endregion

        #region ScenarioScripts
        /// <summary>
        /// Drops the scripts cache so the next load re-reads the new bytes; the object shift state
        /// is left as it is.
        /// </summary>
        public void SerializeScenarioScripts(SCRIPTS.EditScenarioScripts scenarioScripts)
        {
            _scenarioScriptsData.SetUncompressedBytes(scenarioScripts.ToBytes().MakeSegment());
            _scenarioScripts = null;
        }

        /// <summary>
        /// On a load with no cached scripts, deserializes them and, if the shift is not yet
        /// resolved, makes sure it is known (loading the world if needed) and moves the script game
        /// logics by it.
        /// </summary>
        public SCRIPTS.EditScenarioScripts LoadScenarioScripts()
        {
            if (_scenarioScripts == null)
            {
                _scenarioScripts = new SCRIPTS.EditScenarioScripts();
                _scenarioScripts.FromBytes(_scenarioScriptsData.GetUncompressedBytes(), YObjectVersion);

                // The shift is unknown if only scenario scripts were loaded
                // until now. It might require shifting scripts by some amount
                // (that had been done on the world data before, see
                // WorldData::CreateInternalBySave). In that case, move all
                // objects here.
                if (!_scenarioObjectShiftResolved)
                {
                    // unknown shift => require world data
                    if (!_scenarioObjectsShift.HasValue)
                    {
                        // LoadScenarioWorld sets _scenarioObjectsShift when it deserializes the
                        // world, so Value can be read after this call.
                        LoadScenarioWorld();
                    }

                    // perform the move
                    if (_scenarioObjectsShift.Value != Vector3.zero)
                    {
                        _scenarioScripts.DeepMoveGameLogics(_scenarioObjectsShift.Value);
                        // Zeroing after the move keeps any later resolution from applying the
                        // shift a second time.
                        _scenarioObjectsShift = Vector3.zero;
                    }

                    _scenarioObjectShiftResolved = true;
                }
            }

            return _scenarioScripts;
        }
        
        public int ScenarioScriptsSegmentSize { get { return _scenarioScriptsData._ByteData.Count; } }

        /// <summary>
        /// Set once scripts have been shifted; with _scenarioObjectsShift, which stays null until
        /// the world is first deserialized, it forms the shift state that Clone copies because the
        /// bytes do not hold it.
        /// </summary>
        bool _scenarioObjectShiftResolved = false;
        Vector3? _scenarioObjectsShift = null;
        #endregion

        #region GenesysEditor
        public void SerializeGenesysEditor(SCRIPTS.GenesysEditor genesysEditor)
        {
            _genesysEditorData.SetUncompressedBytes(genesysEditor.ToBytes().MakeSegment());
            _genesysEditor = null;
        }

        /// <summary>
        /// Always deserializes a new instance from the segment, even when one was loaded before, so
        /// each call returns a separate object.
        /// </summary>
        public SCRIPTS.GenesysEditor LoadGenesysEditor()
        {
            _genesysEditor = new SCRIPTS.GenesysEditor();
            _genesysEditor.FromBytes(_genesysEditorData.GetUncompressedBytes(), YObjectVersion);
            return _genesysEditor;
        }

        public int GenesysEditorSegmentSize { get { return _genesysEditorData._ByteData.Count; } }
        #endregion

        #region Icon
        /// <summary>
        /// Icon bytes are stored raw, without the compression flag set on the world, script and
        /// editor segments.
        /// </summary>
        public ArraySegment<byte> IconPngBytes
        {
            get { return _iconData._ByteData; }
            set { _iconData._ByteData = value; }
        }
        #endregion

        #region ScenarioWorld
        /// <summary>
        /// Writes the world into its segment and drops the cache so the next load deserializes the
        /// stored bytes.
        /// </summary>
        public void StoreScenarioWorld(ScenarioWorld scenarioWorld)
        {
            _scenarioWorldData.SetUncompressedBytes(scenarioWorld.ToBytes().MakeSegment());
            _scenarioWorld = null;
        }

        /// <summary>
        /// Loads or reuses the cached world, writes the game state into its exact yland, stamps the
        /// current save and object versions, then stores it back and drops the cache.
        /// </summary>
        public void SerializeWorldState(GameState gameState, ObjectWriteContext context)
        {
            // update ScenarioWorld and the corresponding segment
            ScenarioWorld scenarioWorld = LoadScenarioWorld();
            scenarioWorld.ExactYland.SerializeGameState(gameState, context);
            ScenarioSaveVersion = CURRENT_SAVE_VERSION;
            YObjectVersion = 45;
            StoreScenarioWorld(scenarioWorld);
        }

        /// <summary>
        /// On a load with no cached world, deserializes it with both header versions and records
        /// the object shift: taken from the exact yland's settings through
        /// WorldData.GetObsoleteGridShifts, zero for any other data type.
        /// </summary>
        public ScenarioWorld LoadScenarioWorld()
        {
            if (_scenarioWorld == null)
            {
                _scenarioWorld = new ScenarioWorld();
                _scenarioWorld.FromBytes(_scenarioWorldData.GetUncompressedBytes(), ScenarioSaveVersion, YObjectVersion);

                // compute shift of wallets, containers, scriptpads and
                // animals from ObjectsAreRelativeToPerWorldGrid
                VectorI3 voxelShift = default(VectorI3);
                Vector3 shift = default(Vector3);
                if (_scenarioWorld.YlandDataType == ScenarioWorld.DataType.EXACT_YLAND)
                {
                    WorldData.GetObsoleteGridShifts(_scenarioWorld.ExactYland.LoadSettings(), out shift, out voxelShift);
                }
                _scenarioObjectsShift = shift;
            }

            return _scenarioWorld;
        }

        public int ScenarioWorldSegmentSize { get { return _scenarioWorldData._ByteData.Count; } }
        #endregion

        /// <summary>
        /// Copies through a full byte round trip, so the clone holds what ToBytes writes and starts
        /// with empty caches; the shift state is carried over separately.
        /// </summary>
        public ScenarioSaveData Clone()
        {
            ScenarioSaveData cloned = new ScenarioSaveData();
            cloned.FromBytes(this.ToBytes());
            cloned._scenarioObjectShiftResolved = this._scenarioObjectShiftResolved;
            cloned._scenarioObjectsShift = this._scenarioObjectsShift;

            Debug.LogFormat("clone " + this.GetHashCode() + "  ->  " + cloned.GetHashCode());

            return cloned;
        }

        /// <summary>
        /// Registers the five segments, sets the current versions and fills world, scripts and
        /// editor data with defaults; the settings and icon segments stay empty until set.
        /// </summary>
        public ScenarioSaveData()
        {
            _writer = new SegmentedFile.Writer();

            RegisterSegment(_scenarioCommonData = new ByteArraySegment(kCommonDataName));
            // World, script and editor segments are compressed on write; settings and icon
            // segments are not.
            RegisterSegment(_scenarioWorldData = new ByteArraySegment("world.data") { bCompressOnWrite = true });
            RegisterSegment(_scenarioScriptsData = new ByteArraySegment("script.data") { bCompressOnWrite = true });
            RegisterSegment(_genesysEditorData = new ByteArraySegment("genesys.data") { bCompressOnWrite = true });
            RegisterSegment(_iconData = new ByteArraySegment("icon.data"));

            ScenarioSaveVersion = CURRENT_SAVE_VERSION;
            YObjectVersion = 45;

            // initialize with some empty scenario world
            StoreScenarioWorld(new ScenarioWorld());

            // initialize with some empty scenario script
            SerializeScenarioScripts(new SCRIPTS.EditScenarioScripts());

            // initialize genesys with default values
            SerializeGenesysEditor(new SCRIPTS.GenesysEditor());
        }

        private void RegisterSegment(SegmentedFile.ISegmentSource segment)
        {
            _writer.Segments.Add(segment);
        }

        private ByteArraySegment _scenarioCommonData;
        private ScenarioSettings _scenarioCommon;
        private ByteArraySegment _scenarioScriptsData;
        private SCRIPTS.EditScenarioScripts _scenarioScripts;
        private ByteArraySegment _genesysEditorData;
        private SCRIPTS.GenesysEditor _genesysEditor;
        private ByteArraySegment _iconData;
        private ByteArraySegment _scenarioWorldData;
        private ScenarioWorld _scenarioWorld;

        const string kCommonDataName = "common.data";

        /// <summary>
        /// Recognizes a scenario image by the presence of a segment with the settings segment's
        /// name.
        /// </summary>
        public static bool IsScenarioFile(Image image)
        {
            return System.Array.Find(image.Segments, x => x.Name == kCommonDataName) != null;
        }

        private SegmentedFile.Writer _writer;

    }
}
