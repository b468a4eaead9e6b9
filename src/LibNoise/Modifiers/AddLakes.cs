/*
 * Carves lakes into a terrain height function. Where the lake noise at a point falls below a small
 * negative threshold, a flood fill over a 1500 by 1500 grid of lakeStep-sized cells gathers the
 * connected low region and records its altitude range and how many of its cells are deep. It then
 * labels the region Lake or NoLake and stores the region's lowest altitude. Results are cached per
 * cell, so a region is filled only on the first query that lands in it; later queries read the
 * grid and blend the altitude toward the stored lake height.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace LibNoise.Modifiers
{
    public class AddLakes : IModule
    {
        public IModule AltitudeModule { get; set; }
        public IModule LakeModule { get; set; }

        /// <summary>
        /// If either source is null, the error is only logged and the grids stay unallocated; the
        /// single-point GetValue then returns 0 through its own null check.
        /// </summary>
        public AddLakes(IModule sourceModule1, IModule sourceModule2)
        {
            if (sourceModule1 == null || sourceModule2 == null)
            {
                UnityEngine.Debug.LogError("Source modules must be provided.");
                return;
            }

            AltitudeModule = sourceModule1;
            LakeModule = sourceModule2;

            m_LakeOccurance = new LakeOccurance[WORLD_WIDTH, WORLD_WIDTH];
            m_LakeHeight = new short[WORLD_WIDTH, WORLD_WIDTH];

            // Every cell starts Unknown, the only state from which GenerateLocalOccurance starts a
            // fill.
            for (int x = 0; x < WORLD_WIDTH; ++x)
                for (int z = 0; z < WORLD_WIDTH; ++z)
                    m_LakeOccurance[x, z] = LakeOccurance.Unknown;
        }

        /// <summary>
        /// Unknown cells are unvisited, BeingInspected marks the region of the fill in progress,
        /// and Lake and NoLake are final.
        /// </summary>
        enum LakeOccurance
        {
            Unknown = 0,
            BeingInspected = 1,
            Lake = 2,
            NoLake = 3
        }

        private LakeOccurance[,] m_LakeOccurance;
        private Int16[,] m_LakeHeight;

        private const int WORLD_WIDTH = 1500;
        private const double LAKE_TRESH_HOLD = -0.0001;

        /// <summary>
        /// LakeDepthTest treats a point as deep when the lake noise is at or below this value minus
        /// LAKE_DELTA, which is -1.5; this value also scales the blend in GetValue.
        /// </summary>
        private double LAKE_MINIMUM_TRESH_HOLD = -1;
        private double LAKE_DELTA = 0.5;

        /// <summary>
        /// GenerateLocalOccurance resets these three fields and SetAsBeingInspected fills them, so
        /// they hold the statistics of the latest region only.
        /// </summary>
        private double m_minAltitude;
        private double m_maxAltitude;
        private int m_lakeArea;
        /// <summary>
        /// Side length of a grid cell in world units; the fill stride and ToArrayIndexes both use
        /// it, so all world points inside one cell share one cached state.
        /// </summary>
        private float lakeStep = 2f; //Should be 2 or 3

        public override void GetValue(Vector3[] input, float[] output, int start, int end)
        {
            throw new NotSupportedException("AddLakes supports only single point evaluation.");
        }
        public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
        {
            throw new NotSupportedException("AddLakes supports only single point evaluation.");
        }

        public override double GetValue(double x, double y, double z)
        {
            if (AltitudeModule == null || LakeModule == null)
                return 0;

            double altitude = AltitudeModule.GetValue(x, y, z);
            // The lake noise is read at y = 0, so lakes depend only on x and z.
            double lake = LakeModule.GetValue(x, 0, z);

            if (lake > LAKE_TRESH_HOLD)
                return altitude;

            // Fills and classifies this point's region on first touch; a point whose cell is
            // already known returns at once.
            GenerateLocalOccurance(x, z);

            if (GetOccurance(x, z) == LakeOccurance.Lake)
            {
                double lakeHeight = GetLakeHeight(x, z) + lake;
                // Mathf.Lerp clamps t to [0,1]. With lake = -0.5, t = 0.5 and the result lies
                // halfway between terrain and lake height; at lake <= -1 the result is the region
                // minimum plus the negative lake value.
                return Mathf.Lerp((float)altitude, (float)lakeHeight, (float)(lake / LAKE_MINIMUM_TRESH_HOLD));
            }
            else
            {
                return altitude;
            }
        }

        /// <summary>
        /// True only for points in a Lake region whose own lake noise also passes LakeDepthTest, so
        /// the shallow edges of a lake region return false.
        /// </summary>
        public bool IsLake(double x, double y, double z)
        {
            GenerateLocalOccurance(x, z);
            if (GetOccurance(x, z) == LakeOccurance.Lake)
            {
                return LakeDepthTest(x, z);
            }
            else
            {
                return false;
            }
        }

        private bool LakeDepthTest(double x, double z)
        {
            double lake = LakeModule.GetValue(x, 0, z);
            return lake <= LAKE_MINIMUM_TRESH_HOLD - LAKE_DELTA;
        }

        /// <summary>
        /// Probes the four axis neighbours 3 world units away and returns how many are lake points,
        /// from 0 to 4; each probe may start a region fill.
        /// </summary>
        public int CountLakeNeighbours(double x, double y, double z)
        {
            float step = 3f;
            int counter = 0;
            counter += IsLake(x + step, y, z) ? 1 : 0;
            counter += IsLake(x - step, y, z) ? 1 : 0;
            counter += IsLake(x, y, z + step) ? 1 : 0;
            counter += IsLake(x, y, z - step) ? 1 : 0;
            return counter;
        }

        private void GenerateLocalOccurance(double x, double z)
        {
            if (GetOccurance(x, z) != LakeOccurance.Unknown)
                return;

            // Sentinels, so the first sampled altitude replaces both extremes.
            m_maxAltitude = -10000;
            m_minAltitude = 10000;
            m_lakeArea = 0;

            int row, column;
            // Points outside the grid are left unclassified, and GetOccurance reports them as
            // NoLake.
            if (!ToArrayIndexes(x, z, out column, out row))
                return;

            SetAsBeingInspected(x, z);

            // A region becomes Lake when it holds more than five deep cells; for example, six
            // cells at or below -1.5 give Lake, while a wide shallow basin with no deep cell gives
            // NoLake.
            if (m_lakeArea > 5 || ((m_maxAltitude - m_minAltitude) < 16 && m_lakeArea > 50 && m_minAltitude > 10))
                SetInspectedAs(column, row, LakeOccurance.Lake);
            else
                SetInspectedAs(column, row, LakeOccurance.NoLake);
        }

        //Iterative inspection
        private void SetInspectedAs(int x, int z, LakeOccurance occurance)
        {
            // The walk runs in grid indexes, with x as column and z as row, and uses an explicit
            // stack rather than recursion.
            Stack<KeyValuePair<int, int>> cells = new Stack<KeyValuePair<int, int>>();
            cells.Push(new KeyValuePair<int, int>(x, z));

            while (cells.Count > 0)
            {
                KeyValuePair<int, int> cell = cells.Pop();
                x = cell.Key;
                z = cell.Value;

                // Only BeingInspected cells change. This stops the walk at region edges and at
                // cells it has already finalized.
                if (m_LakeOccurance[z, x] == LakeOccurance.BeingInspected)
                {
                    m_LakeOccurance[z, x] = occurance;
                    // Every cell of the region gets the same region minimum, whether the region is
                    // Lake or NoLake.
                    m_LakeHeight[z, x] = (short)m_minAltitude;

                    if (x > 0)
                        cells.Push(new KeyValuePair<int, int>(x - 1, z));
                    if (x < (WORLD_WIDTH - 1))
                        cells.Push(new KeyValuePair<int, int>(x + 1, z));
                    if (z > 0)
                        cells.Push(new KeyValuePair<int, int>(x, z - 1));
                    if (z < (WORLD_WIDTH - 1))
                        cells.Push(new KeyValuePair<int, int>(x, z + 1));
                }
            }
        }

        /// <summary>
        /// Depth-first fill in world coordinates that moves lakeStep per step, so each move lands
        /// in the neighbouring grid cell.
        /// </summary>
        private void SetAsBeingInspected(double x, double z)
        {
            Stack<Vector2> stack = new Stack<Vector2>();
            stack.Push(new Vector3((float)x, (float)z));

            while (stack.Count > 0)
            {
                Vector2 n = stack.Pop();
                double lakeWaterDepthInWorldCoord = LakeModule.GetValue(n.x, 0, n.y);

                // The walk stops at points whose lake noise is above the threshold, at cells
                // already visited or classified, and outside the grid, where GetOccurance returns
                // NoLake.
                if (lakeWaterDepthInWorldCoord > LAKE_TRESH_HOLD || GetOccurance(n.x, n.y) != LakeOccurance.Unknown)
                    continue;

                double altitudeInWorldCoord = AltitudeModule.GetValue(n.x, 0, n.y);

                m_minAltitude = Math.Min(m_minAltitude, altitudeInWorldCoord);
                m_maxAltitude = Math.Max(m_maxAltitude, altitudeInWorldCoord);

                // Marking a cell before its neighbours are pushed keeps it from being expanded
                // twice.
                SetOccurance(n.x, n.y, LakeOccurance.BeingInspected);

                if (LakeDepthTest(n.x, n.y))
                    m_lakeArea++;

                stack.Push(new Vector2(n.x + lakeStep, n.y));
                stack.Push(new Vector2(n.x - lakeStep, n.y));
                stack.Push(new Vector2(n.x, n.y + lakeStep));
                stack.Push(new Vector2(n.x, n.y - lakeStep));
            }
        }

        private bool ToArrayIndexes(double x, double z, out int column, out int row)
        {
            // Flooring maps x = -1 to column 749 and x = 1 to column 750, so the cells on either
            // side of the origin keep separate indexes.
            column = (int)System.Math.Floor(x / lakeStep) + 750;
            // The offset of 750 centres the grid on the origin, so with lakeStep 2 it covers world
            // coordinates from -1500 up to just below 1500.
            row = (int)System.Math.Floor(z / lakeStep) + 750;

            if (column < 0 || column >= WORLD_WIDTH || row < 0 || row >= WORLD_WIDTH)
                return false;

            return true;
        }

        private Int16 GetLakeHeight(double x, double z)
        {
            int row, column;
            // A point outside the grid yields -10000.
            if (!ToArrayIndexes(x, z, out column, out row))
                return -10000;

            return m_LakeHeight[row, column];
        }

        private LakeOccurance GetOccurance(double x, double z)
        {
            int row, column;
            if (!ToArrayIndexes(x, z, out column, out row))
                return LakeOccurance.NoLake;

            return m_LakeOccurance[row, column]; //First row then column
        }

        private void SetOccurance(double x, double z, LakeOccurance occurance)
        {
            int row, column;
            if (!ToArrayIndexes(x, z, out column, out row))
                return;

            m_LakeOccurance[row, column] = occurance; //First row then column
        }
    }
}
