// Stand-in for the engine library: licensing. Every licence answer refuses: the dongle has no product
// code and a control's licensed tools are always none. Nothing can change that.
using System.Collections.Generic;

namespace ViDi2.Common
{
    public sealed class Dongle
    {
        public enum ProductCode
        {
            AdvancedPlus_Remote,
            RemoteTrainer,
            LocalTrainer,
            GpuMemoryOptimizer7,
            GpuMemoryOptimizer12,
            ViDiRuntimeCPU,
            ViDiRuntimeGPU,
            ViDiRuntimeGPUGO,
            Runtime,
            Runtime2BGPUOptimized,
            Runtime2BGPUOptimizedPlus,
        }

        private Dongle() { }

        public static Dongle Instance { get; } = new Dongle();

        /// <summary>No dongle is present, so no product code is ever licensed.</summary>
        public bool TestViDiProductCode(ProductCode code) => false;
    }
}

namespace ViDi2
{
    public interface ILicense
    {
        /// <summary>The licensed tool kinds (with the licensed feature's name); always empty.</summary>
        IReadOnlyDictionary<ToolType, string> Tools { get; }
    }

    public interface ILicensable
    {
        ILicense License { get; }
    }

    internal sealed class NoLicense : ILicense
    {
        public static readonly NoLicense Instance = new NoLicense();
        public IReadOnlyDictionary<ToolType, string> Tools { get; } = new Dictionary<ToolType, string>();
    }
}
