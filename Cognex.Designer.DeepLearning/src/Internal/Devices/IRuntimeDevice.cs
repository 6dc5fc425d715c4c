using ViDi2.Runtime;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Interface for a runtime device.
    /// </summary>
    public interface IRuntimeDevice
    {
        /// <summary>
        /// ViDi SDK control
        /// </summary>
        IControl Control { get; }
    }
}
