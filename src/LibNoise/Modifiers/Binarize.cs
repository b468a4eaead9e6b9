/*
 * Turns a source module's values into 0 or 1. Binarize cuts at a threshold, while
 * BinarizeWithTransition maps a band around the threshold linearly onto 0 to 1. Each batch
 * overload first lets the source fill the output buffer and then rewrites that same range in
 * place, so the source must write every index it is asked for.
 */
using UnityEngine;

namespace LibNoise.Modifiers
{
    /// <summary>
    /// Outputs 1 if above the treshold and 0 otherwise
    /// </summary>
    public class Binarize : IModule
    {
        public IModule SourceModule { get; set; }
        public double Treshold { get; set; }

        public Binarize(IModule sourceModule, double treshold)
        {
            if (sourceModule == null)
            {
                throw new System.ArgumentNullException("A source module must be provided.");
            }

            SourceModule = sourceModule;
            Treshold = treshold;
        }

        public override void GetValue(Vector3[] input, float[] output, int start, int end) 
        {
            SourceModule.GetValue(input, output, start, end);

            for(int i = start; i < end; ++i)
            {
                // The comparison is strict, so a value equal to the threshold becomes 0.
                output[i] = (output[i] > Treshold) ? 1.0f : 0.0f;
            }
        }
        public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context) 
        {
            SourceModule.GetValue(input, output, ref context);

            int begin = output.Begin;
            // Converts the context.Count entries starting at output.Begin, the span the source has
            // just written.
            int end = begin + context.Count;

            for (int i = begin; i < end; ++i)
            {
                output.Data[i] = (output.Data[i] > Treshold) ? 1.0f : 0.0f;
            }
        }
        public override double GetValue(double x, double y, double z)
        {
            if (SourceModule == null)
            {
                throw new System.NullReferenceException("A source module must be provided.");
            }

            return (SourceModule.GetValue(x, y, z) > Treshold) ? 1.0 : 0.0;
        }
    }

    /// <summary>
    /// Outputs 1 if abote the treshold and 0 otherwise
    /// Has a linear transition from 0 to 1 with the transition interval: (treshold-transition) -> (treshold+transition)
    /// </summary>
    public class BinarizeWithTransition : IModule
    {
        /// <summary>
        /// bound1 and bound2 are the transition band clamped into [0,1], and boundDelta is its
        /// width; the Treshold setter keeps all three in step.
        /// </summary>
        private float bound1;
        private float bound2;
        private float boundDelta;
        private float treshold;
        private float transition;

        public IModule SourceModule { get; set; }
        /// <summary>
        /// Setting the threshold recomputes the band from the stored transition; for example,
        /// threshold 0.5 with transition 0.2 gives bounds 0.3 and 0.7 and a width of 0.4.
        /// </summary>
        public float Treshold
        {
            get { return treshold; }
            set
            {
                treshold = value;
                bound1 = Mathf.Max(value - transition, 0.0f);
                // Clamping can make the band lopsided: threshold 0.9 with transition 0.2 gives a
                // band from 0.7 to 1.0, so 0.85 maps to 0.5 instead of sitting at the midpoint of
                // a symmetric band.
                bound2 = Mathf.Min(value + transition, 1.0f);
                boundDelta = bound2 - bound1;
            }
        }

        public BinarizeWithTransition(IModule sourceModule, float treshold, float transition)
        {
            if (sourceModule == null)
            {
                throw new System.ArgumentNullException("A source module must be provided.");
            }

            SourceModule = sourceModule;
            // transition is assigned before Treshold because the setter reads it.
            this.transition = transition;
            Treshold = treshold;

            bound1 = Mathf.Max(treshold - transition, 0.0f);
            bound2 = Mathf.Min(treshold + transition, 1.0f);
            boundDelta = bound2 - bound1;
        }

        public override void GetValue(Vector3[] input, float[] output, int start, int end)
        {
            SourceModule.GetValue(input, output, start, end);

            for (int i = start; i < end; ++i)
            {
                if (output[i] < bound1)
                {
                    output[i] = 0.0f;
                }
                else if (output[i] > bound2)
                {
                    output[i] = 1.0f;
                }
                else
                {
                    // Inside the band the value is rescaled linearly; with bounds 0.3 and 0.7, an
                    // input of 0.4 becomes 0.25.
                    output[i] = (output[i] - bound1) / boundDelta;
                }
            }
        }
        public override void GetValue(ModuleInput input, ModuleOutput output, ref ModuleComputeContext context)
        {
            SourceModule.GetValue(input, output, ref context);

            // The bounds are copied into locals for the loop.
            float localBound1 = bound1;
            float localBound2 = bound2;

            int begin = output.Begin;
            int end = begin + context.Count;

            for (int i = begin; i < end; ++i)
            {
                float val = output.Data[i];

                if (val < localBound1)
                {
                    output.Data[i] = 0.0f;
                }
                else if (val > localBound2)
                {
                    output.Data[i] = 1.0f;
                }
                else
                {
                    output.Data[i] = (val - bound1) / boundDelta;
                }
            }
        }
        public override double GetValue(double x, double y, double z)
        {
            if (SourceModule == null)
            {
                throw new System.NullReferenceException("A source module must be provided.");
            }

            double value = SourceModule.GetValue(x, y, z);

            if (value < bound1)
            {
                return 0.0;
            }
            else if (value > bound2)
            {
                return 1.0;
            }
            else
            {
                // Same banded mapping as the batch overloads, computed in double from the float
                // bounds.
                return (value - bound1) / boundDelta; 
            }
        }
    }
}
