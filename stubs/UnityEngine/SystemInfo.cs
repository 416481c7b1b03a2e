// Stand-in for the Unity engine: SystemInfo, QualitySettings and Profiler. The device is described plainly (a
// desktop with no graphics device, as a player run without graphics reports); memory figures come from the .NET
// runtime; quality settings hold what is set.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
        Enable = 1,
        ForceEnable = 2
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return RuntimeInformation.OSDescription; } }

        public static DeviceType deviceType { get { return DeviceType.Desktop; } }

        public static string graphicsDeviceName { get { return "Null Device"; } }

        public static int graphicsMemorySize { get { return 0; } }

        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }

        // In megabytes.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        // Render textures are plain memory here, so every format is supported.
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }

        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

    // Memory figures in bytes.
    public static class Profiler
    {
        public static uint GetMonoUsedSize() { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }

        public static uint GetMonoHeapSize() { return (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue); }

        public static uint GetTotalAllocatedMemory() { return (uint)Math.Min(Environment.WorkingSet, uint.MaxValue); }

        public static uint GetTotalReservedMemory() { return (uint)Math.Min(GC.GetGCMemoryInfo().TotalCommittedBytes, uint.MaxValue); }

        public static uint GetTotalUnusedReservedMemory()
        {
            GCMemoryInfo info = GC.GetGCMemoryInfo();
            return (uint)Math.Min(Math.Max(info.TotalCommittedBytes - GC.GetTotalMemory(false), 0), uint.MaxValue);
        }
    }
}
