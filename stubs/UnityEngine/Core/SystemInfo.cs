// Stand-in for the engine (UnityEngine.SystemInfo): plain values of this machine; no graphics device.
using System;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static string processorType { get { return Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "CPU"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// This stub always returns 0, while Unity reports the processor's frequency in MHz.
        /// </summary>
        public static int processorFrequency { get { return 0; } }
        /// <summary>
        /// This stub returns a fixed 4096, while Unity reports this machine's actual memory in
        /// megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return ""; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static bool graphicsMultiThreaded { get { return false; } }
        public static bool supportsInstancing { get { return true; } }
        public static int maxTextureSize { get { return 16384; } }
    }

    public enum DeviceType
    {
        Desktop = 3
    }
}

namespace UnityEngine.Rendering
{
    // Used by SystemInfo.graphicsDeviceType only; the stand-in has the null device.
    public enum GraphicsDeviceType
    {
        Null = 4
    }
}
