using System;

using UnityEngine;

using ylands.persistence;

namespace ylands
{
    /// <summary>
    /// Representation of a serialized ylands save.
    /// Built on top of <see cref="SegmentedFile.Image"/>.
    /// 
    /// It is ExactYland in that it contains exactly all the data of the game for the given verison of the game. Everything in <see cref="SegmentedFile.Image"/> is that.
    /// The data can be interpreted by <see cref="ylands.persistence.BinarySerializer"/>
    /// 
    /// Instatiated by <see cref="YlandReadWrite"/>
    /// </summary>
    public class ExactYland : CommonSaveData
    {
        /// <summary>
        /// Saves with a header version above this are rejected on load.
        /// </summary>
        const int FormatVersion = 2;
        public ExactYland() : base(FormatVersion) { }

        public byte[] ToBytes()
        {
            // The header holds the save format version and the object version. Both must stay
            // equal to FormatVersion and the value set in SerializeGameState.
            _writer.Header._1 = 2;
            _writer.Header._2 = 45;
            StoreModuleMap(SerializedTypeInfo.CurrentRuntimeTypes);
            return _writer.StoreToMemory();
        }

        public void FromBytes(byte[] bytes)
        {
            SegmentedFile.Image sf = ylands.persistence.SegmentedFile.FromBytes(bytes, 0);
            int v = sf.Header._1;
            // Older versions are accepted. Version 1 saves additionally need world info and
            // players rebuilt.
            if (v <= FormatVersion)
            {
                SaveVersion = v;
                YObjectVersion = sf.Header._2;
                SegmentedFile.Image.Segment s = sf.GetSegment(_moduleMapBytes.ID);
                // The module map segment may be absent, unlike the segments restored below.
                if (s != null)
                    _moduleMapBytes.Restore(s);
                _settingsBytes.Restore(sf.GetSegment(_settingsBytes.ID));
                _worldData.Restore(sf.GetSegment(_worldData.ID));
                _waterDepthMap.Restore(sf.GetSegment(_waterDepthMap.ID));
                _mapPreview.Restore(sf.GetSegment(_mapPreview.ID));

                // Cached objects from a previous load would no longer match the restored bytes.
                ClearCachedObjects();

                if (SaveVersion == 1)
                    RestoreWorldInfoAndUpdatePlayers(sf);
            }
            else
                throw new Exception("unsupported save version" + v);
        }

        protected override ScenarioSettings GetAssociatedScenarioSettings()
        {
            return null; // no on in this context has power over it
        }

        /// <summary>
        /// Stamps the current versions, so a later ToBytes matches what was serialized.
        /// </summary>
        internal void SerializeGameState(GameState gameState, ObjectWriteContext context)
        {
            SerializeWorldAndSettings(gameState.World, context, true);
            SaveVersion = FormatVersion;
            YObjectVersion = 45;
        }
    }
}
