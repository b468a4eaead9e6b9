using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ylands.persistence;
using static ylands.persistence.SegmentedFile;
using SegmentedFile = ylands.persistence.SegmentedFile;

using UnityEngine;

namespace ylands
{
    /**
     * Interface for dealing with world save data.
     *
     * It provides serialized access to major world components such as settings, player data, and the world itself.
     */
    /*
     * Serialized worlds are blobs with segments (implementation in _SegmentedFile)
     * Each segment has its data buffered (because segments are loaded out of order, and the reader/writer isn't modular enough)
     */
    public abstract class CommonSaveData
    {
        /* Implementation notes:
         * 
         * - Currently virtually all data is loaded lazily.
         *
         * - The binary serializer/deserializer access serialized object data using an ArraySegment that doesn't
         *   copy data into a temporary array, which would otherwise have to be done for world objects since
         *   they live in their own compressed segment. This also happens for the world settings and module map segments.
         *
         * - Reading world data has 2 steps: Setup and expansion.
         *   Setup involves setting up the serialized data along with any indexing data structures
         *   inside the file loader. This is to ensure that the blob is partitioned properly and also that mismatches
         *   may occur.
         *   Expansion (e.g. raw world data to World) involves full deserialization of the object, including the
         *   construction of new objects and instances. Therefore it cannot be done without dependencies (e.g. the
         *   world prototypes database etc).
         *   The reason for this split is that the setup is faster and for some 'offline' per-file operations we don't
         *   care about expanding the whole world.
         *
         * - In general we should also try to minimize our dependency on concrete persistence storage
         *   mechanisms, first steps to that do not allow export of raw stream data, but direct segment access.
         *
         */

        protected SerializedTypeInfo[] _moduleMap;
        protected ByteArraySegment _moduleMapBytes;

        protected ByteArraySegment _settingsBytes;
        protected YlandSettings _settings;

        protected ByteArraySegment _worldInfoBytes;
        protected MinimalWorldInfo _worldInfo;


        protected abstract ScenarioSettings GetAssociatedScenarioSettings();


        // Worlds whose legacy player data has already been resolved.
        protected HashSet<WorldData> _resolvedWorlds = new HashSet<WorldData>();

        /*----------------------------------------------------------------------------------*/

        // Within V <= 42 SavedGame (not WorldInfo), there might be still remaining players
        // that have NOT been transferred to the new WorldInfo segment yet, because they
        // are still present in World.
        //
        // A lazy resolution approach is chosen here since we don't want to drag the World
        // into memory too early. Note: Body transfer isn't done this way.
        //
        // Note that once we drop support for format V<=42, this is going to be dead code.
        protected ByteArraySegment _worldData;
        protected WorldData _world;

        protected ByteArraySegment _mapPreview;
        protected WaterDepthMapSegment _waterDepthMap;

        // Moved away from player segment in version 43.
        protected const string kLegacyPlayerSegmentId = "players";
        protected SegmentedFile.Image.Segment _fallbackLegacyPlayerSegment;

        protected SegmentedFile.Writer _writer;              /* primary segment management */
        public int SaveVersion                                  /* custom version data */
        {
            get => _writer.Header._1; protected set => _writer.Header._1 = value;
        }

        public int YObjectVersion
        {
            get => _writer.Header._2; protected set => _writer.Header._2 = value;
        }

        protected CommonSaveData(int formatVersion)
        {
            _writer = new Writer();
            SaveVersion = formatVersion;
            YObjectVersion = 45;

            _moduleMapBytes = new ByteArraySegment("modulemap");
            RegisterSegment(_moduleMapBytes);

            _worldInfoBytes = new ByteArraySegment("worldinfo");
            RegisterSegment(_worldInfoBytes);

            _settingsBytes = new ByteArraySegment("settings");
            RegisterSegment(_settingsBytes);

            _mapPreview = new ByteArraySegment("map.preview");
            RegisterSegment(_mapPreview);

            // NOTE: There is both the "map.preview" (for saved worlds) and the "watermap" (same map but with water color for
            // custom map preview).
            RegisterSegment(_waterDepthMap = new WaterDepthMapSegment());

            _worldData = new ByteArraySegment("world.data") { bCompressOnWrite = true };
            RegisterSegment(_worldData);

            // providing auxiliary data for everything else
            SerializeWorldAndSettings(new WorldData(new YlandSettings()), ObjectWriteContext.CurrentVersionDefault, cacheSuppliedObjects: true);
            StoreModuleMap(SerializedTypeInfo.CurrentRuntimeTypes);
        }

        protected void RestoreWorldInfoAndUpdatePlayers(SegmentedFile.Image source)
        {
            // read auxiliary data segments unrelated to World
            var wi = source.GetSegment(_worldInfoBytes.ID);
            if (wi != null)
                _worldInfoBytes.Restore(wi);
            else
                _fallbackLegacyPlayerSegment = source.GetSegment(kLegacyPlayerSegmentId);
        }

        public SerializedTypeInfo[] LoadModuleMap()
        {
            if (_moduleMap == null)
            {
                var bitsIn = new BinaryDeserializer(_moduleMapBytes._ByteData);
                _moduleMap = SerializedTypeInfo.ReadModuleMap(bitsIn);
            }
            return _moduleMap;
        }

        public void StoreModuleMap(SerializedTypeInfo[] moduleMap)
        {
            var bitsOut = new BinarySerializer();
            SerializedTypeInfo.WriteModuleMap(moduleMap, bitsOut);
            _moduleMapBytes._ByteData = bitsOut.Bytes.MakeSegment();
            _moduleMap = null;
        }

        public YlandSettings LoadSettings()
        {
            if (_settings == null)
                _settings = _LoadSettingsUncached();

            return _settings;
        }

        private YlandSettings _LoadSettingsUncached()
        {
            var setting = new YlandSettings();
            setting.FromBytes(_settingsBytes._ByteData, YObjectVersion);
            setting.mDebugSession = false;
            return setting;
        }

        public void SerializeSettings()
        {
            if (_settings == null)
            {
                Debug.LogError("There is no Settings object set");
                return;
            }
            _settingsBytes._ByteData = _settings.ToBytes().MakeSegment();
        }

        public AvatarInfo FindAvatarInfo(string selrovelId)
        {
            return LoadMinimalWorldInfo().PresentAvatars.FirstOrDefault(x => x.SelrovelId == selrovelId);
        }

        public MinimalWorldInfo LoadMinimalWorldInfo()
        {
            if (_worldInfo == null)
            {
                // Backwards compatibility for V <= 42 for which no explicit WorldInfoSegment exists
                if (HasLegacyPlayerData)
                {
                    EnsureLagacyPlayerDataResolved(LoadWorld(ObjectSerializationFlags.SaveLoad, true));
                    _worldInfo = new MinimalWorldInfo(_world);
                }
                else
                {
                    _worldInfo = new MinimalWorldInfo();
                    _worldInfo.Read(new BinaryDeserializer(_worldInfoBytes._ByteData));
                }

                // Backwards compatibility: before V43 roles are indices into the scenario, later ones are SUIDs.
                if (YObjectVersion < 43 && !HasLegacyPlayerData)
                {
                    var scenario = GetAssociatedScenarioSettings();
                    foreach (var avatar in _worldInfo.PresentAvatars)
                    {
                        RoleIndexToRoleSuid(ref avatar.RoleId, scenario);
                    }
                }
            }

            return _worldInfo;
        }

        private static void RoleIndexToRoleSuid(ref Suid index, ScenarioSettings optScenario)
        {
            var indexInt = (int)index.Value;
            if (optScenario != null)
            {
                if (indexInt >= 0 && indexInt < optScenario.PlayerRoles.Length)
                {
                    index = optScenario.PlayerRoles[indexInt].Uid;
                }
                else if (optScenario.PlayerRoles.Length > 0)
                {
                    index = optScenario.PlayerRoles[0].Uid;
                }
                else
                {
                    index = Suid.Empty;
                }
            }
            else
            {
                index = Suid.Empty;
            }
        }

        // Backwards compatibility for V <= 42, which has playerdata inside the World.

        protected bool HasLegacyPlayerData => _fallbackLegacyPlayerSegment != null;
        protected void EnsureLagacyPlayerDataResolved(WorldData world)
        {
            if (_fallbackLegacyPlayerSegment == null || !_resolvedWorlds.Add(world))
                return;


            try
            {
                var oldPlayerSegment = new ByteArraySegment(kLegacyPlayerSegmentId);
                oldPlayerSegment.Restore(_fallbackLegacyPlayerSegment);

                // resolve the players
                try
                {
                    var bytes = oldPlayerSegment.GetUncompressedBytes();
                    if (bytes.Count > 0)
                    {
                        var context = new ObjectReadContext(ObjectSerializationFlags.SaveLoad, null, 0, YObjectVersion, LoadModuleMap());
                        var s = new BinaryDeserializer(bytes);
                        var playerCount = s.ReadInt();
                        if (context.FormatVersion < 26)
                        {
                            for (var i = 0; i < playerCount; i++)
                                (Entity.DeserializeLegacy(s, context) as Player)?.AddToWorld(world, null);
                        }
                        else
                        {
                            for (var i = 0; i < playerCount; i++)
                                (Entity.Deserialize(s, context) as Player)?.AddToWorld(world, null);
                        }
                    }
                }
                catch (Exception e) { Debug.LogException(e); }
            }
            catch (Exception e) { Debug.LogException(e); }
        }
        /*------------------------------------------------------------------------------------*/

        public void SerializeWorldAndSettings(WorldData world, ObjectWriteContext context, bool cacheSuppliedObjects)
        {
            _world = world;
            _settings = world.Settings;
            _worldInfo = new MinimalWorldInfo(world);

            _worldData.SetUncompressedBytes(world.ToBytes(context).MakeSegment());
            _worldInfoBytes.SetUncompressedBytes(_worldInfo.ToBytes().MakeSegment());
            SerializeSettings();

            _fallbackLegacyPlayerSegment = null;

            if (!cacheSuppliedObjects)
            {
                _world = null; _worldInfo = null;
            }
        }
        public WorldData LoadWorld(ObjectSerializationFlags flags, bool allowReuseCached, WorldData.DeserializationInfo info = null)
        {
            if (_world == null)
            {
                var settings = LoadSettings();
                _world = WorldData.FromBytes(_worldData.GetUncompressedBytes(), settings, YObjectVersion, LoadModuleMap(), flags, info);
                EnsureLagacyPlayerDataResolved(_world);

                // Migration between different chunk sizes
                if (WorldData.GetObsoleteGridShifts(settings, out var worldPositionShift, out var blockOffsetShift))
                {
                    const int oldVoxelsPerChunk = 8;
                    const int newVoxelsPerChunk = 16;

                    settings.mHeightmapRangeBias = settings.mSeaWaterLevel - 500;
                    WorldData.SaveDataConvertHelper.Convert(_world, new VectorI3(newVoxelsPerChunk, newVoxelsPerChunk, newVoxelsPerChunk),
                        new VectorI3(oldVoxelsPerChunk, oldVoxelsPerChunk, oldVoxelsPerChunk), blockOffsetShift, worldPositionShift);

                    settings.mSeaWaterLevel = 0;
                    settings.mChunksInBlock = new VectorI3(oldVoxelsPerChunk, oldVoxelsPerChunk, oldVoxelsPerChunk);
                    settings.mVoxelsInChunk = new VectorI3(newVoxelsPerChunk, newVoxelsPerChunk, newVoxelsPerChunk);

                    if (settings.MpAreaOverride != null)
                    {
                        var mpArea = settings.MpAreaOverride.Value;
                        mpArea.Center.y -= 4; //center of the blockArea in chunk space: 0,2,0 - 16,16,28; center 8,9,14
                        settings.MpAreaOverride = mpArea;
                    }

                    SerializeSettings();
                    _worldData.SetUncompressedBytes(_world.ToBytes(new ObjectWriteContext(ObjectSerializationFlags.SaveLoad)).MakeSegment());
                }

                // Backwards compatibility: before V43 roles are indices into the scenario, later ones are SUIDs.
                if (YObjectVersion < 43)
                {
                    var scenario = GetAssociatedScenarioSettings();
                    foreach (var player in _world._players.Values)
                    {
                        RoleIndexToRoleSuid(ref player._scenarioRoleId, scenario);
                    }
                }
            }

            var w = _world;

            if (!allowReuseCached)
                ClearCachedObjects();

            return w;
        }

        public int WorldSegmentSize => _worldData._ByteData.Count;

        public ArraySegment<byte> MapPngBytes { get => _mapPreview._ByteData; set => _mapPreview._ByteData = value; }

        public void SetWaterDepthMapData(ArraySegment<byte> bytes, Vector2 worldPosition, Vector2 worldSize)
        {
            WaterDepthMapBytes = bytes;
            mWaterDepthMapWorldPos = worldPosition;
            mWaterDepthMapWorldSize = worldSize;
        }

        public ArraySegment<byte> WaterDepthMapBytes { get => _waterDepthMap._ByteData; private set => _waterDepthMap._ByteData = value; }
        public Vector2 mWaterDepthMapWorldPos { get => _waterDepthMap.MapPosition; private set => _waterDepthMap.MapPosition = value; }
        public Vector2 mWaterDepthMapWorldSize { get => _waterDepthMap.MapSize; private set => _waterDepthMap.MapSize = value; }

        protected void ClearCachedObjects()
        {
            _world = null;
            _worldInfo = null;
            _settings = null;
        }

        public ByteArraySegment GetWorldSegment()
        {
            return _worldData;
        }

        protected void RegisterSegment(ISegmentSource segment)
        {
            _writer.Segments.Add(segment);
        }
    }
}
