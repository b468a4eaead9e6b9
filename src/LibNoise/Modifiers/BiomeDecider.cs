/*
 * Routes each sample to one of several noise modules by choosing the center nearest to it in the
 * x-z plane, which splits the map into nearest-center regions. Both batch overloads walk the
 * samples in order and cut them into runs of consecutive samples that share the same nearest
 * module. Each run goes to its module as one batch, and that module writes directly into the
 * matching part of the shared output. Centers and modules are paired by index.
 */
using System;
using UnityEngine;

namespace LibNoise.Modifiers
{
    internal class BiomeDecider : IModule
    {
        private Vector2[] m_MapGeneratorsCenters;
        private IModule[] m_MapGeneratorModules;
        private Int32 m_MapGeneratorsLength;

        /// <summary>
        /// noises must hold at least as many modules as there are centers; extra modules are
        /// ignored, and only each center's Position is kept.
        /// </summary>
        public BiomeDecider(ylands.YlandCenter[] ylandCenter, IModule[] noises)
        {
            //the center point distances are good enough route to make our decisions
            m_MapGeneratorsLength = ylandCenter.Length;
            m_MapGeneratorsCenters = new Vector2[m_MapGeneratorsLength];
            m_MapGeneratorModules = new IModule[m_MapGeneratorsLength];
            for (int n = 0; n < m_MapGeneratorsLength; n++)
            {
                m_MapGeneratorsCenters[n] = ylandCenter[n].Position;
                m_MapGeneratorModules[n] = noises[n];
            }
        }
        public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
        {
            //Find which noise module is best to use with this location 
            Int32 previous = -1;
            // begin is the offset of the current run from the start of the batch, passed to Slice;
            // count is the run's length including the current sample.
            Int32 begin = 0;
            Int32 count = 0;
            Int32 closestperlinindex = 0;

            Int32 end = input.Begin + context.Count;
            for (int i = input.Begin; i < end; i++)
            {
                count++;
                Single closestdist = Single.MaxValue;
                Single xd, zd, value;
                Vector2 center;
                for (Int32 n = 0; n < m_MapGeneratorsLength; n++)
                {
                    center = m_MapGeneratorsCenters[n];
                    xd = (center.x - input.Data[i].x);
                    zd = (center.y - input.Data[i].z);
                    value = (xd * xd) + (zd * zd);
                    // Squared distance is enough for comparing, and the strict < keeps the lower
                    // index when two centers are equally near.
                    if (value < closestdist)
                    {
                        closestdist = value;
                        closestperlinindex = n;
                    }

                }

                //if the target noise module has changed, feed past samples to it, compute
                if ((previous != closestperlinindex) && previous >= 0)
                {
                    // When the module changes, the finished run excludes the current sample, hence
                    // count - 1. For nearest modules A, A, B, samples 0 and 1 go to A here, then
                    // begin becomes 2 and count 1 for the run holding the B sample.
                    var ctx = context.MakeChild(count - 1);
                    m_MapGeneratorModules[previous].GetValue(input.Slice(begin), output.Slice(begin), ref ctx);
                    begin += count - 1;
                    count = 1;
                }

                previous = closestperlinindex;
            }

            //feed remaining samples to target generator module
            if (count > 0)
            {
                // The last run is never sent inside the loop, so it goes here to the module of the
                // final sample; with an empty batch count stays 0 and no module is called.
                var ctx = context.MakeChild(count);

                var i = input.Slice(begin);
                var o = output.Slice(begin);
                m_MapGeneratorModules[previous].GetValue(i, o, ref ctx);
            }

        }
        public override void GetValue(Vector3[] input, float[] output, int start, int end)
        {
            //Find which noise module is best to use with this location 
            Int32 previous = -1;
            Int32 begin = start;
            Int32 closestperlinindex = 0;
            {
                Single closestdist, xd, zd, value;
                Vector2 center;
                Int32 n;
                for (Int32 i = start; i < end; i++)
                {
                    closestdist = Single.MaxValue;
                    for (n = 0; n < m_MapGeneratorsLength; n++)
                    {
                        center = m_MapGeneratorsCenters[n];
                        xd = (center.x - input[i].x);
                        zd = (center.y - input[i].z);
                        value = (xd * xd) + (zd * zd);
                        if (value < closestdist)
                        {
                            closestdist = value;
                            closestperlinindex = n;
                        }

                    }

                    //if the target noise module has changed, feed past samples to it, compute
                    if ((previous != closestperlinindex) && previous >= 0)
                    {
                        // Here the finished run is the index range from begin up to but not
                        // including i, passed over the whole arrays instead of slices.
                        m_MapGeneratorModules[previous].GetValue(input, output, begin, i);
                        begin = i;
                    }

                    previous = closestperlinindex;
                }
            }
            //feed remaining samples to target generator module
            m_MapGeneratorModules[previous].GetValue(input, output, begin, end);
        }
    }
}
