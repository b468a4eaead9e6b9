// Stand-in for the engine (UnityEngine.Profiling.Profiler): samples are not recorded; memory figures come from the runtime.
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }

        public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); }
        /// <summary>
        /// Gives the process's private memory, not the managed heap size Unity reports.
        /// </summary>
        public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, Process.GetCurrentProcess().PrivateMemorySize64); }
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, Process.GetCurrentProcess().WorkingSet64); }
        public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, Process.GetCurrentProcess().VirtualMemorySize64); }
    }
}
