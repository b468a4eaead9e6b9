using System;
using UnityEngine;

namespace LibNoise
{
    /// <summary>
    /// Cell (Voronoi) noise. Each unit cell holds one seed point jittered by ValueNoise. The output
    /// is the scaled distance to the nearest seed, plus Displacement times a value that is constant
    /// per cell.
    /// </summary>
    public class VoronoiNoise : ValueNoiseBasis, IInputScalable
    {
        double frequency;
        double frequencyX;
        double frequencyY;
        double frequencyZ;

        /// <summary>
        /// Scales start at one, so axis frequencies equal Frequency until SetScales is called.
        /// </summary>
        double scaleX = 1.0;
        double scaleY = 1.0;
        double scaleZ = 1.0;

        public VoronoiNoise()
        {
            IgnoreY = false;
            Frequency = 1.0;
            Displacement = 1.0;
            Seed = 0;

            DistanceEnabled = true;
        }

        public bool IgnoreY { get; set; } // ignores Y (uses 0 for calculations)

        public double Displacement { get; set; }
        public bool DistanceEnabled { get; set; }
        public int Seed { get; set; }

        /// <summary>
        /// Both this setter and SetScales recompute the axis frequencies, so they can be called in
        /// either order.
        /// </summary>
        public double Frequency {
            get { return frequency; }
            set {
                frequency = value;
                UpdateFrequencies();
            }
        }

        private void UpdateFrequencies()
        {
            frequencyX = scaleX * frequency;
            frequencyY = scaleY * frequency;
            frequencyZ = scaleZ * frequency;
        }

        public void SetScales(double x, double y, double z)
        {
            scaleX = x;
            scaleY = y;
            scaleZ = z;

            UpdateFrequencies();
        }

        public void GetScales(out double x, out double y, out double z)
        {
            x = scaleX;
            y = scaleY;
            z = scaleZ;
        }

        /// <summary>
        /// Fills output only for indices in [start, end). Entries outside that range are left
        /// untouched.
        /// </summary>
        public override void GetValue(Vector3[] input, float[] output, int start, int end)
        {
            if (IgnoreY) {
                for (int i = start; i < end; i++) {
                    var p = input[i];
                    output[i] = (float)GetValue(p.x, p.z);
                }
            }
            else {
                for (int i = start; i < end; i++) {
                    var p = input[i];
                    output[i] = (float)GetValue(p.x, p.y, p.z);
                }
            }
        }

        public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
        {
            if (IgnoreY) {
                for (int i = 0, c = context.Count; i < c; i++) {
                    var p = input.Data[input.Begin + i];
                    output.Data[output.Begin + i] = (float)GetValue(p.x, p.z);
                }
            }
            else {
                for (int i = 0, c = context.Count; i < c; i++) {
                    var p = input.Data[input.Begin + i];
                    output.Data[output.Begin + i] = (float)GetValue(p.x, p.y, p.z);
                }
            }
        }

        /// <summary>
        /// Planar variant with the sample fixed at y = 0. yInt = -1 is what the floor below yields
        /// for y = 0, and yDist = curY is curY - 0.
        /// </summary>
        public double GetValue(double x, double z)
        {
            // Inside each unit cube, there is a seed point at a random position.  Go
            // through each of the nearby cubes until we find a cube with a seed point
            // that is closest to the specified position.
            x *= frequencyX;
            z *= frequencyZ;

            // Floor-like: 2.7 gives 2 and -0.3 gives -1. An exact integer at or below zero lands
            // one cell low (0 gives -1), which the ±2 search window still covers.
            var xInt = (x > 0.0 ? (int)x : (int)x - 1);
            var yInt = -1;
            var zInt = (z > 0.0 ? (int)z : (int)z - 1);

            // Any squared distance inside the search window is far below this start value, so the
            // first cell visited always becomes a candidate.
            double minDist = 2147483647.0;
            double xCandidate = 0;
            double yCandidate = 0;
            double zCandidate = 0;

            // Locate the cube where the candidate cube is closest to the specified
            // position.
            double curX, curY, curZ, xDist, yDist, zDist, dist;
            // Searches 5×5×5 = 125 cells, with three ValueNoise calls each.
            for (int zCur = zInt - 2; zCur <= zInt + 2; zCur++) {
                for (var yCur = yInt - 2; yCur <= yInt + 2; yCur++) {
                    // Seed+0/+1/+2 give each axis its own jitter. The same cell and Seed always
                    // produce the same seed point.
                    for (var xCur = xInt - 2; xCur <= xInt + 2; xCur++) {
                        // Calculate the position
                        curX = xCur + ValueNoise(xCur, yCur, zCur, Seed + 0);
                        curY = yCur + ValueNoise(xCur, yCur, zCur, Seed + 1);
                        curZ = zCur + ValueNoise(xCur, yCur, zCur, Seed + 2);

                        // Determine the distance to the seed point
                        xDist = (curX - x);
                        yDist = curY;
                        zDist = (curZ - z);
                        dist = (xDist * xDist) + (yDist * yDist) + (zDist * zDist);

                        // Strict comparison: on ties, the first cell in z, y, x loop order wins.
                        if (dist < minDist) {
                            // This seed point is closer to any others found so far, so record
                            // this seed point.
                            minDist = dist;
                            xCandidate = curX;
                            yCandidate = curY;
                            zCandidate = curZ;
                        }
                    }
                }
            }
            double value;

            if (DistanceEnabled) {
                xDist = xCandidate - x;
                yDist = yCandidate;
                zDist = zCandidate - z;
                // Scaled by Math.Sqrt3 and offset by -1, so a sample lying exactly on a seed point
                // gives -1.
                value = System.Math.Sqrt((xDist * xDist) + (yDist * yDist) + (zDist * zDist)) * Math.Sqrt3 - 1.0;
            }
            else {
                // Without distance only the per-cell term remains, so each cell becomes a flat
                // plateau.
                value = 0.0;
            }

            // Return the calculated distance with the displacement value added
            var xInt2 = (xCandidate > 0.0 ? (int)xCandidate : (int)xCandidate - 1);
            var yInt2 = (yCandidate > 0.0 ? (int)yCandidate : (int)yCandidate - 1);
            var zInt2 = (zCandidate > 0.0 ? (int)zCandidate : (int)zCandidate - 1);

            return value + (Displacement * ValueNoise(xInt2, yInt2, zInt2));
        }

        /// <summary>
        /// IgnoreY zeroes y before scaling, which matches the planar overload.
        /// </summary>
        public override double GetValue(double x, double y, double z)
        {
            if (IgnoreY) {
                y = 0.0;
            }

            // Inside each unit cube, there is a seed point at a random position.  Go
            // through each of the nearby cubes until we find a cube with a seed point
            // that is closest to the specified position.
            x *= frequencyX;
            y *= frequencyY;
            z *= frequencyZ;

            var xInt = (x > 0.0 ? (int)x : (int)x - 1);
            var yInt = (y > 0.0 ? (int)y : (int)y - 1);
            var zInt = (z > 0.0 ? (int)z : (int)z - 1);

            double minDist = 2147483647.0;
            double xCandidate = 0;
            double yCandidate = 0;
            double zCandidate = 0;

            // Locate the cube where the candidate cube is closest to the specified
            // position.
            double curX, curY, curZ, xDist, yDist, zDist, dist;
            for (var zCur = zInt - 2; zCur <= zInt + 2; zCur++) {
                for (var yCur = yInt - 2; yCur <= yInt + 2; yCur++) {
                    for (var xCur = xInt - 2; xCur <= xInt + 2; xCur++) {
                        // Calculate the position
                        curX = xCur + ValueNoise(xCur, yCur, zCur, Seed + 0);
                        curY = yCur + ValueNoise(xCur, yCur, zCur, Seed + 1);
                        curZ = zCur + ValueNoise(xCur, yCur, zCur, Seed + 2);

                        // Determine the distance to the seed point
                        xDist = (curX - x);
                        yDist = (curY - y);
                        zDist = (curZ - z);
                        dist = (xDist * xDist) + (yDist * yDist) + (zDist * zDist);

                        if (dist < minDist) {
                            // This seed point is closer to any others found so far, so record
                            // this seed point.
                            minDist = dist;
                            xCandidate = curX;
                            yCandidate = curY;
                            zCandidate = curZ;
                        }
                    }
                }
            }
            double value;

            if (DistanceEnabled) {
                xDist = xCandidate - x;
                yDist = yCandidate - y;
                zDist = zCandidate - z;
                value = System.Math.Sqrt((xDist * xDist) + (yDist * yDist) + (zDist * zDist)) * Math.Sqrt3 - 1.0;
            }
            else {
                value = 0.0;
            }

            // Return the calculated distance with the displacement value added
            var xInt2 = (xCandidate > 0.0 ? (int)xCandidate : (int)xCandidate - 1);
            var yInt2 = (yCandidate > 0.0 ? (int)yCandidate : (int)yCandidate - 1);
            var zInt2 = (zCandidate > 0.0 ? (int)zCandidate : (int)zCandidate - 1);

            return value + (Displacement * ValueNoise(xInt2, yInt2, zInt2));
        }
    }
}
