// Stand-in for the engine library: shared enums, exceptions, geometry and the GPU-list/text helpers.
// GPU list text: "" or Helper.AllGPU ("All") = every GPU (the empty list); Helper.NoGPU ("CPU") or "-1" =
// CPU only ([-1]); otherwise comma separated indices ("0,2"). Text that does not parse is refused with
// InvalidArgumentException. This engine runs on the CPU: the machine list of GPUs (ComputeDevices) is empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("EngineVisionStandIn")]

namespace ViDi2
{
    /// <summary>How tools are spread over GPUs; (GpuMode)(-1) selects CPU only.</summary>
    public enum GpuMode { Optimal = 0 }

    public enum CudaLoadMode { Static }

    public enum OptimizedGpuMemoryOverride { Disabled, Enabled }

    public enum ManualRegionOfInterestMode { None, SearchInRect }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }

    public class InvalidArgumentException : Exception
    {
        public InvalidArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : Exception
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public struct Size
    {
        public Size(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>A score interval: below Lower is good, above Upper is bad.</summary>
    public struct Interval
    {
        public Interval(double lower, double upper) { Lower = lower; Upper = upper; }
        public double Lower { get; }
        public double Upper { get; }
    }

    /// <summary>
    /// A view's placement: maps view coordinates (origin at the view centre) to image pixels,
    /// x = M11*u + M12*v + OffsetX, y = M21*u + M22*v + OffsetY.
    /// </summary>
    public struct Pose
    {
        public Pose(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }

        public double M11 { get; private set; }
        public double M12 { get; private set; }
        public double M21 { get; private set; }
        public double M22 { get; private set; }
        public double OffsetX { get; private set; }
        public double OffsetY { get; private set; }

        /// <summary>Replaces this pose by its inverse (image pixels to view coordinates).</summary>
        public void Invert()
        {
            var det = M11 * M22 - M12 * M21;
            if (det == 0) throw new InvalidOperationException("The pose is singular and has no inverse.");
            double a = M22 / det, b = -M12 / det, c = -M21 / det, d = M11 / det;
            var ox = -(a * OffsetX + b * OffsetY);
            var oy = -(c * OffsetX + d * OffsetY);
            M11 = a; M12 = b; M21 = c; M22 = d; OffsetX = ox; OffsetY = oy;
        }

        internal static Pose Translation(double x, double y) => new Pose(1, 0, 0, 1, x, y);

        internal void Map(double u, double v, out double x, out double y)
        {
            x = M11 * u + M12 * v + OffsetX;
            y = M21 * u + M22 * v + OffsetY;
        }

        internal Pose MovedTo(double x, double y) => new Pose(M11, M12, M21, M22, x, y);
    }

    public class ComputeDevice
    {
        internal ComputeDevice(int index, string name) { Index = index; Name = name; }
        public int Index { get; }
        public string Name { get; }
    }

    public static class Helper
    {
        public const string AllGPU = "All";
        public const string NoGPU = "CPU";
        public const int AllGPUId = -2;
        public const int NoGPUId = -1;

        /// <summary>Variable naming the engine's install folder; the engine assembly's folder when unset.</summary>
        internal const string RootVariable = "ENGINE_ROOT";

        /// <summary>The GPUs of this machine: none, the engine computes on the CPU.</summary>
        internal static readonly IReadOnlyList<ComputeDevice> MachineDevices = new ComputeDevice[0];

        public static string GetViDiRootEnvironnementVariable() =>
            Environment.GetEnvironmentVariable(RootVariable) ?? Path.GetDirectoryName(typeof(Helper).Assembly.Location);

        public static List<int> ToDeviceList(this string text)
        {
            var t = text?.Trim() ?? "";
            if (t.Length == 0 || string.Equals(t, AllGPU, StringComparison.OrdinalIgnoreCase)) return new List<int>();
            if (string.Equals(t, NoGPU, StringComparison.OrdinalIgnoreCase)) return new List<int> { NoGPUId };
            var result = new List<int>();
            foreach (var part in t.Split(','))
            {
                if (!int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) || id < AllGPUId)
                    throw new InvalidArgumentException($"'{text}' is not a list of GPU indices (e.g. \"0,1\", \"{NoGPU}\" or \"{AllGPU}\").");
                if (id == AllGPUId) return new List<int>();
                if (!result.Contains(id)) result.Add(id);
            }
            return result;
        }

        public static string DevicesToReadableString(this List<int> devices)
        {
            if (devices == null || devices.Count == 0 || devices.Contains(AllGPUId)) return AllGPU;
            if (devices.All(d => d == NoGPUId)) return NoGPU;
            return string.Join(",", devices.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>The bytes from the stream's current position to its end.</summary>
        public static byte[] ToArray(this Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>Refuses GPU indices this machine does not have (-1 = CPU is always there).</summary>
        internal static void CheckDevices(IEnumerable<int> devices)
        {
            foreach (var d in devices ?? Enumerable.Empty<int>())
                if (d != NoGPUId && MachineDevices.All(m => m.Index != d))
                    throw new InvalidArgumentException($"There is no GPU with index {d} on this machine.");
        }
    }
}
