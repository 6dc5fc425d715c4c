using Cognex.Designer.DeepLearning.Internal.Devices;

namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Gives callers a reference that follows the runtime device through connect, disconnect and
    /// rename events.
    /// </summary>
    public interface IRuntimeDeviceReferenceService
    {
        /// <summary>
        /// Creates a reference to the RuntimeDevice
        /// </summary>
        /// <returns>The reference</returns>
        IReference<IRuntimeDevice> GetReference();
    }
}
