// Stand-in for the engine (UnityEngine.Profiling.Profiler): samples are not recorded; memory figures come from the runtime.
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
        public static long usedHeapSizeLong { get { return GC.GetTotalMemory(false); } }

        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }

        public static long GetMonoUsedSizeLong() { return GC.GetTotalMemory(false); }
        public static uint GetMonoUsedSize() { return (uint)Math.Min(uint.MaxValue, GetMonoUsedSizeLong()); }
        public static long GetMonoHeapSizeLong() { return Process.GetCurrentProcess().PrivateMemorySize64; }
        public static uint GetMonoHeapSize() { return (uint)Math.Min(uint.MaxValue, GetMonoHeapSizeLong()); }
        public static long GetTotalAllocatedMemoryLong() { return Process.GetCurrentProcess().WorkingSet64; }
        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(uint.MaxValue, GetTotalAllocatedMemoryLong()); }
        public static long GetTotalReservedMemoryLong() { return Process.GetCurrentProcess().VirtualMemorySize64; }
        public static uint GetTotalReservedMemory() { return (uint)Math.Min(uint.MaxValue, GetTotalReservedMemoryLong()); }
    }
}
