/*
 * Computes ambient temperature and drives the heat reactors of one world. StartSimulation must run
 * first: it builds per-yland arrays of land and sea temperatures, the hours of the daily extremes
 * and cave temperatures from each biome's current month. Sources and reactors register here, and
 * each pair within a source's EffectRadius is linked through AddReactor. Simulate, called
 * repeatedly, lets the master block or put out sources that are in water, and it runs due reactor
 * updates every SimulationPeriod. GetAmbientTemperature mixes land and sea temperatures by the
 * player's water state, then adds the altitude, held-item and nearby-source terms.
 */
using System;
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands
{
    public class HeatSimulation
    {
        public enum PlayerWaterPosition
        {
            OutOfWater,
            InWaterPartially,
            InWaterFully
        }

        public readonly WorldData World;

        /// <summary>
        /// Reactors waiting for a timed UpdateHeat. Simulate swaps this set with
        /// _activeReactorsNext on each tick, so reactors added again during UpdateHeat go into the
        /// fresh set.
        /// </summary>
        public HashSet<HeatReactorModule> _activeReactors = new HashSet<HeatReactorModule>();
        private HashSet<HeatReactorModule> _activeReactorsNext = new HashSet<HeatReactorModule>();
        /// <summary>
        /// Cap on the number of sources checked for water in one pass.
        /// </summary>
        private const int MaxHeatResourceToCheckPerFrame = 10;

        /// <summary>
        /// Each entry pairs the squared EffectRadius with its source, so range tests need no square
        /// root.
        /// </summary>
        private List<Tuple<float, HeatSourceModule>> _sources;
        private HashSet<HeatReactorModule> _reactors;
        /// <summary>
        /// Sources found in water when they were added. The master sends them block_lit on the next
        /// Simulate.
        /// </summary>
        private List<HeatSourceModule> _sourcesToBlockLit;

        private Vector2[] ms_YlandCenters;
        /// <summary>
        /// For each yland, its squared distance and its index. The lookups here treat entry 0 as
        /// the nearest yland.
        /// </summary>
        private Tuple<float, int>[] ms_YlandDistances;

        private BiomeHeat[] ms_BiomeHeat;

        // biome independent basic parameters
        private GlobalHeatDefinition ms_GlobalHeatDefinition;

        // min/max temperatures for day hours
        float[] ms_DayMinLandTemperature;
        float[] ms_DayMaxLandTemperature;
        float[] ms_DayMinSeaTemperature;
        float[] ms_DayMaxSeaTemperature;

        // day hours with min and max temperatures
        float[] ms_DayMinTemperatureHour;
        float[] ms_DayMaxTemperatureHour;
        /// <summary>
        /// Hours from the minimum-temperature hour to the maximum hour, and the rest of the 24
        /// hours; these are the interpolation spans for day and night.
        /// </summary>
        float[] ms_DayMinMaxDeltaDayHour;
        float[] ms_DayMinMaxDeltaNightHour;

        // Caves
        float[] ms_CaveTemperature;

        /// <summary>
        /// Set to 0 by StartSimulation; altitude and depth are measured from it.
        /// </summary>
        private float ms_SeaLevel;

        /// <summary>
        /// Round-robin cursor into _sources for the water check.
        /// </summary>
        private int _lastCheckedHeatSourceIndex = 0;

        /// <summary>
        /// Shared event with no source. UpdateHeat's switch has no case for its type, so it only
        /// re-evaluates the reactor.
        /// </summary>
        static HeatEvent DummyHeatChange = new HeatEvent(null) { Type = HeatEventType.HEAT_SOURCE_INTENSITY_CHANGED };
        
        private float _tNextExtinguishInWaterCheck;
        const float ExtinguishInWaterPeriod = 0.2f;
        /// <summary>
        /// Advanced by SimulationPeriod on each tick rather than reset to the current time.
        /// </summary>
        private float _tNextSimulationTick;

        const float SimulationPeriod = 0.33f;

        public HeatSimulation(WorldData world) {
            World = world;
            _sources = new List<Tuple<float, HeatSourceModule>>();
            _reactors = new HashSet<HeatReactorModule>();
            _sourcesToBlockLit = new List<HeatSourceModule>();
        }

        public bool AddHeatSource(HeatSourceModule source) {
            // A source in water is queued for block_lit and is not registered; returning false
            // reports this to the caller.
            if(BlockLitIfInWater(source)) {
                return false;
            }
            float dist = source.Model.EffectRadius;
            // Squared once and stored. For example, radius 3 stores 9, so a reactor 2.5 away
            // (6.25) is linked.
            dist *= dist;
            _sources.Add(Tuple.Create(dist, source));
            Vector3 sourcePos = source.Entity.Position;
            foreach(var reactor in _reactors) {
                if((reactor.Entity.Position - sourcePos).sqrMagnitude < dist) {
                    source.AddReactor(reactor);
                }
            }
            return true;
        }

        public void AddHeatReactor(HeatReactorModule reactor) {
            _reactors.Add(reactor);
            _activeReactors.Add(reactor);
            // Due now, so the next tick runs UpdateHeat on it; it is then linked to each
            // registered source in range.
            reactor._nextUpdateTime = YTime.Real;
            Vector3 reactorPos = reactor.Entity.Position;
            for(int i = 0, count = _sources.Count; i < count; i++) {
                Tuple<float, HeatSourceModule> sourceWithDist = _sources[i];
                if((reactorPos - sourceWithDist._2.Entity.Position).sqrMagnitude < sourceWithDist._1) {
                    sourceWithDist._2.AddReactor(reactor);
                }
            }
        }

        public void RemoveHeatSource(HeatSourceModule source) {
            // Removes only the first matching entry; reactors already linked to the source are not
            // told here.
            for(int i = 0, count = _sources.Count; i < count; i++) {
                if(source == _sources[i]._2) {
                    _sources.RemoveAt(i);
                    break;
                }
            }
        }

        public void UnregisterHeatReactor(HeatReactorModule reactor) {
            // Source links are not touched here; HeatReactorModule.OnGoRemoved clears them itself.
            _activeReactors.Remove(reactor);
            _reactors.Remove(reactor);
        }

        public void StartSimulation() {

            YlandSettings ylandSettings = World.Settings;

            int monthId = ylandSettings.mYlandDateTime.Month - 1; // Month is 1 based, we need it 0 based as array index  
            // Latitude 0 counts as the northern hemisphere.
            bool isInNorthEmisphere = ylandSettings.mLatitude >= 0;

            ms_SeaLevel = 0f;

            _lastCheckedHeatSourceIndex = 0;

            int yLandCount = ylandSettings.mYlandCenters.Length;

            // The time-of-day blend uses at most the three nearest ylands.
            int minTempDataLength = Mathf.Min(yLandCount, 3);
            ms_TempTemperatures = new float[minTempDataLength];
            ms_TempDistances = new float[minTempDataLength];

            ms_YlandCenters = new Vector2[yLandCount];
            ms_YlandDistances = new Tuple<float, int>[yLandCount];
            ms_BiomeHeat = new BiomeHeat[yLandCount];
            ms_DayMinLandTemperature = new float[yLandCount];
            ms_DayMaxLandTemperature = new float[yLandCount];
            ms_DayMinSeaTemperature = new float[yLandCount];
            ms_DayMaxSeaTemperature = new float[yLandCount];
            ms_DayMinMaxDeltaDayHour = new float[yLandCount];
            ms_DayMinMaxDeltaNightHour = new float[yLandCount];
            ms_DayMinTemperatureHour = new float[yLandCount];
            ms_DayMaxTemperatureHour = new float[yLandCount];
            ms_CaveTemperature = new float[yLandCount];
            // Reset so the loop can detect ylands whose biomes use different global definitions;
            // the last one read is kept.
            ms_GlobalHeatDefinition = null;

            for(int i = 0; i < yLandCount; i++) {

                YlandCenter ylandCenter = ylandSettings.mYlandCenters[i];

                ms_YlandCenters[i] = ylandCenter.Position;
                ms_YlandDistances[i] = new Tuple<float, int>(0, i);

                // We need to select the one biome from basic biomes for each yland
                BiomeArea area = g.DB.GetBiomeArea(ylandCenter.Biome);
                ms_BiomeHeat[i] = area.Heat;

                if(ms_GlobalHeatDefinition != null && ms_GlobalHeatDefinition.ID != ms_BiomeHeat[i].GlobalDefinition.ID) {
                    Debug.LogError("WE ARE NOT PREPARED TO HAVE MORE THAN ONE GLOBAL HEAT DEFINITION ON ONE YLAND");
                }
                ms_GlobalHeatDefinition = ms_BiomeHeat[i].GlobalDefinition;

                // Get min/max temperatures for day hours
                MonthTemperature monthTemperature = ms_BiomeHeat[i].GetMonthLandTemperature(monthId, isInNorthEmisphere);
                // Without generated terrain, land stays at a flat 20 degrees all day.
                if(!ylandSettings.NoGeneratedTerrain) {
                    ms_DayMinLandTemperature[i] = monthTemperature.Min;
                    ms_DayMaxLandTemperature[i] = monthTemperature.Max;
                } else {
                    ms_DayMinLandTemperature[i] = 20f;
                    ms_DayMaxLandTemperature[i] = 20f;
                }

                // Sea minimum and maximum come from the same monthly value, so sea temperature
                // does not change over the day.
                ms_DayMinSeaTemperature[i] = ms_BiomeHeat[i].GetMonthSeaTemperature(monthId, isInNorthEmisphere);
                ms_DayMaxSeaTemperature[i] = ms_BiomeHeat[i].GetMonthSeaTemperature(monthId, isInNorthEmisphere);

                // Get day hours with min and max temperatures
                ms_DayMinTemperatureHour[i] = ms_BiomeHeat[i].GlobalDefinition.MinTemperatureHour;
                ms_DayMaxTemperatureHour[i] = ms_BiomeHeat[i].GlobalDefinition.MaxTemperatureHour;

                ms_DayMinMaxDeltaDayHour[i] = ms_DayMaxTemperatureHour[i] - ms_DayMinTemperatureHour[i];
                // For example, a minimum hour of 2 and a maximum hour of 14 give a 12 h day span
                // and a 12 h night span.
                ms_DayMinMaxDeltaNightHour[i] = 24 - ms_DayMinMaxDeltaDayHour[i];

                // Caves
                float meanMonthTemperature = 0;
                for(int j = 0; j < 12; j++) {
                    MonthTemperature monthTemp = ms_BiomeHeat[i].GetMonthLandTemperature(j, isInNorthEmisphere);
                    meanMonthTemperature += monthTemp.Min + monthTemp.Max;
                }

                // The twelve monthly minimums and maximums are 24 values, so dividing by 24 gives
                // their mean.
                ms_CaveTemperature[i] = meanMonthTemperature / 24;

                if(ms_DayMinTemperatureHour[i] > ms_DayMaxTemperatureHour[i]) {
                    Debug.Log("Min temperature hour can not be greater than max temperature hour (implementation does not count with it now)." + ms_DayMinTemperatureHour[i] + " > " + ms_DayMaxTemperatureHour[i]);
                }
            }
        }

        public void StopSimulation() {
        }

        public void Simulate() {
            if(g.IsMaster) {
                for(int i = 0; i < _sourcesToBlockLit.Count; ++i) {
                    _sourcesToBlockLit[i].Entity.HandleEvent("block_lit", null);
                }
            }
            // Cleared on every peer, so a peer that is not the master drops its queued sources
            // without sending block_lit.
            _sourcesToBlockLit.Clear();
            if(g.IsMaster && YTime.Real > _tNextExtinguishInWaterCheck) {
                // Checks at most 10 sources per pass. The cursor moves before each use and wraps
                // by modulo: with 25 sources and the cursor at 20, it visits 21 to 24 and then 0
                // to 5. With no sources the loop does not run, so the modulo never divides by
                // zero.
                for(int i = Mathf.Min(_sources.Count, MaxHeatResourceToCheckPerFrame), j = 0; j < i; j++ ) {
                    _lastCheckedHeatSourceIndex = (_lastCheckedHeatSourceIndex + 1) % _sources.Count;
                    ExtinguishIfInWater(_sources[_lastCheckedHeatSourceIndex].second);
                }

                _tNextExtinguishInWaterCheck = YTime.Real + ExtinguishInWaterPeriod;
            }

            if(YTime.Real > _tNextSimulationTick) {
                // After the swap, _activeReactorsNext holds the candidates. Reactors that are not
                // yet due go back into _activeReactors, and those with a null time drop out.
                // Updated reactors return only if UpdateHeat schedules them again.
                Swapper.Swap(ref _activeReactors, ref _activeReactorsNext); // activeReact became empty, good
                foreach(HeatReactorModule re in _activeReactorsNext) {
                    if(re._nextUpdateTime != null) {
                        if(re._nextUpdateTime <= YTime.Real) {
                            re.UpdateHeat(DummyHeatChange);
                        } else {
                            _activeReactors.Add(re);
                        }
                    }
                }
                _activeReactorsNext.Clear();
                _tNextSimulationTick += SimulationPeriod;
            }
        }

        /// <summary>
        /// Adds the positions of players holding an open-fire item, then those of each registered
        /// open-fire source; the list is appended to, not cleared.
        /// </summary>
        public void GetOpenFiresPositions(List<Vector3> outPositions) {
            for(int i = 0; i < g.Players.Count; i++) {
                Player p = g.Players[i];
                // A held item counts only when its object has a heat source module.
                HeatSourceModule mod = p.ActiveItem != null ? p.ActiveItem.Object.GetModule<HeatSourceModule>() : null;
                if(mod != null && mod.Model.IsOpenFire) {
                    outPositions.Add(p.Position);
                }
            }
            for(int i = 0; i < _sources.Count; i++) {
                if(_sources[i].second.Model.IsOpenFire) {
                    outPositions.Add(_sources[i].second.Entity.Position);
                }
            }
        }

        /// <summary>
        /// Exponential approach to the ambient value. For example, T0 100, Ta 20 and k*dt = ln 2
        /// give 60.
        /// </summary>
        public static float NewtonCooling(float T0_object, float T_ambient, float k, float dt) {
            return T_ambient + (T0_object - T_ambient) * Mathf.Exp(-k * dt);
        }

        public static bool IsHeatReceiver(Entity entity) {
            return entity.GetModule<HeatReactorModule>() != null;
        }

        private float GetLandTemperatureInSeaRatio() {
            // Uses the biome of the yland at entry 0 of the distance list.
            return ms_BiomeHeat[ms_YlandDistances[0].second].LandTemperatureInSeaRatio;
        }

        /// <summary>
        /// pos drives the altitude and source terms, while the yland distances and water state come
        /// from the player.
        /// </summary>
        public float GetAmbientTemperature(Vector3 pos, Player player, out PlayerWaterPosition playerWaterPosition) {

            // First determine in which place is a player:
            //  - in sea
            //       - fully
            //       - from some percentage (legs)
            //  - out from sea

            playerWaterPosition = GetPlayerWaterPosition(player);

            TerrainUtil.UpdateYlandDistances(player.Position, ms_YlandCenters, ms_YlandDistances);

            float temperature = float.MinValue;

            // Land temperature is always computed; sea temperature only when part of the body is
            // in water.
            float tempByTimeLand = GetTemperatureByTime(CSingleton<CGameTimeManager>.Instance.GameDayTimeHours, player, ms_DayMaxLandTemperature, ms_DayMinLandTemperature);
            float tempByTimeSea = 0;

            // If there is some portion of the body in sea, add some (or all if fully in sea) percentage sea temperature
            if(playerWaterPosition != PlayerWaterPosition.OutOfWater) {

                // Land and sea are mixed together based on ratio
                // temperatureSea = (1 - ratio) * seaLand + ratio * seaSea
                // temperatureLand = (1 - ratio) * landLand + ratio * landSea 

                tempByTimeSea = GetTemperatureByTime(CSingleton<CGameTimeManager>.Instance.GameDayTimeHours, player, ms_DayMaxSeaTemperature, ms_DayMinSeaTemperature);

                float landSeaRatio = GetLandTemperatureInSeaRatio();
                // For example, a ratio of 0.25 with land at 20 and sea at 12 gives 0.25*20 +
                // 0.75*12 = 14.
                tempByTimeSea = landSeaRatio * tempByTimeLand + (1 - landSeaRatio) * tempByTimeSea;
            }

            switch(playerWaterPosition) {

                case PlayerWaterPosition.OutOfWater:
                    temperature = tempByTimeLand;
                    break;
                case PlayerWaterPosition.InWaterFully:
                    temperature = tempByTimeSea;
                    break;
                case PlayerWaterPosition.InWaterPartially:
                    // Partial immersion averages land and the blended sea value.
                    temperature = (tempByTimeLand + tempByTimeSea) / 2;
                    break;
            }

            float tempAltitude = GetTemperatureDeltaByAltitude(pos);

            // Inside caves the altitude term is scaled down, but to no less than 10 percent; a
            // cave intensity of 0.7 keeps 30 percent.
            float tempInCave = tempAltitude * Mathf.Max(0.1f, (1 - player.Script.CaveDetector.PlayerCaveIntensity));
            float tempItem = GetTemperatureDeltaByPlayerActiveItem(player);
            float tempAmbientSources = GetAmbientHeatSourceTemperature(pos);

            float ambientTemperature = temperature + tempInCave + tempItem + tempAmbientSources;

            if(playerWaterPosition == PlayerWaterPosition.InWaterFully) {
                // Full immersion clamps at -2; otherwise the clamp is absolute zero.
                return Mathf.Max(-2.0f, ambientTemperature);
            }

            return Mathf.Max(ambientTemperature, -273.15f);
        }

        /// <summary>
        /// Each source within EffectRadius times SpawnChainHeatSourceDistCoef adds its Temperature
        /// times SpawnChainHeatSourceCoef, scaled by the cube of the remaining distance fraction.
        /// Only the strongest warm term and the strongest cold term are kept, and they are averaged
        /// when both are present. For example, with reach 10, distance 5 (factor 0.125),
        /// temperature 400 and coefficient 0.1, the term is 5.
        /// </summary>
        private float GetAmbientHeatSourceTemperature(Vector3 pos) {
            float minTemp = 0;
            float maxTemp = 0;
            for(int i = 0; i < _sources.Count; i++) {
                Tuple<float, HeatSourceModule> heatSource = _sources[i];
                float dist = (pos - heatSource._2.Entity.Position).magnitude;
                float actualRadius = heatSource._2.Model.EffectRadius * ms_GlobalHeatDefinition.SpawnChainHeatSourceDistCoef;
                if(dist < actualRadius) {
                    float relativePositionFactor = 1 - dist / actualRadius;
                    float ratioCubed = relativePositionFactor * relativePositionFactor * relativePositionFactor;
                    float temperatureValue = ratioCubed * heatSource._2.Model.Temperature * ms_GlobalHeatDefinition.SpawnChainHeatSourceCoef;
                    if(temperatureValue >= 0) {
                        maxTemp = Mathf.Max(maxTemp, temperatureValue);
                    } else {
                        minTemp = Mathf.Min(minTemp, temperatureValue);
                    }
                }
            }
            if(maxTemp != 0 && minTemp != 0) {
                return (minTemp + maxTemp) / 2;
            }
            return minTemp + maxTemp;
        }

        private float GetTemperatureDeltaByPlayerActiveItem(Player player) {
            Item activeItem = player.ActiveItem;
            if(activeItem != null) {
                HeatSourceModule heatSource = activeItem.Object.GetModule<HeatSourceModule>();
                if(heatSource != null) {
                    return heatSource.Temperature * ms_GlobalHeatDefinition.ActiveItemHeatSourceCoef;
                }
            }
            return 0;
        }

        private PlayerWaterPosition GetPlayerWaterPosition(Player player) {
            // Swimming counts as full immersion, and a driven boat's prototype decides for its
            // driver. Otherwise the voxel half a metre above the player is tested.
            if(player.IsSwimming) {
                return PlayerWaterPosition.InWaterFully;
            }
            if(player.IsControllingVehicle) {
                Boat boat = player.UsedVehicle as Boat;
                if(boat != null) {
                    return boat.Prototype.PlayerWaterPosition;
                }
            }
            Vector3 playerPos = player.Position + Vector3.up * 0.5f;
            TerrainBlock currentBlock = World.Engine.GetBlockFromWorldPosition(playerPos);
            // No terrain block there counts as out of water.
            if(currentBlock == null) {
                return PlayerWaterPosition.OutOfWater;
            }

            VectorI3 playerVoxelPosition = currentBlock.GetVoxelFromWorldPosition(playerPos);
            byte playerVoxelType = 0;
            float playerVoxelValue = 0;
            currentBlock.GetByteAndFloat(playerVoxelPosition.x, playerVoxelPosition.y, playerVoxelPosition.z, ref playerVoxelType, ref playerVoxelValue, true);
            VoxelPalette palette = currentBlock.Parent.Palette;
            // A fluid voxel with a value above 0.1 counts as partial immersion.
            if(palette.VTypeToVoxelType[playerVoxelType] == VoxelTypes.FLUID
                && playerVoxelValue > 0.1f) {
                return PlayerWaterPosition.InWaterPartially;
            }

            return PlayerWaterPosition.OutOfWater;
        }

        /// <summary>
        /// Above the no-effect height, the temperature drops once for each whole
        /// AltitudeTemperatureDropM step. Below the no-effect depth, it changes for each whole
        /// metre, and in between it is zero. With the defaults, y 30 gives (30-10)/8 = 2 steps,
        /// which is -4. A height of y -5 gives (int)(-3), so -1*3 = -3.
        /// </summary>
        private float GetTemperatureDeltaByAltitude(Vector3 pos) {
            if(pos.y - ms_GlobalHeatDefinition.AltitudeHeightNoEffectM >= ms_SeaLevel) {
                int altitudeTemperatureStep = (int) ((pos.y - ms_SeaLevel - ms_GlobalHeatDefinition.AltitudeHeightNoEffectM) / ms_GlobalHeatDefinition.AltitudeTemperatureDropM);
                return ms_GlobalHeatDefinition.AltitudeTemperatureDropC * altitudeTemperatureStep;
            }
            if(pos.y < ms_SeaLevel - ms_GlobalHeatDefinition.SeaDepthTemperatureNoEffectM) {
                int altitudeTemperatureStep = (int) (pos.y - ms_SeaLevel + ms_GlobalHeatDefinition.SeaDepthTemperatureNoEffectM);
                return ms_GlobalHeatDefinition.SeaDepthTemperatureDropPerMetreC * (-altitudeTemperatureStep);
            }
            return 0; // return base temperature
        }

        private float[] ms_TempTemperatures;
        private float[] ms_TempDistances;

        /// <summary>
        /// Blends the day-cycle temperatures of the nearest ylands, weighting each one by 750 minus
        /// its distance. The nearest yland is always used, and the others only while they are
        /// within 750.
        /// </summary>
        private float GetTemperatureByTime(float hour, Player player, float[] maxTemperature, float[] minTemperature) {
            float ambientTemperature = 0;
            int minItSize = 0;
            for(int i = 0; i < ms_TempTemperatures.Length; i++) {
                int ylandId = ms_YlandDistances[i].second;
                ms_TempDistances[i] = Mathf.Sqrt(ms_YlandDistances[i].first);
                if(ms_TempDistances[i] > 750f && i != 0) {
                    break;
                }
                minItSize++;
                ms_TempTemperatures[i] = GetTemperatureByTime(hour, player, maxTemperature[ylandId], minTemperature[ylandId], ylandId);
                // Here ambientTemperature adds up the weights used to normalize the average.
                ambientTemperature += (750f - ms_TempDistances[i]);
            }
            float avgAmbientTemperature = 0;
            for(int i = 0; i < minItSize; i++) {
                avgAmbientTemperature += ms_TempTemperatures[i] * ((750f - ms_TempDistances[i]) / ambientTemperature);
            }
            // Within 150 of the nearest yland, only that yland counts.
            if(ms_TempDistances[0] < 150f) {
                return ms_TempTemperatures[0];
            }
            if(ms_TempDistances[0] < 170f) { // Slowly switch on the influence of other islands
                // The blend fades in between 150 and 170. For example, the nearest at 160 gives
                // mult 0.5, an even mix.
                float mult = (ms_TempDistances[0] - 150f) / 20f;
                return mult * avgAmbientTemperature + (1 - mult) * ms_TempTemperatures[0];
            }
            return avgAmbientTemperature;
        }

        /// <summary>
        /// Between the minimum and maximum hours, the temperature rises linearly from minimum to
        /// maximum. Otherwise it falls over the night span, with hours before the minimum moved
        /// forward by 24. For example, with minimum 2 and maximum 14, hour 8 is halfway, and hour 1
        /// becomes 25, which is (25-14)/12 ≈ 0.92 of the way toward the minimum.
        /// </summary>
        private float GetTemperatureByTime(float hour, Player player, float maxTemperature, float minTemperature, int ylandID) {
            float ambientTemperature = 0;

            if(hour >= ms_DayMinTemperatureHour[ylandID] && hour <= ms_DayMaxTemperatureHour[ylandID]) {
                // Interpolate on daytime
                float interpDay = (hour - ms_DayMinTemperatureHour[ylandID]) / ms_DayMinMaxDeltaDayHour[ylandID];
                float coefInterpDay = 1 - interpDay;
                ambientTemperature = interpDay * maxTemperature + coefInterpDay * minTemperature;
            } else {
                // Interpolate on nighttime
                if(hour < ms_DayMinTemperatureHour[ylandID]) {
                    hour += 24;
                }
                float interpNight = (hour - ms_DayMaxTemperatureHour[ylandID]) / ms_DayMinMaxDeltaNightHour[ylandID];
                float coefInterpNight = 1 - interpNight;
                ambientTemperature = interpNight * minTemperature + coefInterpNight * maxTemperature;
            }

            if(player != null && player.Script.CaveDetector.IsPlayerInCave) {
                float ratio = player.Script.CaveDetector.PlayerCaveIntensity;

                // Mixes the ambient value with the yland's cave temperature by the biome ratio,
                // then weights the result by the player's cave intensity.
                float caveTemperature = ambientTemperature * ms_BiomeHeat[ylandID].LandTemperatureInCaveRatio + ms_CaveTemperature[ylandID] * (1 - ms_BiomeHeat[ylandID].LandTemperatureInCaveRatio);

                return ratio * caveTemperature + (1 - ratio) * ambientTemperature;
            }
            return ambientTemperature;
        }

        private static Vector3 GetHeatSourcePosition(HeatSourceModule source) {
            return GetHeatSourcePosition(source.Entity);
        }

        public static Vector3 GetHeatSourcePosition(Entity entity) {
            // Prefers a child Light's position, and falls back to the entity position when there
            // is no transform or no light.
            Light light = entity.Transform == null ? null : entity.Transform.GetComponentInChildren<Light>();
            if(light != null) {
                return light.gameObject.transform.position;
            } else {
                return entity.Position;
            }
        }

        private bool IsInWater(HeatSourceModule source) {
            var pos = GetHeatSourcePosition(source);
            // A source counts as in water when the terrain voxel at its heat position is fluid.
            return TerrainUtil.GetVoxelType(World.Engine, pos) == VoxelTypes.FLUID;
        }

        private bool BlockLitIfInWater(HeatSourceModule source) {
            if(IsInWater(source)) {
                _sourcesToBlockLit.Add(source);
                return true;
            }
            return false;
        }

        private void ExtinguishIfInWater(HeatSourceModule source) {
            if(IsInWater(source)) {
                // Only sends extinguish; the source stays in _sources.
                source.Entity.HandleEvent("extinguish", null);
            }
        }

        // Outside API
        public float PlayerMaxHealthLoseS {
            // These getters read the global definition chosen in StartSimulation, which must have
            // run first.
            get { return ms_GlobalHeatDefinition.MaxHealthLoseS; }
        }
        public float PlayerComfortMinTemperatureAir {
            get { return ms_GlobalHeatDefinition.ComfortMinTemperatureAir; }
        }
        public float PlayerComfortMinTemperatureWater {
            get { return ms_GlobalHeatDefinition.ComfortMinTemperatureWater; }
        }
        public float PlayerComfortMaxTemperatureAir {
            get { return ms_GlobalHeatDefinition.ComfortMaxTemperatureAir; }
        }
        public float PlayerComfortMaxTemperatureWater {
            get { return ms_GlobalHeatDefinition.ComfortMaxTemperatureWater; }
        }
        public float PlayerLoosingTemperatureSpeedAir {
            get { return ms_GlobalHeatDefinition.LoosingTemperatureSpeedAir; }
        }
        public float PlayerLoosingTemperatureSpeedWater {
            get { return ms_GlobalHeatDefinition.LoosingTemperatureSpeedWater; }
        }
    }
}
